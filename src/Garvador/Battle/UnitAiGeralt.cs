/*
 * Geralt AI, choosing its behavior by game position 4 to 7. At 4 and 5 it first checks for its own
 * buff_geralt_OiltheBlade; if present, the buff is removed and ability 1 is used. Otherwise,
 * position 4 uses ability 0 and position 5 chooses randomly between 2 and 0. At 6 and 7 it looks
 * for living units at positions 1 to 3 with IsHaveBuff(true). When one is found it uses ability 3
 * on 70 percent of rolls; otherwise it falls back to 0 or 2 at position 6 and to 0 at position 7.
 */
using UnityEngine;
namespace Garvador.Battle
{
    public class UnitAiGeralt : UnitAi
    {
        private const int indexOiltheBlade = 0;
        private const int indexInterringStrike = 1;
        private const int indexSignofPower = 2;
        private const int indexAntimagicBomb = 3;

        public override void OnStartAction()
        {
            // Positions outside 4 to 7 match no case, so no ability is used.
            switch (unit.GetPlace().gamePos)
            {
                case 4:
                    this.LogicOnPos1();
                    break;
                case 5:
                    this.LogicOnPos2();
                    break;
                case 6:
                    this.LogicOnPos3();
                    break;
                case 7:
                    this.LogicOnPos4();
                    break;
            }
        }

        /// <summary>
        /// The buff is consumed before the strike. The method returns whether the buff was present,
        /// so callers only pick another ability when it was not.
        /// </summary>
        private bool UseBladeWithOil()
        {
            UnitBuff buff = this.unit.BuffFind("buff_geralt_OiltheBlade");
            bool isPresentBuffOiltheBlade = buff != null;
            if (isPresentBuffOiltheBlade)
            {
                unit.BuffRemove(buff);
                UseAbility(indexInterringStrike);
            }
            
            return isPresentBuffOiltheBlade;
        }

        private void LogicOnPos1()
        {
            bool isPresentBuffOiltheBlade = this.UseBladeWithOil();
            if (!isPresentBuffOiltheBlade)
            {
                UseAbility(indexOiltheBlade);
            }
        }

        private void LogicOnPos2()
        {
            bool isPresentBuffOiltheBlade = this.UseBladeWithOil();
            if (!isPresentBuffOiltheBlade)
            {
                int percentRandom = UnityEngine.Random.Range(0, 100);
                if (percentRandom > 50)
                    UseAbility(indexSignofPower);
                else
                    UseAbility(indexOiltheBlade);
            }
        }

        private bool HaveBuffOnMonsters()
        {
            bool haveBuff = false;
            // Only living units at positions 1, 2 and 3 are scanned, and the loop stops at the
            // first with IsHaveBuff(true).
            int[] arrayIndexPosMonsters = new int[] { 1, 2, 3 };
            Unit[] arrayMonsters = TorroRen.me.GetLifeUnitsByPos(arrayIndexPosMonsters);
            foreach(Unit m in arrayMonsters)
            {
                if(m.IsHaveBuff(true))
                {
                    haveBuff = true;
                    break;
                }
            }
            
            return haveBuff;
        }

        private void LogicOnPos3()
        {
            bool haveBuff = this.HaveBuffOnMonsters();
            if (!haveBuff)
            {
                int percentRandom = UnityEngine.Random.Range(0, 100);
                // Rolls 51 to 99 choose ability 0, and rolls 0 to 50 choose ability 2.
                if (percentRandom > 50)
                    UseAbility(indexOiltheBlade);
                else
                    UseAbility(indexSignofPower);
            }
            else
            {
                // Rolls 0 to 69 use ability 3, and the other 30 roll again to choose between 0 and
                // 2.
                int percentRandom = UnityEngine.Random.Range(0, 100);
                if (percentRandom < 70)
                    UseAbility(indexAntimagicBomb);
                else
                {
                    int percentRandom2 = UnityEngine.Random.Range(0, 100);
                    if (percentRandom2 > 50)
                        UseAbility(indexOiltheBlade);
                    else
                        UseAbility(indexSignofPower);
                }
            }
        }

        private void LogicOnPos4()
        {
            bool haveBuff = this.HaveBuffOnMonsters();
            if (!haveBuff)
            {
                UseAbility(indexOiltheBlade);
            }
            else
            {
                int percentRandom = UnityEngine.Random.Range(0, 100);
                if (percentRandom < 70)
                    UseAbility(indexAntimagicBomb);
                else
                    UseAbility(indexOiltheBlade);
            }
        }
    }
}
