/*
 * Picks the shield maiden's action from turn state and party health. OnStartTurn re-enables the
 * stun. The stun (slot 2) is then used at most once before the next OnStartTurn. castNumProtect
 * counts the shield-ups (slot 1) used since the last protect (slot 0) or stun. The checks run in a
 * fixed priority order: a party made only of shield maidens protects, a spent stun means
 * shield-up, low party health means stun, and otherwise a protect follows every two shield-ups.
 */
using System;

namespace Garvador.Battle
{
    public class UnitAiShieldMaiden : UnitAi
    {
        bool canUseStunOnThisTurn;
        int castNumProtect;
        public UnitAiShieldMaiden() : base()
        {

        }

        public override void OnStartTurn()
        {
            canUseStunOnThisTurn = true;
        }
        bool IsLowHpInParty()
        {
            Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            foreach (Unit tmpUnit in units)
            {
                // A unit counts as low when it is at or below 35 percent, so 35 out of 100 hp
                // qualifies.
                float hpPercent = (Convert.ToSingle(tmpUnit.currentStat.hp) / Convert.ToSingle(tmpUnit.currentStat.iMaxHp));
                if (hpPercent <= 0.35f)
                {
                    return true;
                }
            }
            return false;
        }
        bool IsOnlyShielMaidenInParty()
        {
            Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            foreach (Unit tmpUnit in units)
            {
                // Any living unit whose balance sid is neither shield-maiden variant makes this
                // false. An empty array returns true.
                if ("shieldMaiden" != tmpUnit.GetConfigBalance().sid && "elite_shieldMaiden" != tmpUnit.GetConfigBalance().sid)
                {
                    return false;
                }
            }
            return true;
        }


        public override void OnStartAction()
        {
            int abShieldMaidenShieldUp = 0;
            int abShieldMaidenProtect = 1;
            int abShieldMaidenStan = 2;
            bool lowHpFlag = IsLowHpInParty();
            if (lowHpFlag)
            {
                // Even when someone is low, rolls of 51 to 99 cancel the stun, which leaves a 51
                // in 100 chance that it is still used.
                int percent = UnityEngine.Random.Range(0, 100);
                if (percent > 50)
                {
                    lowHpFlag = false;
                }
            }
            if (IsOnlyShielMaidenInParty())
            {
                castNumProtect = 0;
                UseAbility(abShieldMaidenProtect);
            }
            else if (!canUseStunOnThisTurn)
            {
                ++castNumProtect;
                UseAbility(abShieldMaidenShieldUp);
            }
            else if (lowHpFlag == true)
            {
                canUseStunOnThisTurn = false;
                castNumProtect = 0;
                UseAbility(abShieldMaidenStan);
            }
            else
            {
                Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                // Trace: with castNumProtect at 0 the maiden shields up (count 1), then shields up
                // again (count 2), then protects and resets to 0. A lone living unit protects
                // right away.
                if (castNumProtect >= 2 || units.Length == 1)
                {
                    castNumProtect = 0;
                    UseAbility(abShieldMaidenProtect);
                }
                else
                {
                    ++castNumProtect;
                    UseAbility(abShieldMaidenShieldUp);
                }
            }
        }
    }

}
