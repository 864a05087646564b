/*
 * Describes one hit or effect a caster applies to a unit: damage and dread ranges, crit strength,
 * which defences to bypass, buffs to hand out and visual cues. Most fields are plain settings with
 * defaults that callers override. AffectByStat fills the stat-derived part from a UnitStat, while
 * UnitBuff.OnTurn builds one field by field for damage over time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Garvador.System;

namespace Garvador.Battle
{
    public class UnitAffect //affect in battle, no img checks
    {

        /// <summary>
        /// Callback run on a single unit; UnitAbility collects these per mechanic.
        /// </summary>
        public delegate void FuncUnit(Unit _unit);

        public Unit caster;
        public float critPower = 1.5f;
        public float critPowerDread = 1.5f;
        public int skillI;
        public UnitAbility unitAbility;
        public bool cameraShake = false;
        public float addZoom = 0f;
        public bool dontCounterAttack = false;
        public bool breakTargetPrepare = false;
        public bool kamikadze = false;
        public bool useHHMark = false;
        public bool magicAttack = false;
        public bool dontRedirect = false;
        public bool onBackPlane = false;
        public bool critAnyway = false;
        public bool critNever = false;
        public bool critNoSound = false;
        public bool ignoreDefStats = false;
        public bool ignoreDodge = false;
        public bool ignoreWard = false;
        public bool ignoreArmor = false;
        public int accuracy = 0;
        public int luck = 0;
        public int damageMin = 0;
        public int damageMax = 0;
        public int dreadMin = 0;
        public int dreadMax = 0;
        public float damageByLoseSanity; // 0.1f == 10% from damage
        public float[] damageByPosScale;
        public bool dontMiss = false;
        public float damageByDebuffNumTarget;
        public float dreadByDebuffNumTarget;
        public float dreadByTargetInflictedDamage; // 0.5f = 0.5f of target dmg to x2 dread on attack
        public float damageAddIfHpTargetFull = 0f;
        public float plusDamagePerArmor = 0f; //3.5% - 100 armor = 3.5% damage = 0.035f

        public float damageHpPercent = 0f;
        public int manaDamage = 0;

        public string buffTarget = String.Empty;
        public string buffTargetFemaly = String.Empty;
        public string buffTargetMale = String.Empty;
        public string buffSelf = String.Empty;
        public string[] buffTargetRnd;
        public float stressToHeroMana = 0f;
        public int buffTargetIfSanityLose = 0;

        public string[] fxOnBloodTarget;
        public string[] fxOnTarget;

        public string animTarget = String.Empty;
        public string targetFx = String.Empty;
        public string targetDamageColor = String.Empty;
        public string objectInPlace = String.Empty;

        public bool attackNumByBuffsTargets = false;
        public float dmgMultiplerIfStressHalf = 1f;

        public bool prepWithAttack = false;
        public bool goShowSummon = false;
        public float lifeSteal = 0;

        public int chanceKillOnDreadDamage = 0;
        /// <summary>
        /// Neither the plain constructor nor AffectByStat sets this, so it stays null unless a
        /// caller assigns it.
        /// </summary>
        public List<FuncUnit> afterReturnPlace;
        public bool hardAnimDamage = false;



        /// <summary>
        /// Leaves every field at its default, so the caller must set caster, the damage range and
        /// the flags itself.
        /// </summary>
        public UnitAffect() { }
        public static UnitAffect AffectByStat(UnitStat _state, float _damageAbility, float _dreadAbility, Unit _caster)
        {
            UnitAffect affect = new UnitAffect();
            affect.critAnyway = _state.critAnyway;
            affect.caster = _caster;
            affect.skillI = 0;
            // Crit strength scales from the stat: a critMultipler of 2 gives critPower 3.
            affect.critPower = 1.5f * _state.critMultipler;
            affect.critPowerDread = 1.5f * _state.critDreadMultipler;
            affect.chanceKillOnDreadDamage = _state.chanceKillOnDreadDamage;

            affect.ignoreDefStats = _state.ignoreDefStats;
            affect.ignoreDodge = _state.ignoreDodge;
            affect.ignoreWard = _state.ignoreWard;
            affect.ignoreArmor = _state.ignoreArmor;
            affect.accuracy = _state.accuracy;
            affect.luck = _state.luck;


            float _damageProcent = _damageAbility;
            float _dreadProcent = _dreadAbility;
            
            // The stat's base and bonus percentages are added, not multiplied, and the sum scales
            // both damage and dread.
            float _ustat_damageProcent = _state.damagePersent;
            _ustat_damageProcent += _state.damagePersentPlus;

            // Damage and dread both start from the same attackMin/attackMax range and differ only
            // by the ability factor. For example, attackMin 10, attackMax 20, ability damage 1.2
            // and percent 1.0 + 0.1 give damageMin = round(10*1.2*1.1) = round(13.2) = 13 and
            // damageMax = round(26.4) = 26. Math.Round rounds exact halves to the even integer.
            affect.damageMin = (int)Math.Round(_state.attackMin * _damageProcent * _ustat_damageProcent);
            affect.damageMax = (int)Math.Round(_state.attackMax * _damageProcent * _ustat_damageProcent);
            affect.dreadMin = (int)Math.Round(_state.attackMin * _dreadProcent * _ustat_damageProcent);
            affect.dreadMax = (int)Math.Round(_state.attackMax * _dreadProcent * _ustat_damageProcent);
            return affect;
        }
    }
}
