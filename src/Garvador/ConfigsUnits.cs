using System;

namespace Garvador
{
    /// <summary>
    /// change abilityUpfate json values on unit level up 
    /// </summary>
    [Serializable]
    public class UnitCBalanceAbilityUpdateCmd
    {
        /// <summary>
        /// Command name and its value as a string, applied by AbilityUpgradeMaker on level up.
        /// </summary>
        public string cmd;
        public string value;
    }


    /// <summary>
    /// json ability update
    /// </summary>
    [Serializable]
    public class UnitCBalanceAbilityUpdate
    {
        /// <summary>
        /// Empty by default so a missing field never yields null.
        /// </summary>
        public UnitCBalanceAbilityUpdateCmd[] commands = new UnitCBalanceAbilityUpdateCmd[0];
    }

    /// <summary>
    /// Class for work with unit abilities
    /// </summary>
    public class UnitAbilityConfig
    {

        /// <param name="_unitBalance">Unit config</param>
        /// <param name="_numberAbility">ability number</param>
        /// <param name="_a">json ability balance</param>
        public UnitAbilityConfig( UnitCBalance _unitBalance, int _numberAbility, UnitCBalanceAbility _a)
        {
            unitBalance = _unitBalance;
            numberAbility = _numberAbility;
            // Slot 0 always holds the base ability and slot i+1 the base with update i applied,
            // e.g. two updates give three levels (0..2).
            if (_a.updates == null)
            {
                updates = new UnitCBalanceAbility[1];
                updates[0] = _a;
            }else
            {
                updates = new UnitCBalanceAbility[_a.updates.Length+1];
                updates[0] = _a;
                for (int i=0;i<_a.updates.Length;i++)
                {
                    updates[i+1] = AbilityUpgradeMaker.Make(_a, _a.updates[i]);
                }
            }

        }

        /// <summary>
        /// Get ability balance values with current ability level
        /// </summary>
        public UnitCBalanceAbility Get(int _level)
        {
            // Levels past the last slot fall back to the highest one after logging; negative
            // levels are not checked.
            if (updates.Length <= _level)
            {
                UnityEngine.Debug.Log("invalid ability level " + unitBalance.sid + "[" + numberAbility+"] = "+_level);
                if (updates.Length == 0)
                {
                    return updates[0];
                }

                return updates[updates.Length - 1];
            }
            return updates[_level];
        }


        private UnitCBalance unitBalance;
        private int numberAbility;
        private UnitCBalanceAbility[] updates;
    }
}
