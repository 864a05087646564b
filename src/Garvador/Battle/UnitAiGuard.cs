/*
 * Guard AI. It first checks whether any living unit at indexesPosEnemies with sid guard is in
 * prepareMode. At game position 4 it uses ability 1 when other units are alive and no guard is
 * preparing, and ability 0 otherwise. At position 7 it always uses ability 0. Elsewhere it uses
 * ability 0 when a guard is preparing and ability 1 otherwise.
 */
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiGuard : UnitAi
    {
        public override void OnStartAction()
        {
            int indexBasicAttack = 0;
            int indexParry = 1;

            bool haveGuardInPrepareMode = false;
            //Ищем есть ли персонажи в режиме подготовки
            Unit[] arrayMonsters = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            // This unit is counted as well if it is itself a guard in prepareMode.
            foreach (Unit m in arrayMonsters)
            {
                if ("guard" == m.GetConfigBalance().sid && m.prepareMode)
                {
                    haveGuardInPrepareMode = true;
                }
            }

            if (unit.GetPlace().gamePos == 4)
            {
                int iTeamUnitsNum = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).Length;
                // A unit alone on its side never uses ability 1.
                if (iTeamUnitsNum > 1)
                {
                    if (haveGuardInPrepareMode)
                    {
                        UseAbility(indexBasicAttack);
                    }
                    else
                    {
                        UseAbility(indexParry);
                    }
                }
                else
                {
                    UseAbility(indexBasicAttack);
                }
            }
            else
            if (unit.GetPlace().gamePos == 7)
            {

                UseAbility(indexBasicAttack);
            }

            else
            {

                int randomPercentPart = UnityEngine.Random.Range(0, 100);
                randomPercentPart = 0;
                if ((randomPercentPart > 50) || haveGuardInPrepareMode)
                    UseAbility(indexBasicAttack);
                else
                    UseAbility(indexParry);
            }
        }
    }
}
