/*
 * Builds an upgraded copy of an ability by running a list of text commands over it, and turns each
 * command into localized description text. Make copies the base ability and passes each command in
 * order to ApplyCommand, so later commands see earlier ones: two damageAdd commands of 0.1 add 0.2
 * in total. DescByCommand reads only the command name and formats the ability's current field
 * value, not the command's value. Passing it the ability returned by Make therefore shows the
 * upgraded total. Both switches use the same command names, and an unknown name is logged and
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Garvador.System;

namespace Garvador
{	
	public class AbilityUpgradeMaker
	{
        /// <summary>
        /// The commands act on a new instance filled by CopyFrom rather than on _ability. A
        /// malformed number in any command throws from Parse out of Make, since ApplyCommand
        /// catches nothing.
        /// </summary>
        public static UnitCBalanceAbility Make(UnitCBalanceAbility _ability, UnitCBalanceAbilityUpdate _update)
        {
            var result = new UnitCBalanceAbility();
            result.CopyFrom(_ability);
            // Order matters for set and replace commands: when the same field is set twice, the
            // last command wins.
            for (int i = 0; i < _update.commands.Length; i++)
            {
                ApplyCommand(result, _update.commands[i]);
            }
            return result;
        }

        static Dictionary<string, int> nn;
        static Dictionary<string, int> no;

        /// <summary>
        /// Any exception inside the switch is replaced by a fixed error text. An unknown command
        /// name returns the empty string.
        /// </summary>
        public static string DescByCommand(UnitCBalanceAbility ability, UnitCBalanceAbilityUpdateCmd _cmd)
        {
            string result = string.Empty;
            try
            {
                switch (_cmd.cmd)
                {
                    case "addDamageByDebuffNumTarget":
                        // The field is a fraction shown as a percentage: 0.15 is formatted as 15.
                        result = string.Format(LocKit.Get("addDamageByDebuffNumTarget",false).text, ability.damageByDebuffNumTarget * 100f);
                        break;
                    case "setStressToHeroMana":
                        result = string.Format(LocKit.Get("setStressToHeroMana", false).text, ability.stressToHeroMana);
                        break;
                    case "setObjectInPlace":
                        result = string.Format(LocKit.Get("setObjectInPlace", false).text, ability.objectInPlace);
                        break;
                    case "setDamageHpPercent":
                        result = string.Format(LocKit.Get("setDamageHpPercent", false).text, ability.damageHpPercent * 100f);
                        break;
                    case "addDamageSelf":
                        // The sign picks the text key and the number passed in is never negative.
                        // For example, 5 uses "damageSelf" with 5, and -3 uses "damageSelfP" with
                        // 3. Zero falls to the second key with 0.
                        if (ability.damageSelf > 0)
                            result = string.Format(LocKit.Get("damageSelf", false).text, ability.damageSelf);
                        else
                            result = string.Format(LocKit.Get("damageSelfP", false).text, -ability.damageSelf);
                        break;
                    case "luckAdd":
                        result = string.Format(LocKit.Get("luckAdd", false).text, ability.luck);
                        break;
                    case "replaceMech":
                        // The first mechanic name is itself used as the localization key.
                        // ApplyCommand's replaceMech leaves exactly one entry there; an empty
                        // array throws and lands in the catch.
                        result = LocKit.Get(ability.mechanics[0], false).text;
                        break;
                    case "accuracyPercentAdd":
                        result = string.Format(LocKit.Get("accuracyPercentAdd", false).text, ability.accuracy * 100f);
                        break;
                    case "accuracyAdd":
                        result = string.Format(LocKit.Get("accuracyAdd", false).text, ability.addAccuracy);
                        break;
                    case "damageAdd":
                        result = string.Format(LocKit.Get("damageAdd", false).text, ability.damage * 100f);
                        break;
                    case "dreadAdd":
                        result = string.Format(LocKit.Get("dreadAdd", false).text, ability.dread * 100f);
                        break;
                    case "setBuffSelf":
                        // The buff id is resolved through Configs.Buff and its sid is shown. If
                        // the lookup throws or returns null, the catch returns the error text.
                        result = string.Format(LocKit.Get("setBuffSelf", false).text, Configs.Buff(ability.buffSelf).sid);
                        break;
                    case "setBuffTarget":
                        result = string.Format(LocKit.Get("setBuffTarget", false).text, Configs.Buff(ability.buffTarget).sid);
                        break;
                    default:
                        Debug.Log("invalid update ability command: " + _cmd.cmd);
                        break;
                }
            }
            catch (Exception ) { return "error in upgrade ability"; }
            
            return result;
        }

        /// <summary>
        /// Commands named add or Add accumulate onto the field, while set and replace commands
        /// overwrite it. float.Parse and int.Parse use the current culture, so a value such as
        /// "0.1" may fail where the decimal separator is a comma.
        /// </summary>
        static void ApplyCommand(UnitCBalanceAbility _a, UnitCBalanceAbilityUpdateCmd _cmd)
        {
            switch(_cmd.cmd)
            {
                case "addDamageByDebuffNumTarget":
                    _a.damageByDebuffNumTarget += float.Parse(_cmd.value);
                    break;
                case "setStressToHeroMana":
                    _a.stressToHeroMana = float.Parse(_cmd.value);
                    break;
                case "setObjectInPlace":
                    _a.objectInPlace = _cmd.value;
                    break;
                case "setDamageHpPercent":
                    _a.damageHpPercent = float.Parse(_cmd.value);
                    break;
                case "addDamageSelf":
                    // This field is an integer, so a value such as "1.5" throws a FormatException
                    // here.
                    _a.damageSelf += int.Parse(_cmd.value);
                    break;
                case "luckAdd":
                    _a.luck += int.Parse(_cmd.value);
                    break;
                case "replaceMech":
                    // Replaces the whole mechanics list with a single entry and drops all earlier
                    // mechanics.
                    _a.mechanics = new string[1];
                    _a.mechanics[0] = _cmd.value;
                    break;
                case "accuracyPercentAdd":
                    _a.accuracy += float.Parse(_cmd.value);
                    break;
                case "accuracyAdd":
                    _a.addAccuracy += int.Parse(_cmd.value);
                    break;
                case "damageAdd":
                    _a.damage += float.Parse(_cmd.value);
                    break;
                case "dreadAdd":
                    _a.dread += float.Parse(_cmd.value);
                    break;
                case "setBuffSelf":
                    _a.buffSelf = _cmd.value;
                    break;
                case "setBuffTarget":
                    _a.buffTarget = _cmd.value;
                    break;
                default:
                    Debug.Log("invalid update ability command: " + _cmd.cmd);
                    break;
            }
        }
	}
}
