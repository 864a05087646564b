/*
 * Guard Captain AI. At game position 4 it uses ability 5. Elsewhere it cycles: one action uses a
 * random ability from 1 to 4. That is followed by one action if HP is above half, or two
 * otherwise, each using ability 0 at good HP or ability 5 at low HP.
 */
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiGuardCaptain : UnitAi
    {
        /// <summary>
        /// Actions remaining before the next random pick. It starts at 0, so the first action away
        /// from position 4 is a random pick.
        /// </summary>
        int iTurnToUseBuhlo = 0;

        public override void OnStartAction()
        {
            int indexBasicAttack = 0;
            int indexTestudoStabFinish = 1;
            int indexTestudoPrepare = 2;
            int indexTestudoProcess = 3;
            int indexTestudoStabIteration = 4;
            int indexWarDrums = 5;

            // For example, 51 of 100 HP counts as good and 50 does not.
            bool hpGoodCondition = unit.currentStat.hp > unit.currentStat.iMaxHp * 0.5f;


            if (unit.GetPlace().gamePos == 4)
            {
                UseAbility(indexWarDrums);
                return;
            }

            if (this.iTurnToUseBuhlo <= 0)
            {
                // The int overload of Range excludes the upper bound, so this picks 1, 2, 3 or 4.
                int randomTestudoAbility = UnityEngine.Random.Range(indexTestudoStabFinish, indexWarDrums);
                UseAbility(randomTestudoAbility);
                if (true == hpGoodCondition)
                {
                    this.iTurnToUseBuhlo = 1;
                }
                else
                {
                    this.iTurnToUseBuhlo = 2;
                }
            }
            else
            {
                if (true == hpGoodCondition)
                {
                    UseAbility(indexBasicAttack);
                }
                else
                {
                    UseAbility(indexWarDrums);
                }
                this.iTurnToUseBuhlo--;
            }
        }
    }
}
