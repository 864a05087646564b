/*
 * Bard AI. At game position 4 it escapes when it is the only living unit from position 4 onward,
 * and otherwise uses ability 0. Elsewhere it counts dispellable negative buffs on its side, and
 * each one adds a 25 percent chance of using ability 3. Otherwise it picks one other ally at
 * random: ability 2 for an ally at full sanity, ability 1 for the rest. The two lists are fields
 * and are cleared on every call.
 */
using System.Collections.Generic;

namespace Garvador.Battle
{
    public class UnitAiBard : UnitAi
    {
        List<Unit> listToHeal = new List<Unit>();
        List<Unit> listToBuff = new List<Unit>();


        /// <summary>
        /// Counts buffs on living units at indexesPosEnemies that are neither marked dontDispel nor
        /// positive.
        /// </summary>
        int GetDebuffNumOnParty()
        {
            int res = 0;
            Unit[] teamUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            foreach (Unit u in teamUnits)
            {
                for (int i = 0; i < u.buffs.Count; i++)
                {
                    UnitBuff buff = u.buffs[i];
                    if (buff.config.dontDispel)
                        continue;
                    if (true == buff.config.IsPositive())
                        continue;
                    res++;
                }
            }
            return res;
        }

        public override void OnStartAction()
        {
            int awake = 0;
            int heal = 1;
            int battleSong = 2;
            int guitarOverhand = 3;
            listToHeal.Clear();
            listToBuff.Clear();

            if (unit.GetPlace().gamePos == 4)
            {
                int iCountTeamUnits = 0;

                // Counts living units in unitsPlaces from index 4 to the end.
                for (int i = 4; i < TorroRen.me.unitsPlaces.Length; i++)
                {
                    Unit u = TorroRen.me.unitsPlaces[i].GetLifeUnit();
                    if (u == null)
                        continue;

                    iCountTeamUnits++;
                }

                if (iCountTeamUnits == 1)
                {
                    unit.Escape();

                    return;
                }
                else
                {
                    UseAbility(awake);
                }

            }
            else
            {
                int iCurseNumOnParty = GetDebuffNumOnParty();
                int randomChose = UnityEngine.Random.Range(0, 100);
                // For example, two debuffs give a threshold of 50: rolls 0 to 49 choose ability 3,
                // and 50 to 99 go on to heal or buff. Four or more debuffs make ability 3 certain.
                if (randomChose >= iCurseNumOnParty * 25)
                {

                    Unit[] teamUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                    foreach (Unit u in teamUnits)
                    {
                        if (this.unit == u) continue;
                        if (u.currentStat.sanity == u.currentStat.iMaxSanity)
                        {
                            listToBuff.Add(u);
                        }
                        else
                        {
                            listToHeal.Add(u);
                        }
                    }
                    int listSize = listToBuff.Count + listToHeal.Count;
                    // With no other living ally, the turn passes without any ability being used.
                    if (listSize == 0)
                    {
                        TorroRen.me.NextUnitTurn();
                    }
                    else
                    {
                        // A single roll covers both lists. Values below the buff count index
                        // listToBuff, and the rest index listToHeal after subtracting that count.
                        // For example, with 2 to buff and 3 to heal, a roll of 3 heals
                        // listToHeal[1].
                        int randomUnit = UnityEngine.Random.Range(0, listSize);
                        if (randomUnit < listToBuff.Count)
                        {
                            UseAbility(battleSong, listToBuff[randomUnit]);
                        }
                        else
                        {
                            int randomHeal = randomUnit - listToBuff.Count;
                            UseAbility(heal, listToHeal[randomHeal]);
                        }
                    }

                }
                else
                {
                    UseAbility(guitarOverhand);
                }
            }
        }
    }
}
