/*
 * Alchemist AI choosing among three abilities at fixed indexes. With one living ally it always
 * uses 0; otherwise it weighs two conditions. Armor is needed when any living unit at
 * indexesPosMonsters on game position 1 or 2 has armor above zero. Sanity is needed when another
 * ally has lost more than 50 sanity. When both hold, the choice is split at random; when only one
 * holds, its ability is used; when neither holds, it uses index 1.
 */
using System.Collections.Generic;
using Garvador.System;
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiAlchemist : UnitAi
    {
        public override void OnStartAction()
        {
            Unit[] arrayHeroes = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            int indexBarkThrow = 0;
            int indexSacrificalElixir = 1;
            int indexElixirOfCleverness = 2;

            // When only one living unit remains on its side, index 0 is used.
            if (arrayHeroes.Length == 1)
            {
                UseAbility(indexBarkThrow);
                return;
            }
            //Считаем сколькоу монстров имеют бронникто в передней части
            Unit[] arrayMonsters = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
            List<Unit> lListMonstersWithArmor = new List<Unit>();
            foreach (Unit unit in arrayMonsters)
            {
                int pos = unit.GetPlace().gamePos;
                if ((1 == pos) || (2 == pos))
                {
                    if (0 < unit.currentStat.armor)
                    {
                        lListMonstersWithArmor.Add(unit);
                    }
                }
            }

            float maxSanityLoss = 0;
            Unit heroWithMaxSanity = null;
            // Finds the ally other than this unit with the largest loss of iMaxSanity minus
            // sanity; for example, 100 max and 30 current is a loss of 70. Ties keep the first
            // ally found, and with no loss at all the result stays null.
            foreach (Unit h in arrayHeroes)
            {
                if (this.unit == h) continue;
                int sanity = h.currentStat.iMaxSanity - h.currentStat.sanity;
                if (sanity > maxSanityLoss)
                {
                    maxSanityLoss = sanity;
                    heroWithMaxSanity = h;
                }
            }


            bool needArmor = false;
            bool needSanity = false;
            if (0 < lListMonstersWithArmor.Count)
                needArmor = true;
            if (50 < maxSanityLoss)
                needSanity = true;

            if (needArmor && needSanity)
            {
                // Range(0,100) yields 0 to 99, so values 51 to 99 (49 of the 100) pick index 0 and
                // the rest pick index 2.
                int randomPart = UnityEngine.Random.Range(0, 100);
                if (randomPart > 50)
                    UseAbility(indexBarkThrow);
                else
                    UseAbility(indexElixirOfCleverness, heroWithMaxSanity);
            }
            else if (needArmor && !needSanity)
            {
                UseAbility(indexBarkThrow);
            }
            else if (!needArmor && needSanity)
            {
                // The ally with the largest loss is the target. It cannot be null here, because
                // the loss is above 50.
                UseAbility(indexElixirOfCleverness, heroWithMaxSanity);
            }
            else
            {
                UseAbility(indexSacrificalElixir);
            }
        }
    }
}
