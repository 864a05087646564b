/*
 * Turns one unit ability's balance config, picked for the current upgrade level, into lists of
 * per-unit callbacks, and answers queries about which mechanic strings it carries. The constructor
 * walks the mechanics array once. It sorts each recognised string into either the target list or
 * the caster list, keeping config order. The query methods read the same array again rather than
 * those lists. The lists hold the FuncUnit delegate type declared by UnitAffect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Garvador.Battle;

namespace Garvador.Battle
{
    /// <summary>
    /// Built for one ability at one upgrade level, because configBalance is resolved only in the
    /// constructor, so a different upgrade needs a new instance.
    /// </summary>
    public class UnitAbility // ability of one unit
    {
        public int id;
        public int upgrade = 0;

        /// <summary>
        /// Callbacks for the ability's target, in the order their mechanics appear; a mechanic
        /// listed twice adds its callback twice.
        /// </summary>
        public List<UnitAffect.FuncUnit> tragetAfterReturnPlace = new List<UnitAffect.FuncUnit>();
        /// <summary>
        /// Callbacks for the caster, filled the same way as the target list.
        /// </summary>
        public List<UnitAffect.FuncUnit> casterAfterReturnPlace = new List<UnitAffect.FuncUnit>();

        /// <summary>
        /// Balance entry for this upgrade level alone, as returned by
        /// rootBalanceConfig.Get(upgrade).
        /// </summary>
        public UnitCBalanceAbility configBalance;
        public UnitAbilityConfig rootBalanceConfig;
        public UnitCSystemAbility configSystem;


        public UnitAbility(int _id, UnitCSystemAbility _system, UnitAbilityConfig _balance, int _upgrade)
        {
            this.id = _id;
            this.upgrade = _upgrade;
            this.configSystem = _system;
            this.configBalance = _balance.Get(_upgrade);
            this.rootBalanceConfig = _balance;
            // With no balance for this upgrade, the ability keeps both callback lists empty
            // instead of reading mechanics.
            if (this.configBalance == null) { return; };
            for (int i = 0; i < this.configBalance.mechanics.Length; i++)
            {
                // Strings not listed here are ignored. attackMovedEnemy and prepareMode add no
                // callback, but HaveMechanic can still detect them. randomPosMove and
                // casterRandomPosMove share Unit.RandomPosMove and differ only in which list
                // receives it, as do the enemy and caster Back and Forward pairs.
                switch (this.configBalance.mechanics[i])
                {
                    //target
                    case "attackMovedEnemy": break;
                    case "prepareMode": break;
                    case "swapPosShade": this.tragetAfterReturnPlace.Add(Unit.SwapPosShade); break;
                    case "swapPos": this.tragetAfterReturnPlace.Add(Unit.SwapPos); break;
                    case "reamoveArmorAndArmorBuffs": this.casterAfterReturnPlace.Add(Unit.RemoveAllArmorAndArmorBuffs); break;
                    case "swapFirstPos": this.casterAfterReturnPlace.Add(Unit.SwapFirstPos); break;
                    case "casterRandomPosMove": this.casterAfterReturnPlace.Add(Unit.RandomPosMove); break;
                    case "randomPosMove": this.tragetAfterReturnPlace.Add(Unit.RandomPosMove); break;
                    case "enemyBack1": this.tragetAfterReturnPlace.Add(Unit.ThrowBackUnit1); break;
                    case "enemyBack2": this.tragetAfterReturnPlace.Add(Unit.ThrowBackUnit2); break;
                    case "enemyBack3": this.tragetAfterReturnPlace.Add(Unit.ThrowBackUnit3); break;
                    case "casterBack1": this.casterAfterReturnPlace.Add(Unit.ThrowBackUnit1); break;
                    case "casterBack2": this.casterAfterReturnPlace.Add(Unit.ThrowBackUnit2); break;
                    case "casterBack3": this.casterAfterReturnPlace.Add(Unit.ThrowBackUnit3); break;
                    case "enemyForward1": this.tragetAfterReturnPlace.Add(Unit.MoveForwardUnit1); break;
                    case "enemyForward2": this.tragetAfterReturnPlace.Add(Unit.MoveForwardUnit2); break;
                    case "enemyForward3": this.tragetAfterReturnPlace.Add(Unit.MoveForwardUnit3); break;
                    case "casterForward1": this.casterAfterReturnPlace.Add(Unit.MoveForwardUnit1); break;
                    case "casterForward2": this.casterAfterReturnPlace.Add(Unit.MoveForwardUnit2); break;
                    case "casterForward3": this.casterAfterReturnPlace.Add(Unit.MoveForwardUnit3); break;
                    case "lichAoeHeal": this.casterAfterReturnPlace.Add(Unit.LichAoeHeal); break;
                    case "lichAoeHeal1": this.casterAfterReturnPlace.Add(Unit.LichAoeHeal1); break;
                    case "lichAoeHeal2": this.casterAfterReturnPlace.Add(Unit.LichAoeHeal2); break;
                    case "lichAoeHeal3": this.casterAfterReturnPlace.Add(Unit.LichAoeHeal3); break;
                    case "alchemistAcidBomb": this.casterAfterReturnPlace.Add(Unit.AlchemistAcidBomb); break;
                    case "mummyDispel": this.casterAfterReturnPlace.Add(Unit.MummyAoeDispel); break;
                    case "mummyDispel1": this.casterAfterReturnPlace.Add(Unit.MummyAoeDispel1); break;
                    case "mummyDispel2": this.casterAfterReturnPlace.Add(Unit.MummyAoeDispel2); break;
                    case "mummyDispel3": this.casterAfterReturnPlace.Add(Unit.MummyAoeDispel3); break;
                    case "bardDispel": this.casterAfterReturnPlace.Add(Unit.BardAoeDispel); break;
                    case "escape": this.casterAfterReturnPlace.Add(Unit.MechEscape); break;
                    case "equalizeHp": this.tragetAfterReturnPlace.Add(Unit.EqualizeHp); break;
                    case "incDebuffTurns": this.tragetAfterReturnPlace.Add(Unit.IncDebuffTurns); break;
                    case "dispelDebuff": this.casterAfterReturnPlace.Add(Unit.DispelDebuff); break;
                    case "healByArmor": this.casterAfterReturnPlace.Add(Unit.HealByArmor); break;
                    case "dispelDebuffAndHealByArmor": this.casterAfterReturnPlace.Add(Unit.DispelDebuffAndHealByArmor); break;
                    case "prepPrince": this.casterAfterReturnPlace.Add(Unit.PrepPrince); break;
                    case "moveToCustomPlace": this.casterAfterReturnPlace.Add(Unit.MoveToCustomPlace); break;
                }
            }
        }

        /// <summary>
        /// True if any mechanic moves the caster itself one to three slots back or forward.
        /// casterRandomPosMove, swapFirstPos and moveToCustomPlace also go to the caster list but
        /// are not counted here. A null mechanics array yields false.
        /// </summary>
        public bool HaveMoveSelfMechanic()
        {
            if (this.configBalance.mechanics != null)
                for (int i = 0; i < this.configBalance.mechanics.Length; i++)
                    switch (this.configBalance.mechanics[i])
                    {
                        case "casterBack1":
                        case "casterBack2":
                        case "casterBack3":
                        case "casterForward1":
                        case "casterForward2":
                        case "casterForward3":
                            return true;
                    }
            return false;
        }
        /// <summary>
        /// Exact, case-sensitive match of one whole mechanic string anywhere in the array; for
        /// example "casterBack1" does not match "casterBack".
        /// </summary>
        public bool HaveMechanic(string _id)
        {
            return (Array.IndexOf(this.configBalance.mechanics, _id) == -1) ? false : true;
        }
    }

}
