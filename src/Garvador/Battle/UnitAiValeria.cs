/*
 * Picks Valeria's action. When the inherited outFromPrepNow flag is set, she uses slot 3.
 * Otherwise, at game position 4 or 5 she uses slot 2. Anywhere else she uses slot 0 on rolls of 0
 * to 59 and slot 1 on rolls of 60 to 99, which is a 60/40 split.
 */
using System;

namespace Garvador.Battle
{
    public class UnitAiValeria : UnitAi
    {
        public UnitAiValeria() : base()
        {

        }


        public override void OnStartAction()
        {
            int abValeriaConducting = 0;
            int abValeriaApplauds = 1;
            int abValeriaDance = 2;
            int abValeriaOutOfPrep = 3;
            if (outFromPrepNow)
            {
                UseAbility(abValeriaOutOfPrep);
            }
            else
            {
                int unitPlace = this.unit.GetPlace().gamePos;
                if (unitPlace == 4 || unitPlace == 5)
                {
                    UseAbility(abValeriaDance);
                }
                else
                {
                    int percent = UnityEngine.Random.Range(0, 100);
                    if (percent < 60)
                    {
                        UseAbility(abValeriaConducting);
                    }
                    else
                    {
                        UseAbility(abValeriaApplauds);
                    }
                }
            }
        }
    }

}
