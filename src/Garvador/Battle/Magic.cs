/*
 * Wraps one configured spell. Init loads its config and optional voice set, and GetManaCost
 * applies buff and talent modifiers to the cost. CastTo applies the effects to one target or to
 * every unit, and CastInstance runs summon mechanics that need no target. ToUnit applies the buff,
 * mechanics, heal, damage and dread to a single living, targetable unit.
 */
using UnityEngine;
using System.Collections.Generic;
using Garvador.System;

namespace Garvador.Battle
{
    public class Magic
    {
        public MagicConfig config;

        public Magic()
        {

        }
        SoundSet soundSet;

        public void Init(string _sid)
        {
            config = Configs.Magic(_sid);

            // An empty soundSet in the config means no voice; soundSet then stays null and CastTo
            // plays nothing.
            if (config.soundSet != string.Empty)
            {
                soundSet = SoundManager.LoadSet("VOICE/SPELLS AND SPECIAL/Using a spell/" + config.soundSet, 0, "voice", Sound.MixerGroup.Voice);
            }
        }


        public int GetManaCost()
        {
            // Order matters here: the multipliers round first, then the talent halves by integer
            // division. A cost of 7 with magicCostMore becomes round(8.4) = 8, which the talent
            // halves to 4.
            int cost = config.cost;

            GameData gd = GameData.Instance();

            if (gd.IsBuffHave("magicCostMore"))
            {
                cost = Mathf.RoundToInt(cost * 1.2f);
            }

            if (gd.IsBuffHave("magicCostMegaMore"))
            {
                cost = Mathf.RoundToInt(cost * 10000);
            }

            if (gd.IsTalantOpen("arcanaAntediluvia"))
            {
                cost = cost / 2;
            }

            return cost;
        }

        public bool CastTo(Unit _unit)
        {
            UnityEngine.Debug.Log("cast magic " + config.sid);

            List<Unit> ulist = TorroRen.me.GetUnitsList();

            switch (config.targetType)
            {

                // The all type hands every listed unit to ToUnit, which skips dead, released and
                // non-targetable ones; any other type uses only _unit.
                case "all":
                    for (int i = 0; i < ulist.Count; i++)
                    {
                        Unit u = ulist[i];
                        ToUnit(u);
                    }
                    break;

                default:
                    ToUnit(_unit);
                    break;
            }

            if (soundSet != null)
            {
                SoundManager.PlaySet(TorroRen.me.transform, soundSet);
            }

            // Each ToUnit call clears the global pause, so this pause is set after all effects are
            // applied; whip casts leave it cleared.
            if (config.sid != "whip")
            {
                TorroRen.me.GlobalPause(1);
            }

            return true;
        }

        public bool CastInstance()
        {
            foreach (string s in config.mechanics)
            {
                switch (s)
                {
                    case "summonShadow":
                        Unit[] unitMonsters = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);

                        // Summons only while fewer than four monster slots hold living units. The
                        // shade starts hidden and fades in, initiative is rebuilt to include it,
                        // and the first successful mechanic ends the cast.
                        if (unitMonsters.Length < 4)
                        {
                            Unit newU = TorroRen.me.SummonUnit("shade", false);

                            newU.drawer.DieAnimationSetHiden();
                            newU.drawer.DieAnimationGoShow();

                            TorroRen.me.UpdateIniciative();
                            return true;
                        }
                        break;

                    default: break;
                }
            }
            return false;
        }

        bool ToUnit(Unit u)
        {
            // Returns false without any effect for null, released, dead or non-targetable units.
            if (u == null) return false;

            if (u.IsReleased()) return false;

            if (u.GetHp() <= 0) return false;



            if (!u.bAbilityTarget) return false;


            if (config.buff != string.Empty)
            {
                u.AddBuff(config.buff, u, true, true, false);

                u.PushPhrase("qBuffedByIratus");
            }

            // The second buff applies only to a unit whose balance sid is brideOfIratus.
            if (config.buffBrideOfIratus != string.Empty && u.GetConfigBalance().sid == "brideOfIratus")
            {
                u.AddBuff(config.buffBrideOfIratus, u, true, true, false);
            }

            for (int i = 0; i < config.mechanics.Length; i++)
            {
                MechToUnit(u, config.mechanics[i]);
            }


            if (config.healPercent != 0)
            {
                // The heal is a fraction of max hp, truncated: 0.25 of 42 is 10.5, which becomes
                // 10. The result is then capped at iMaxHp.
                int iHeal = (int)(u.GetMaxHp() * config.healPercent);

                u.currentStat.hp += iHeal;

                if (u.currentStat.hp > u.currentStat.iMaxHp)
                {
                    u.currentStat.hp = u.currentStat.iMaxHp;
                }

                u.PrintText(iHeal + "", UnitInfoText.EType.Heal);

            }

            if (config.damage != 0)
            {
                u.DamageSelf(config.damage);

                // The hit animation and hp bar update only when the unit survives the damage.
                if (u.currentStat.hp > 0)
                {
                    u.drawer.AnimDamage(string.Empty, (float)u.currentStat.hp / (float)u.currentStat.iMaxHp);
                    u.drawer.unitInfo.UpdateInfo();
                    u.drawer.unitInfo.StartUpdateHp();
                }

            }

            if (config.dread != 0)
            {
                u.DreadDamage(u, config.dread, string.Empty);

                // After the dread damage, every living unit is asked to move forward.
                Unit[] arrUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);

                foreach (Unit unit in arrUnits)
                {
                    unit.MoveForwardIfCan();
                }
            }

            TorroRen.me.GlobalPauseClear();

            return true;
        }

        void MagicDispel(Unit _unit)
        {

            // Released or dead units are left alone; enemies lose only their buffs through
            // DispelBuffs, while friends go through Dispel(true).
            if (_unit.IsReleased()) return;
            if (_unit.currentStat.hp <= 0) return;

            if (_unit.IsEnemy())
            {
                _unit.DispelBuffs();
            }
            else
            {
                _unit.Dispel(true);
            }
        }


        void MechToUnit(Unit _unit, string _mech)
        {
            // Unknown mechanic names do nothing here, including summonShadow, which CastInstance
            // handles.
            switch (_mech)
            {
                case "forward1":
                    Unit.MoveForwardUnit1(_unit);
                    break;

                case "dispel":
                    MagicDispel(_unit);
					break;

				case "kill":
					// Kill bypasses damage entirely, and TorroRen is then asked to move a unit
					// forward.
					_unit.Die(null, Unit.EKillАFeature.Magic);
					TorroRen.me.MoveUnitForwardIfCan();
					break;

                default:
                    break;
            }
        }

    }
}
