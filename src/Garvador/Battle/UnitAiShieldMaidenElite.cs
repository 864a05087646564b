/*
 * Follows the same action logic as the standard shield maiden, with two differences. A unit counts
 * as low at 60 percent hp, so 60 out of 100 qualifies. There is also no random roll, so a low unit
 * always triggers the stun (slot 2) when it is still available this turn. OnStartTurn re-enables
 * the stun, and castNumProtect counts the shield-ups (slot 1) used since the last protect (slot 0)
 * or stun.
 */
using System;

namespace Garvador.Battle
{
    public class UnitAiShieldMaidenElite : UnitAi
    {
        bool canUseStunOnThisTurn;
        int castNumProtect;
        public UnitAiShieldMaidenElite() : base()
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
                float hpPercent = (Convert.ToSingle(tmpUnit.currentStat.hp) / Convert.ToSingle(tmpUnit.currentStat.iMaxHp));
                if (hpPercent <= 0.6f)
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
            // The party-makeup check comes first, so a party made only of shield maidens protects
            // even if someone is low. An empty array also counts as such a party.
            if(IsOnlyShielMaidenInParty())
            {
                castNumProtect = 0;
                UseAbility(abShieldMaidenProtect);
            }
            else if (!canUseStunOnThisTurn)
            {
                ++castNumProtect;
                UseAbility(abShieldMaidenShieldUp);
            }
            else if (IsLowHpInParty() == true)
            {
                canUseStunOnThisTurn = false;
                castNumProtect = 0;
                UseAbility(abShieldMaidenStan);
            }
            else
            {
                Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                // A protect follows every two shield-ups in a row, counted across this branch and
                // the spent-stun branch. A lone living unit protects immediately.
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
