/*
 * Picks the task master's action. At game position 4 it always uses slot 2. Otherwise it rebuilds
 * two candidate lists from the other living units at enemy positions, based on the taskMaster_Whip
 * and taskMaster_dmg buffs. When neither list has a candidate, it uses slot 2. At position 5 it
 * uses slot 2 on a 49 in 100 roll and buffs otherwise. At any other position it always buffs.
 * UseBuff chooses uniformly across both lists and uses slot 0 or slot 1 on the chosen unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiTaskMaster : UnitAi
    {
        List<Unit> listFriendsForAcc = new List<Unit>();
        List<Unit> listFriendsForDmg = new List<Unit>();
        public UnitAiTaskMaster() : base()
        {

        }


        public override void OnStartAction()
        {
            int abWhip = 0;
            int abWork = 1;
            int abLash = 2;

            // Both lists are cleared every action so candidates reflect the current buffs only.
            listFriendsForAcc.Clear();
            listFriendsForDmg.Clear();
            if (unit.GetPlace().gamePos == 4)
            {
                UseAbility(abLash);
            }
            else
            {
                Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                foreach (Unit tmpUnit in units)
                {
                    if (tmpUnit == this.unit)
                    {
                        continue;
                    }
                    // A unit without the whip buff waits for slot 0. A unit that has the whip but
                    // not the damage buff waits for slot 1. A unit with both buffs is not a
                    // candidate.
                    if (tmpUnit.BuffFind("taskMaster_Whip") == null)
                    {
                        listFriendsForAcc.Add(tmpUnit);
                    }
                    else if (tmpUnit.BuffFind("taskMaster_dmg") == null)
                    {
                        listFriendsForDmg.Add(tmpUnit);
                    }
                }
                bool canBuff = (listFriendsForDmg.Count > 0 || listFriendsForAcc.Count > 0);
                if (canBuff)
                {
                    if (this.unit.GetPlace().gamePos == 5)
                    {
                        int percent = UnityEngine.Random.Range(0, 100);
                        if (percent > 50)
                        {
                            UseAbility(abLash);
                        }
                        else
                        {
                            UseBuff();
                        }
                    }
                    else
                    {
                        UseBuff();
                    }
                }
                else
                {
                    UseAbility(abLash);
                }
            }
        }

        void UseBuff()
        {
            int sizeBuffAll = listFriendsForAcc.Count + listFriendsForDmg.Count;
            // The draw covers both lists as one range. For example, with 2 accuracy candidates and
            // 3 damage candidates the draw is 0 to 4, and a draw of 3 picks listFriendsForDmg[1]
            // for slot 1.
            int rndBuff = UnityEngine.Random.Range(0, sizeBuffAll);
            // With no candidates at all, the turn is passed on instead of using an ability.
            // Range(0, 0) above has already returned 0 by this point, and that value goes unused.
            if (sizeBuffAll <= 0)
            {
                TorroRen.me.NextUnitTurn();
                return;
            }
            if (rndBuff < listFriendsForAcc.Count)
            {
                UseAbility(0, listFriendsForAcc[rndBuff]);
            }
            else
            {
                int tmpRnd = rndBuff - listFriendsForAcc.Count;
                UseAbility(1, listFriendsForDmg[tmpRnd]);
            }
        }

    }

}
