/*
 * Picks the scout's action. Random.Range(0, 100) returns 0 to 99, so "> 50" holds for 49 of the
 * 100 values. On that roll the scout swaps places. Otherwise it uses slot 2 while it lacks the
 * buff_scout_shot buff. When it has that buff, it picks slot 0 or slot 2 with the same 49/51
 * split.
 */
using System;
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiScout : UnitAi
    {
        public UnitAiScout() : base()
        {

        }


        public override void OnStartAction()
        {
            int abPush = 0;
            int abSwap = 1;
            int abShot = 2;
            int percent = UnityEngine.Random.Range(0, 100);
            if (percent > 50)
            {
                Unit[] allies = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
                Unit[] enemies = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                int minResult = Mathf.Min(allies.Length, enemies.Length);
                // With a minResult of 0, Range(0, 0) returns 0. For example, a roll of 1 sends the
                // scout to place 5 and targets the unit in place 2.
                int rndAllies = UnityEngine.Random.Range(0, minResult);
                int rndEnemies = 3 - rndAllies;
                unit.iMoveToCustomPlace = 4 + rndAllies;
                UseAbility(abSwap, TorroRen.me.unitsPlaces[rndEnemies].GetUnit());
            }
            else if (unit.BuffFind("buff_scout_shot") == null)
            {
                UseAbility(abShot);
            }
            else
            {
                percent = UnityEngine.Random.Range(0, 100);
                if (percent > 50)
                {
                    UseAbility(abPush);
                }
                else
                {
                    UseAbility(abShot);
                }
            }
        }

    }

}
