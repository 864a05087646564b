/*
 * Represents one buff or debuff placed by a caster on a target. When it is added, it snapshots the
 * caster's stats, spawns and parents its particle effect and changes the target's idle look.
 * OnTurn applies one tick of damage computed from that snapshot. OnEnd and OnUnitDie both remove a
 * linked buff from the saved castTargets. OnEnd alone also stops the effect and restores the
 * target's idle colour and speed.
 */
using UnityEngine;
using Garvador.System;

namespace Garvador.Battle
{
    public class UnitBuff
    {

        public Unit caster;
        public Unit target;
        public Unit[] castTargets;

        public BuffConfig config;

        /// <summary>
        /// Starts at config.buffTurn; nothing in this class decrements it.
        /// </summary>
        public int turnLeft;
        public GameObject goFX;
        public bool bCrit;
        /// <summary>
        /// Copy of the caster's stats taken at add time, so later changes to the caster do not
        /// alter this buff's damage.
        /// </summary>
        public UnitStat casterStateOnAdd;

        public UnitBuff(BuffConfig _config, Unit _caster, Unit _target, bool _bCrit)
        {
            bCrit = _bCrit;
            caster = _caster;
            target = _target;
            config = _config;

            turnLeft = config.buffTurn;
            casterStateOnAdd = new UnitStat();
            casterStateOnAdd.CopyFrom(_caster.currentStat, true);
            // An effect on the caster takes precedence over fx_target. A target effect is parented
            // to the target but still takes the caster's layer.
            if (_config.fx != null && _config.fx != string.Empty)
            {
                goFX = Res.Instance().InstPref("fx_units/" + _config.fx);
                goFX.transform.SetParent(_caster.drawer.uTransform);
                goFX.transform.localPosition = Vector3.zero;
                goFX.transform.localEulerAngles = Vector3.zero;
                SetLayerByUnit(_caster.drawer.uGameObject.layer);
            }
            else if (_config.fx_target != string.Empty)
            {
                goFX = Res.Instance().InstPref("fx_units/" + _config.fx_target);
                goFX.transform.SetParent(_target.drawer.uTransform);
                goFX.transform.localPosition = Vector3.zero;
                goFX.transform.localEulerAngles = Vector3.zero;
                SetLayerByUnit(_caster.drawer.uGameObject.layer);
            };


            switch (_config.targetColor)
            {
                case "stun": target.drawer.SetIdleColorStun(); break;
            }
            if (_config.targetIdleSpeed != 1f)
            {
                target.drawer.IdleAnimSpeed = _config.targetIdleSpeed;
            }
        }
        /// <summary>
        /// Child objects on layers above 9 keep their layer, and every other child takes the unit's
        /// layer. The CADispObject pass runs second, so those objects end up on layer 9 even if the
        /// first pass changed them.
        /// </summary>
        public void SetLayerByUnit(int _layer)
        {
            if (goFX == null) { return; }
            Transform[] _childs = goFX.GetComponentsInChildren<Transform>();
            foreach (Transform t in _childs)
            {
                if (t.gameObject.layer > 9) { continue; }
                t.gameObject.layer = _layer;
            }

            CADispObject[] dispObjects = goFX.GetComponentsInChildren<CADispObject>();
            foreach (CADispObject t in dispObjects)
            {
                t.gameObject.layer = 9;
            }
        }
        /// <summary>
        /// Does the same castTargets cleanup as OnEnd but leaves the effect object and the target's
        /// idle visuals untouched.
        /// </summary>
        public void OnUnitDie()
        {
            if (config.removeFromSavedTargetsOnEnd != string.Empty)
            {
                foreach (Unit _un in castTargets)
                {
                    // Released or dead units are skipped; for each live one, the buff found by the
                    // configured name is removed.
                    if (_un.IsReleased() || _un.GetHp() <= 0) { continue; }
                    UnitBuff _dbf = _un.BuffFind(config.removeFromSavedTargetsOnEnd);
                    if (_dbf != null)
                    {
                        _un.BuffRemove(_dbf);
                    }
                }
            }
        }
        public void OnEnd()
        {

            if (config.removeFromSavedTargetsOnEnd != string.Empty)
            {
                foreach (Unit _un in castTargets)
                {
                    if (_un.IsReleased() || _un.GetHp() <= 0) { continue; }
                    UnitBuff _dbf = _un.BuffFind(config.removeFromSavedTargetsOnEnd);
                    if (_dbf != null)
                    {
                        _un.BuffRemove(_dbf);
                    }
                }
            }
            if (null != goFX)
            {
                // The effect is handed to a component that stops emission and destroys it. The
                // reference is then cleared, so a second OnEnd leaves it alone.
                goFX.AddComponent<CAStopEmitterAndDestroy>();
                goFX = null;
            }
            if (string.Empty != config.targetColor)
            {
                target.drawer.SetIdleColorNormal();
            }
            if (config.targetIdleSpeed != 1f)
            {
                target.drawer.IdleAnimSpeed = 1f;
            }
        }


        public void GetRealDamageTraget(out int iMin, out int iMax)
        {
            float damagePercent = casterStateOnAdd.damagePersent;
            damagePercent += casterStateOnAdd.damagePersentPlus;
            // For example, attackMin 10, attackMax 14, debuffDamage 0.5 and percent 1.0 + 0.2 give
            // iMin = round(10*0.5*1.2) = 6 and iMax = round(8.4) = 8.
            iMin = Mathf.RoundToInt(casterStateOnAdd.attackMin * config.debuffDamage * damagePercent);
            iMax = Mathf.RoundToInt(casterStateOnAdd.attackMax * config.debuffDamage * damagePercent);
        }
        public bool OnTurn(Unit _target)
        {
            bool _isKilledByDebuff = false;
            if (config.debuffDamage != 0f)
            {
                UnitAffect _af = new UnitAffect();
                _af.caster = caster;
                GetRealDamageTraget(out _af.damageMin, out _af.damageMax);
                _af.magicAttack = true;
                _af.ignoreDefStats = true;
                // The crit was decided when the buff was added, so every tick of this buff either
                // crits or doesn't. The hit cannot miss, ignores defensive stats and draws no
                // counterattack.
                _af.critAnyway = bCrit;
                _af.critNever = !bCrit;
                _af.critNoSound = true;

                _af.animTarget = "none";
                _af.targetFx = "fire";

                _af.dontMiss = true;
                _af.dontCounterAttack = true; ;
                string _s = LocKit.Get("battleLog_burn", false).text;
                string _sid = LocKit.Get(_target.GetConfigBalance().sid, false).text;
                _s = string.Format(_s, _sid);
                CABattleLog.PhraseBegin(_s);
                _target.Affect(_af, false, false);
                CABattleLog.PhraseEnd();
                // Returns true when the tick left the target released or at zero hp. In that case
                // the active unit info is refreshed two seconds later.
                if (!_target.IsReleased() && _target.GetHp() > 0)
                {
                    _target.drawer.unitInfo.StartUpdateHp();
                }
                else
                {
                    Debug.Log("debuff kill me");
                    TorroRen.me.Invoke("UpdateActiveUnitInfo", 2f);
                    _isKilledByDebuff = true;
                }
            }
            return _isKilledByDebuff;
        }
    }
}
