/*
 * Per-unit battle counters: battles, deaths, damage by type and use counts for six ability slots.
 * CopyFrom makes an independent copy, and Plus adds another record's counters into this one.
 */
using UnityEngine;
using UnityEngine.UI;
using Garvador;

namespace Garvador.Battle
{
    public class UnitStatistic
    {
        public int id;
        /// <summary>
        /// A new record counts as one battle, so adding two fresh records with Plus gives 2.
        /// </summary>
        public int battles = 1;
        public int dies;
        public int damagePhysic;
        public int damageMagic;
        public int damageDread;
        public int[] abilityUse = new int[6];
        public UnitStatistic()
        {
            for (int i = 0; i < abilityUse.Length; i++)
            {
                abilityUse[i] = 0;
            }
        }
        public void CopyFrom(UnitStatistic _s)
        {
            id = _s.id;
            battles = _s.battles;
            dies = _s.dies;
            damagePhysic = _s.damagePhysic;
            damageMagic = _s.damageMagic;
            damageDread = _s.damageDread;
            // A new array is made so the copy never shares abilityUse with the source.
            abilityUse = new int[_s.abilityUse.Length];
            for (int i = 0; i < abilityUse.Length; i++)
            {
                abilityUse[i] = _s.abilityUse[i];
            }
        }
        /// <summary>
        /// The id is left unchanged; only the counters are summed.
        /// </summary>
        public void Plus(UnitStatistic _s)
        {
            battles += _s.battles;
            dies += _s.dies;
            damagePhysic += _s.damagePhysic;
            damageMagic += _s.damageMagic;
            damageDread += _s.damageDread;
            // Loops over this record's length, so _s.abilityUse must be at least as long or
            // indexing throws.
            for (int i = 0; i < abilityUse.Length; i++)
            {
                abilityUse[i] += _s.abilityUse[i];
            }
        }
    }
}
