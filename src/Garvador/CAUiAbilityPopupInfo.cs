/*
 * Shows one shared tooltip for a battle ability at the mouse cursor. Init builds the popup from a
 * prefab once, reuses it afterwards, can move it under a new canvas, and always updates the camera
 * used to place it. Show fills in the localized name and the cost line. It also writes a
 * description whose placeholders FormatDesc replaces with coloured terms, using numbers that the
 * Get* helpers derive from the caster's real damage and from buff or object configs. It then sets
 * the caster and target dots, the area bar and the movement arrows, places the popup at the cursor
 * and forces a layout rebuild. Hide only deactivates it.
 */
using System;
using System.Collections.Generic;
using Garvador.Battle;
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
    public class CAUiAbilityPopupInfo : MonoBehaviour
    {
        /// <summary>
        /// The one shared instance; Init creates it on first use and returns it on every later
        /// call.
        /// </summary>
        private static CAUiAbilityPopupInfo me;

        public Camera uCamera;
        public Text text;
        public Text text2;
        public Text textLevel;
        /// <summary>
        /// Indices 0-3 are the caster position dots and 4-7 the target dots, so Show needs at least
        /// eight entries.
        /// </summary>
        public Image[] abilityPoses;
        public Image aoeConnector;
        public GameObject panelMoves;
        /// <summary>
        /// Show puts the caster's move arrow in index 0 and the target's in index 1, and hides
        /// every entry after the last one used.
        /// </summary>
        public Image[] moves;

        private RectTransform rectTransform;
        private ContentSizeFitter contentSizeFitter;
        private VerticalLayoutGroup layoutGroup;
        private string currentText = string.Empty;
        private Vector3 screenPoint;

        public static CAUiAbilityPopupInfo Init(Camera _camera, Transform _trCanvas, bool rewriteIfExist = false)
        {
            // Unity's bool test is false both for null and for a destroyed object, so a popup
            // destroyed along with its canvas is created again here.
            if (me)
            {
                if (rewriteIfExist)
                {
                    // Assigning parent keeps the popup's world position.
                    me.transform.parent = _trCanvas;
                }
            }
            else
            {
                GameObject go = Res.Instance().InstPref("ui/panelAbilityInfo", Vector3.zero, _trCanvas);
                // The new popup sits at the canvas origin until Show moves it.
                go.transform.localPosition = Vector3.zero;
                me = go.GetComponent<CAUiAbilityPopupInfo>();
            }
            // The camera is replaced on every call, including reuse, because Show converts the
            // cursor position with it.
            me.uCamera = _camera;
            return me;
        }

        private void Start()
        {
            // Starts hidden; Show activates it again.
            gameObject.SetActive(false);
            rectTransform = gameObject.GetComponent<RectTransform>();
            contentSizeFitter = gameObject.GetComponent<ContentSizeFitter>();
            layoutGroup = gameObject.GetComponent<VerticalLayoutGroup>();
        }

        public void Update()
        {
            // Text set by Show changes preferred sizes, so the canvas and layout are recalculated
            // now rather than at the end of the frame, which keeps the ContentSizeFitter's size in
            // step with the new content.
            Canvas.ForceUpdateCanvases();
            // This local hides the cached VerticalLayoutGroup field and looks the component up on
            // each call.
            var layoutGroup = gameObject.GetComponent<LayoutGroup>();
            layoutGroup.CalculateLayoutInputHorizontal();
            layoutGroup.CalculateLayoutInputVertical();
            layoutGroup.SetLayoutHorizontal();
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
        }

        static Dictionary<string, int> hl;
        static Dictionary<string, int> hm;

        private string FormatDesc(UnitStat currentState, UnitCSystemAbility _system, UnitCBalanceAbility _balance)
        {
            // The localized description supplies the format text and the list of placeholder keys;
            // token.values[i] fills the {i} slot.
            LocToken token = LocKit.Get(_system.desc,false);
            string result = token.text;
            // Without keys, the localized text is returned unchanged.
            if ((token.values != null))
            {
                string[] values = new string[token.values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    // Each key becomes rich text: a term key gives a coloured localized word, and
                    // a value key gives a bold coloured number from the caster's stats. A few buff
                    // values stay plain, and unknown keys are shown bold as written. For a
                    // description 'Deals {0} {1}' with keys attackValuePhys and attackTypePhys,
                    // slot 0 gets the scaled damage range and slot 1 the red physical-attack word.
                    switch (token.values[i])
                    {
                        case "attackTypePhys":
                            values[i] = "<color=#ff0000ff>" + "<size=16>" + LocKit.Get("physicalAttack",false).text + "</size>" + "</color>";
                            break;
                        case "attackTypeTrap":
                            values[i] = "<color=#ffff00ff>" + "<size=16>" + LocKit.Get("trap", false).text + "</size>" + "</color>";
                            break;

                        case "support":
                            values[i] = "<color=#008000ff>" + "<size=16>" + LocKit.Get("support", false).text + "</size>" + "</color>";
                            break;

                        case "attackTypeMagic":
                            values[i] = "<color=#00ffffff>" + "<size=16>" + LocKit.Get("magicAttack", false).text + "</size>" + "</color>";
                            break;
                        case "attackTypeDread":
                            values[i] = "<color=#808080ff>" + "<size=16>" + LocKit.Get("dreadAttack", false).text + "</size>" + "</color>";
                            break;

                        case "attackValuePhys":
                            values[i] = "<b>" + "<color=#ff0000ff>" + "<size=16>" + GetPhysicAttackValue(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;
                        
                        case "damageAddIfHpTargetFull":
                            values[i] = "<b>" + "<color=#ff0000ff>" + "<size=16>" + GetPhysicAttackValueIfTargetHull(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;

                        case "damageHpPercent":
                            values[i] = "<b>" + "<color=#ff0000ff>" + "<size=16>" + GetDamageHpPercent(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;

                        case "attackValuePhysAbility7":
                            values[i] = "attackValuePhysAbility7";
                            break;

                        case "damageByDebuffNumTarget":
                            values[i] = "<b>" + "<color=#ff0000ff>" + "<size=16>" + GetDamageByDebuffNumTarget(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;

                        case "attackValueDread":
                            values[i] = "<b>" + "<color=#808080ff>" + "<size=16>" + GetDreadAttackValue(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;
                        case "attackValueMagic":
                            // Magic damage uses the same balance damage multiplier as physical
                            // damage; only the colour differs.
                            values[i] = "<b>" + "<color=#00ffffff>" + "<size=16>" + GetPhysicAttackValue(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;

                        case "stand":
                            
                            values[i] = "<color=#a52a2aff>" + "<size=16>" + LocKit.Get("stand", false).text + "</size>" + "</color>";
                            break;

                        case "debuff":
                            values[i] = "<color=#ff00ffff>" + "<size=16>" + LocKit.Get("debuff", false).text + "</size>" + "</color>";
                            break;
                        case "buff":
                            values[i] = "<color=#00ff00ff>" + "<size=16>" + LocKit.Get("buff", false).text + "</size>" + "</color>";
                            break;
                        case "attackTypeIgn":
                            values[i] = "<color=#ff0000ff>" + "<size=16>" + LocKit.Get("ignitionAttack", false).text + "</size>" + "</color>";
                            break;
                        case "attackValueIgn":
                            // Ignition damage also uses the general damage multiplier, shown in
                            // orange.
                            values[i] = "<b>" + "<color=#ffa500ff>" + "<size=16>" + GetPhysicAttackValue(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;
                        case "buffTargetAccuracy":
                            values[i] = "" + GetBuffTargetAccuracy(currentState, _balance);
                            break;
                        case "buffTargetAccuracyPercentDiv":
                            values[i] = "" + GetBuffTargetAccuracyPercentDiv(currentState, _balance);
                            break;
                        case "buffTargetLuckInv":
                            values[i] = "" + GetBuffTargetLuckInv(currentState, _balance);
                            break;
                        case "buffSelfArmor":
                            values[i] = "" + GetBuffSelfArmor(currentState, _balance);
                            break;
                        case "buffTargetAttack":
                            values[i] = "" + GetBuffTargetAttack(currentState, _balance);
                            break;
                        case "damageMagicIfHaveDebuffCaster":
                            values[i] = "<b>" + "<color=#00ffffff>" + "<size=16>" + GetDamageIfHaveDebuffCaster(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;

                        case "damageSelfHeal":
                            // Shows damageSelf with its sign flipped, so a configured -20 displays
                            // as 20.
                            values[i] = "<b>" + "<color=#00ff00ff>" + "<size=16>" + -_balance.damageSelf + "</size>" + "</color>" + "</b>";
                            break;
                        case "damageSelf":
                            values[i] = "<b>" + "<color=#ff0000ff>" + "<size=16>" + _balance.damageSelf + "</size>" + "</color>" + "</b>";
                            break;
                        case "buffSelfDamageTargetHeal":
                            // The self buff's target damage is shown with its sign flipped, the
                            // same way as damageSelfHeal.
                            values[i] = "<b>" + "<color=#00ff00ff>" + "<size=16>" + -GetBuffSelfDamageTarget(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;
                        case "buffTargetDamagePersentPlus":
                            values[i] = "" + GetBuffTargetDamagePersentPlus(currentState, _balance);
                            break;

                        case "buffTargetInitiativeInv":
                            // The Inv key shows the same rounded initiative negated, so a buff
                            // initiative of -2 displays as 2.
                            values[i] = "" + -GetBuffTargetnInitiative(currentState, _balance);
                            break;
                        case "buffTargetInitiative":
                            values[i] = "" + GetBuffTargetnInitiative(currentState, _balance);
                            break;
                        case "buffTargetDebuffDamage":
                            values[i] = "<b>" + "<color=#ffa500ff>" + "<size=16>" + GetBuffTargetDebuffDamage(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;
                        case "attackValueDreadFromObjectOnNewUnit":
                            values[i] = "<b>" + "<color=#808080ff>" + "<size=16>" + GetAttackValueFromObjectDreadOnNewUnit(currentState, _balance) + "</size>" + "</color>" + "</b>";
                            break;

                        default:
                            values[i] = "<b>" + token.values[i] + "</b>";
                            break;
                    }
                }
                // If the localized text has more {n} slots than keys, or malformed braces,
                // string.Format throws; the error is logged and the raw localized text, braces
                // included, is returned.
                try
                {
                    result = string.Format(result, values);
                }
                catch (Exception)
                {
                    Debug.Log("Error format ability ");
                }

            }
            return result;
        }
        /// <summary>
        /// Shows one number when the buff's attack bounds match and '(min-max)' otherwise; bounds 5
        /// and 8 give '(5-8)'.
        /// </summary>
        private string GetBuffTargetAttack(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            // An unknown buffTarget id puts an error marker in the text instead of throwing.
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return "ERR_BUFF_TARGET";
            }
            if (buff.attackMin == buff.attackMax)
            {
                return string.Empty + buff.attackMin;
            }
            return "(" + buff.attackMin + "-" + buff.attackMax + ")";
        }
        /// <summary>
        /// Reads the self buff, while most helpers here read buffTarget, and shows its flat armor
        /// value.
        /// </summary>
        private string GetBuffSelfArmor(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff((configBalance.buffSelf));
            if (buff == null)
            {
                return "ERR_BUFF_TARGET";
            }
            return string.Empty + buff.armor;
        }
        /// <summary>
        /// Returns a number rather than text because FormatDesc negates it before display; a fixed
        /// sentinel stands in when the self buff is missing.
        /// </summary>
        private int GetBuffSelfDamageTarget(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffSelf);
            if (buff == null)
            {
                return -100500;
            }
            return (buff.damageTarget);
        }
        /// <summary>
        /// The buff's initiative is rounded to the nearest whole number; a missing buff gives 0.
        /// </summary>
        private int GetBuffTargetnInitiative(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return 0;
            }
            return Mathf.RoundToInt(buff.initiative);
        }
        /// <summary>
        /// Scales the caster's first real damage range by the buff's debuffDamage factor: 0.3 on
        /// 10-20 gives '30% (3-6)', or one number in brackets when both ends round alike.
        /// </summary>
        private string GetBuffTargetDebuffDamage(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return "0";
            }
            int damageMin, damageMax, damageMin2, damageMax2;
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            int minDmg = Mathf.RoundToInt(damageMin * buff.debuffDamage);
            int maxDmg = Mathf.RoundToInt(damageMax * buff.debuffDamage);
            if (minDmg == maxDmg)
            {
                return string.Empty + Mathf.RoundToInt(buff.debuffDamage * 100) + "% (" + minDmg + ")";
            }
            return string.Empty + Mathf.RoundToInt(buff.debuffDamage * 100) + "% (" + minDmg + "-" + maxDmg + ")";
        }
        /// <summary>
        /// A factor of 0.15 becomes '15%'; a missing buff shows '0%'.
        /// </summary>
        private string GetBuffTargetDamagePersentPlus(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return "0%";
            }
            return string.Empty + Mathf.RoundToInt(buff.damagePersentPlus * 100) + "%";
        }
        /// <summary>
        /// Turns an accuracy multiplier into the change it causes: 0.8 gives -(100-80) = '-20%',
        /// and 1.2 gives '20%'.
        /// </summary>
        private string GetBuffTargetAccuracyPercentDiv(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return "ERR_BUFF_TARGET";
            }
            return string.Empty + (-(100 - Mathf.RoundToInt(buff.accuracyPersent * 100))) + "%";
        }
        private string GetBuffTargetAccuracy(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return "ERR_BUFF_TARGET";
            }
            return string.Empty + buff.accuracy;
        }
        /// <summary>
        /// Shows the buff's luck with its sign flipped, so -3 reads as 3.
        /// </summary>
        private string GetBuffTargetLuckInv(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            BuffConfig buff = Configs.Buff(configBalance.buffTarget);
            if (buff == null)
            {
                return "ERR_BUFF_TARGET";
            }
            return string.Empty + (-buff.luck);
        }
        /// <summary>
        /// Applies the damageByDebuffNumTarget multiplier to the caster's first real damage range:
        /// 1.5 on 10-14 gives '150% (15-21)'. The percentage is truncated by the int cast, while
        /// the bounds are rounded.
        /// </summary>
        private string GetDamageByDebuffNumTarget(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            int damageMin, damageMax, damageMin2, damageMax2;
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            int minDmg = Mathf.RoundToInt(configBalance.damageByDebuffNumTarget * damageMin);
            int maxDmg = Mathf.RoundToInt(configBalance.damageByDebuffNumTarget * damageMax);
            string dmgString;
            if (maxDmg != minDmg)
            {
                dmgString = string.Empty + (((int)(configBalance.damageByDebuffNumTarget * 100.0f)) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            else
            {
                dmgString = string.Empty + (((int)(configBalance.damageByDebuffNumTarget * 100.0f)) + "% (" + minDmg + ")");
            }
            return dmgString;
        }
        /// <summary>
        /// Shows only the configured percentage, 0.2 as '20%', without using the caster's damage.
        /// </summary>
        private string GetDamageHpPercent(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            return (Mathf.RoundToInt(configBalance.damageHpPercent * 100.0f)) + "%";
        }
        /// <summary>
        /// Follows the GetPhysicAttackValue pattern with the damageAddIfHpTargetFull multiplier.
        /// </summary>
        private string GetPhysicAttackValueIfTargetHull(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            int damageMin, damageMax, damageMin2, damageMax2;
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            int minDmg = Mathf.RoundToInt(configBalance.damageAddIfHpTargetFull * damageMin);
            int maxDmg = Mathf.RoundToInt(configBalance.damageAddIfHpTargetFull * damageMax);
            string dmgString;
            if (maxDmg != minDmg)
            {
                dmgString = string.Empty + (((int)(configBalance.damageAddIfHpTargetFull * 100.0f)) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            else
            {
                dmgString = string.Empty + (((int)(configBalance.damageAddIfHpTargetFull * 100.0f)) + "% (" + minDmg + ")");
            }
            return dmgString;
        }
        /// <summary>
        /// Scales the caster's first damage range by the balance damage multiplier: 1.2 on 10-15
        /// gives 12 and 18, shown as '120% (12-18)'. When both ends round to the same value, only
        /// one appears, as in '120% (12)'.
        /// </summary>
        private string GetPhysicAttackValue(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            int damageMin, damageMax, damageMin2, damageMax2;
            // Only the first min/max pair is used here; the second pair feeds the dread values.
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            int minDmg = Mathf.RoundToInt(configBalance.damage * damageMin);
            int maxDmg = Mathf.RoundToInt(configBalance.damage * damageMax);
            string dmgString;
            if (maxDmg != minDmg)
            {
                dmgString = string.Empty + (((int)(configBalance.damage * 100.0f)) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            else
            {
                dmgString = string.Empty + (((int)(configBalance.damage * 100.0f)) + "% (" + minDmg + ")");
            }
            return dmgString;
        }

        /// <summary>
        /// Follows the same pattern with the damageIfHaveDebuffCaster multiplier.
        /// </summary>
        private string GetDamageIfHaveDebuffCaster(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            int damageMin, damageMax, damageMin2, damageMax2;
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            int minDmg = Mathf.RoundToInt(configBalance.damageIfHaveDebuffCaster * damageMin);
            int maxDmg = Mathf.RoundToInt(configBalance.damageIfHaveDebuffCaster * damageMax);
            string dmgString;
            if (maxDmg != minDmg)
            {
                dmgString = string.Empty + (((int)(configBalance.damageIfHaveDebuffCaster * 100.0f)) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            else
            {
                dmgString = string.Empty + (((int)(configBalance.damageIfHaveDebuffCaster * 100.0f)) + "% (" + minDmg + ")");
            }
            return dmgString;
        }
        /// <summary>
        /// Reads the dreadOnNewUnit factor of the object config named by objectInPlace and applies
        /// it to the caster's second damage range; if that config does not exist, the text is '0'.
        /// </summary>
        private string GetAttackValueFromObjectDreadOnNewUnit(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            int damageMin, damageMax, damageMin2, damageMax2;
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            var zone = Configs.GetObjectInPlace(configBalance.objectInPlace);
            if (zone == null) return "0";
            int minDmg = Mathf.RoundToInt(zone.dreadOnNewUnit * damageMin2);
            int maxDmg = Mathf.RoundToInt(zone.dreadOnNewUnit * damageMax2);
            string dmgString;
            if (maxDmg != minDmg)
            {
                dmgString = string.Empty + (Mathf.RoundToInt(zone.dreadOnNewUnit * 100.0f) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            else
            {
                dmgString = string.Empty + (Mathf.RoundToInt(zone.dreadOnNewUnit * 100.0f) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            return dmgString;
        }
        /// <summary>
        /// Applies the dread multiplier to the second damage range, so 0.5 on 8-12 gives '50%
        /// (4-6)'; the percentage here is rounded, not truncated.
        /// </summary>
        private string GetDreadAttackValue(UnitStat currentState, UnitCBalanceAbility configBalance)
        {
            int damageMin, damageMax, damageMin2, damageMax2;
            currentState.GetRealDamage(out damageMin, out damageMax, out damageMin2, out damageMax2);
            int minDmg = Mathf.RoundToInt(configBalance.dread * damageMin2);
            int maxDmg = Mathf.RoundToInt(configBalance.dread * damageMax2);
            string dmgString;
            if (maxDmg != minDmg)
            {
                dmgString = string.Empty + (Mathf.RoundToInt(configBalance.dread * 100.0f) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            else
            {
                dmgString = string.Empty + (Mathf.RoundToInt(configBalance.dread * 100.0f) + "% (" + minDmg + "-" + maxDmg + ")");
            }
            return dmgString;
        }
        
        /// <summary>
        /// Fills every part of the popup from the given ability data and caster stats, then moves
        /// it to the cursor.
        /// </summary>
        public void Show(UnitStat _currentState, UnitCSystemAbility _system, UnitCBalanceAbility _balance, Unit _unit = null)
        {
            string abilityName = LocKit.Get(_system.name, false).text;
            string abilityDesc = FormatDesc(_currentState, _system, _balance);

            textLevel.text = string.Empty;
            // If both costs are nonzero, the mega-resource line replaces the mana line; with
            // neither, the cost text stays empty.
            if (_balance.costMana != 0)
            {
                textLevel.text = string.Format(LocKit.Get("manaCost",false).text, _balance.costMana);
            }
            if (_balance.costMegaRes != 0)
            {
                textLevel.text = string.Format(LocKit.Get("costMegaRes",false).text, _balance.costMegaRes);
            }

            this.gameObject.SetActive(true);
            this.text.text = abilityName;
            this.text2.text = abilityDesc;
            for (int x = 0; x < 4; x++)
            {
                // Array.IndexOf returns -1 when the value is absent, so this test means 'from
                // contains 3 - x'. The caster dots are mirrored: from {0, 1} lights dots 3 and 2.
                if (Array.IndexOf(_balance.from, 3 - x) is int index && index >= 0 && index < _balance.from.Length)
                {
                    abilityPoses[x].sprite = Res.Instance().GetSprite("ui/AbilityPopup/skill_info_gold_dot");
                }
                else
                {
                    abilityPoses[x].sprite = Res.Instance().GetSprite("ui/AbilityPopup/skill_info_empty_dot");
                }
            }
            bool bFriend = true;
            // Abilities aimed at the caster or its allies hide the target row and the bar; any
            // other side counts as hostile and shows the four target dots.
            if (_balance.targetSide != "self" && _balance.targetSide != "friendWithoutMe")
            {

                bFriend = false;
                // Start begins above and End below every index so the first hit sets both; with no
                // targets the span stays negative.
                int TargetsStart = 100;
                int TargetsEnd = 0;
                for (int x = 0; x < 4; x++)
                {
                    // Target dots are not mirrored: targets {1, 3} light dots 5 and 7 and give a
                    // span from 1 to 3.
                    if (Array.IndexOf(_balance.targets, x) is int index && index >= 0 && index < _balance.targets.Length)
                    {
                        abilityPoses[x + 4].sprite = Res.Instance().GetSprite("ui/AbilityPopup/skill_info_red_dot");

                        if (x < TargetsStart)
                        {
                            TargetsStart = x;
                        }
                        if (x > TargetsEnd)
                        {
                            TargetsEnd = x;
                        }
                    }
                    else
                    {
                        abilityPoses[x + 4].sprite = Res.Instance().GetSprite("ui/AbilityPopup/skill_info_empty_dot");
                    }
                    abilityPoses[x + 4].gameObject.SetActive(true);
                }
                // Only these multi-target kinds draw the bar joining the first and last targeted
                // dots.
                if (_balance.targetType == "aoe" || _balance.targetType == "rnd" || _balance.targetType == "rnd2" || _balance.targetType == "friend1enemy2")
                {
                    aoeConnector.gameObject.SetActive(true);
                    RectTransform rectT = aoeConnector.GetComponent<RectTransform>();
                    float value = (TargetsEnd - TargetsStart);
                    // One target gives a span of 0 and no targets a negative span; both hide the
                    // bar.
                    if (value > 0)
                    {
                        aoeConnector.gameObject.SetActive(true);
                        // For targets 1 to 3, the bar starts at x = 122 + 1*24 = 146 and is 2*24 =
                        // 48 wide.
                        rectT.anchoredPosition = new Vector2(122 + TargetsStart * 24, -12.4f);
                        rectT.sizeDelta = new Vector2(value * 24, 6);
                    }
                    else
                    {
                        aoeConnector.gameObject.SetActive(false);
                    }
                }
                else
                {
                    aoeConnector.gameObject.SetActive(false);
                }
            }
            else
            {
                aoeConnector.gameObject.SetActive(false);
                for (int x = 0; x < 4; x++)
                {
                    abilityPoses[x + 4].gameObject.SetActive(false);
                }
            }

            int moveAllyBy = 0;
            int moveEnemyBy = 0;
            // When several entries move the same side, the last one in the array wins; unknown
            // entries leave both values unchanged.
            for (int i = 0; i < _balance.mechanics.Length; i++)
            {
                switch (_balance.mechanics[i])
                {
                    case "casterBack1":
                        moveAllyBy = -1;
                        break;
                    case "casterBack2":
                        moveAllyBy = -2;
                        break;
                    case "casterBack3":
                        moveAllyBy = -3;
                        break;
                    case "casterForward1":
                        moveAllyBy = 1;
                        break;
                    case "casterForward2":
                        moveAllyBy = 2;
                        break;
                    case "casterForward3":
                        moveAllyBy = 3;
                        break;
                    case "enemyBack1":
                        moveEnemyBy = -1;
                        break;
                    case "enemyBack2":
                        moveEnemyBy = -2;
                        break;
                    case "enemyBack3":
                        moveEnemyBy = -3;
                        break;
                    case "enemyForward1":
                        moveEnemyBy = 1;
                        break;
                    case "enemyForward2":
                        moveEnemyBy = 2;
                        break;
                    case "enemyForward3":
                        moveEnemyBy = 3;
                        break;
                }
            }
            // For hostile abilities the target's movement is drawn mirrored, so enemyBack1 shows
            // the forward1 arrow.
            if (!bFriend)
            {
                moveEnemyBy = -moveEnemyBy;
            }
            if (moveEnemyBy == 0 && moveAllyBy == 0)
            {
                panelMoves.SetActive(false);
            }
            else
            {
                panelMoves.SetActive(true);
                // Counts the arrows placed so the loop below can hide the rest.
                int drawnCounter = 0;
                // The caster's arrow always goes in slot 0 and is green.
                if (moveAllyBy != 0)
                {
                    Image element = moves[drawnCounter];
                    ++drawnCounter;

                    element.color = Color.green;
                    element.gameObject.SetActive(true);

                    switch (moveAllyBy)
                    {
                        case -3:
                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/backward3");
                            break;
                        case -2:
                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/backward2");
                            break;
                        case -1:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/backward1");
                            break;
                        case 1:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/forward1");
                            break;
                        case 2:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/forward2");
                            break;
                        case 3:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/forward3");
                            break;
                    }
                }
                else
                {
                    moves[0].gameObject.SetActive(false);
                }
                if (moveEnemyBy != 0)
                {
                    // The target arrow always uses slot 1, even when there is no caster arrow
                    // (slot 0 is then hidden); it is green for friendly abilities and red for
                    // hostile ones.
                    drawnCounter = 1;
                    Image element = moves[drawnCounter];
                    ++drawnCounter;
                    if (bFriend)
                    {
                        element.color = Color.green;
                    }
                    else
                    {
                        element.color = Color.red;
                    }
                    element.gameObject.SetActive(true);
                    switch (moveEnemyBy)
                    {

                        case -3:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/backward3");
                            break;
                        case -2:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/backward2");
                            break;
                        case -1:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/backward1");
                            break;
                        case 1:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/forward1");
                            break;
                        case 2:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/forward2");
                            break;
                        case 3:

                            element.sprite = Res.Instance().GetSprite("ui/MoveDir/forward3");
                            break;
                    }
                }
                else
                {
                    moves[1].gameObject.SetActive(false);
                }
                // Hides the slots after the last one used: from 1 if only the caster moves, from 2
                // otherwise.
                for (int i = drawnCounter; i < moves.Length; i++)
                {
                    moves[i].gameObject.SetActive(false);
                }
            }
            Vector3 pos = Input.mousePosition;
            // ScreenToWorldPoint needs a depth; 10 places the point 10 units in front of the
            // camera.
            pos.z = 10;
            screenPoint = uCamera.ScreenToWorldPoint(pos);
            rectTransform.position = screenPoint;
            // Zeroing local z afterwards keeps the popup flat in its canvas plane, whatever depth
            // the conversion used.
            Vector3 pos1 = rectTransform.localPosition;
            pos1.z = 0;
            rectTransform.localPosition = pos1;

            // Calling Update directly rebuilds the layout now, so the popup has its final size on
            // the first frame it is shown.
            Update();
            
           
        }
        
        /// <summary>
        /// Hiding only deactivates the popup; its content stays until the next Show rewrites it.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
