/*
 * Chooses one action per turn for the musketeer. At game position 4 it always uses ability slot 3.
 * Otherwise it first collects the living units at monster positions that carry the
 * musketeer_BaleEye buff. With none marked it uses slot 0. With some marked, it uses slot 2 if at
 * least two living units at enemy positions have sanity at or below half. If not, it uses slot 1
 * on the marked unit with the most hp.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiMusketeer : UnitAi
    {
        public UnitAiMusketeer() : base()
        {

        }


        public override void OnStartAction()
        {
            int abShot = 0;
            int abMarkedShot = 1;
            int abShootSeries = 2;
            int abReload = 3;
            if (unit.GetPlace().gamePos == 4)
            {
                UseAbility(abReload);
                return;
            }
            Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
            List<Unit> listMarked = new List<Unit>();
            bool isMarked = false;
            // isMarked is true exactly when listMarked ends up non-empty, so the else branch below
            // always has a target to choose from.
            foreach (Unit tmpUnit in units)
            {
                if (tmpUnit.BuffFind("musketeer_BaleEye") != null)
                {
                    isMarked = true;
                    listMarked.Add(tmpUnit);
                }
            }
            if (isMarked == false)
            {
                UseAbility(abShot);
            }
            else
            {
                Unit[] allies = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                int num = 0;
                foreach (Unit tmpUnit in allies)
                {
                    // Sanity is turned into a fraction, so 40 out of 100 gives 0.4 and counts
                    // toward the two-unit threshold.
                    float percentSan = Convert.ToSingle(tmpUnit.currentStat.sanity) / Convert.ToSingle(tmpUnit.currentStat.iMaxSanity);
                    if (percentSan <= 0.5f)
                    {
                        ++num;
                    }
                }
                if (num >= 2)
                {
                    UseAbility(abShootSeries);
                }
                else
                {
                    Unit tmpTarget = null;
                    // The comparison is strictly greater, so when two marked units tie on hp the
                    // earlier one in the array is kept.
                    foreach (Unit tmpUnit in listMarked)
                    {
                        if (tmpTarget == null)
                        {
                            tmpTarget = tmpUnit;
                        }
                        else if (tmpUnit.currentStat.hp > tmpTarget.currentStat.hp)
                        {
                            tmpTarget = tmpUnit;
                        }
                    }
                    UseAbility(abMarkedShot, tmpTarget);
                }
            }
        }

    }

}
