/*
 * Hammerer AI. Below half HP it uses ability 2 at any position. Otherwise it uses ability 0 at
 * game position 4 and ability 1 at any position other than 4 or 5. At position 5 it chooses at
 * random, with rolls 51 to 99 picking 1 and the rest picking 0.
 */
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiHammerer : UnitAi
    {
        public override void OnStartAction()
        {
            int indexWhirlwind = 0;
            int indexHanmmerFoel = 1;
            int indexUndertake = 2;

            float fHP = (float)unit.GetHp() / (float)unit.GetMaxHp();
            if (fHP < 0.5f)
            {
                UseAbility(indexUndertake);
                return;
            }

            int pos = unit.GetPlace().gamePos;
            if (pos == 4)
            {
                UseAbility(indexWhirlwind);
            }
            else
            {
                if (pos == 5)
                {
                    int randomPercentPart = UnityEngine.Random.Range(0, 100);
                    if (randomPercentPart > 50)
                        UseAbility(indexHanmmerFoel);
                    else
                        UseAbility(indexWhirlwind);
                }
                else
                {
                    UseAbility(indexHanmmerFoel);
                }
            }

        }
    }
}
