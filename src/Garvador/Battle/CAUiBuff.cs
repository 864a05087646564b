/*
 * Fills one row of a buff tooltip from a UnitBuff: its localized name, a wrapped description, a
 * remaining-turns counter or an infinite marker, and an icon sprite. Init sets up the row from the
 * first buff and then hands it to PushUnitBuff. CAUiBuffInfo also calls PushUnitBuff for later
 * buffs that share the same config. Each push re-renders the name with a stack count and sets the
 * counter to the longest remaining duration among the gathered buffs. FormatDesc maps the
 * placeholder names listed in the localized description to values from the buff, some of them
 * computed by helper methods, and inserts them with string.Format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Garvador;
using Garvador.System;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using Garvador.Battle;
using UnityEngine.UI;

namespace Garvador.Battle
{
	public class CAUiBuff : MonoBehaviour
	{

		public Image icon;

		public Text textName;

		public Text textDesc;

		public Text turnLeft;

		public GameObject goInfinite;

		/// <summary>
		/// Set by Init. CAUiBuffInfo compares it by reference to decide whether a new buff stacks
		/// into this row.
		/// </summary>
		public BuffConfig buffConfig;

		/// <summary>
		/// Every buff merged into this row, including the one passed to Init. Its count drives the
		/// stack prefix on the name.
		/// </summary>
		public List<UnitBuff> listBuffs = new List<UnitBuff>();

		public void Init(UnitBuff _buff)
		{
			this.buffConfig = _buff.config;

			this.textName.text = LocKit.Get(_buff.config.name).text;
			// The description comes from the first buff only, because PushUnitBuff never touches
			// textDesc. The layout is rebuilt right away so the text's RectTransform takes its new
			// height at once.
			this.textDesc.text = TextResolver.Split(this.FormatDesc(_buff), 35);
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.textDesc.GetComponent<RectTransform>());

			if (_buff.config.infinite)
			{
				this.goInfinite.SetActive(true);
				this.turnLeft.gameObject.SetActive(false);
			}
			else
			{
				this.goInfinite.SetActive(false);
				this.turnLeft.gameObject.SetActive(true);
				this.turnLeft.text = "" + _buff.turnLeft;
			}

			this.icon.sprite = Res.Instance().GetSprite("ui/buffs/buff_icon_"+ _buff.config.icon);
			// The name and counter set above are overwritten here. With a single buff in the list,
			// PushUnitBuff renders the plain name.
			this.PushUnitBuff(_buff);
		}

		public void PushUnitBuff(UnitBuff _buff)
		{

			this.listBuffs.Add(_buff);

			// A prefix appears only once two or more buffs are gathered. If maxCount is above
			// zero, the localized "buffCountFrom" format gets the count and the maximum, for
			// example 2 and 5. Otherwise a plain "(2)" is used.
			if (this.listBuffs.Count > 1)
			{
				if (_buff.config.maxCount > 0)
				{
					string token = string.Format(LocKit.Get("buffCountFrom").text, this.listBuffs.Count, _buff.config.maxCount);
					this.textName.text = token+LocKit.Get(_buff.config.name).text;
				}
				else
				{
					this.textName.text = "(" + this.listBuffs.Count + ")" + LocKit.Get(_buff.config.name).text;

				}
			}
			else
			{
				this.textName.text = LocKit.Get(_buff.config.name).text;
			}

			// The infinite flag is read from the newest buff only, not from the earlier stacked
			// ones.
			if (_buff.config.infinite)
			{
				this.goInfinite.SetActive(true);
				this.turnLeft.gameObject.SetActive(false);
			}
			else
			{

				// Shows the largest turnLeft among all stacked buffs, so buffs with 1 and 3 turns
				// show 3. Because the search starts at 0, all-negative values show as 0.
				int maxDuration = 0;
				foreach (UnitBuff buff in this.listBuffs)
				{
					if (buff.turnLeft > maxDuration)
					{
						maxDuration = buff.turnLeft;
					}
				}



				this.goInfinite.SetActive(false);
				this.turnLeft.gameObject.SetActive(true);
				this.turnLeft.text = "" + maxDuration;
			}

		}

		public string FormatDesc(UnitBuff _buff)
		{

			LocToken locToken = LocKit.Get(_buff.config.desc);
			string desc = locToken.text;

			// Each listed value names a placeholder, and the value at index i fills {i} in the
			// text. If the text has no value list, it is returned as is.
			if (locToken.values != null)
			{
				string[] arrayString = new string[locToken.values.Length];
				for (int i = 0; i < arrayString.Length; i++)
				{
					string value = locToken.values[i];

					switch (value)
					{
						case "dreadDamage":
							arrayString[i] = "" + this.GetConstDreadAttack(_buff);
							break;

						case "chanceSkipTurn":
							arrayString[i] = "" + _buff.config.chanceSkipTurn;
							break;

						

						case "chanceAttackFriendly":
							arrayString[i] = "" + _buff.config.chanceAttackFriendly;
							break;

						case "armor":
							arrayString[i] = "" + _buff.config.armor;
							break;
							
						case "constAttack":
							arrayString[i] = "" + this.GetConstAttack(_buff);
							break;

						// Both "accurancy" and "accuracy" produce config.accuracy.
						case "accurancy":
							arrayString[i] = "" + _buff.config.accuracy;
							break;

						case "initiative":
							arrayString[i] = "" + _buff.config.initiative;
							break;

						case "luck":
							arrayString[i] = "" + _buff.config.luck;
							break;

						case "accuracy":
							arrayString[i] = "" + _buff.config.accuracy;
							break;

						case "dodge":
							arrayString[i] = "" + _buff.config.dodge;
							break;

						case "ward":
							arrayString[i] = "" + _buff.config.ward;
							break;

						case "chanceChangePos":
							arrayString[i] = "" + _buff.config.chanceChangePos;
							break;

						// Fractions are shown as rounded percents, so 0.25 gives "25%". The crit
						// and multiplier cases below follow the same rule.
						case "damagePersentPlus":
							arrayString[i] = "" + Mathf.RoundToInt(_buff.config.damagePersentPlus * 100) + "%";
							break;


						case "accurancyPersentPlusHack":
							arrayString[i] = this.GetAccurancyPersentPlusHack(_buff);
							break;

						case "accurancyPersentMinusHack":
							arrayString[i] = this.GetAccurancyPersentMinusHack(_buff);
							break;

						case "dreadDamageTarget":
							arrayString[i] = "" + _buff.config.dreadDamageTarget;
							break;

						case "damageTarget":
							arrayString[i] = "" + _buff.config.damageTarget;
							break;

						// Negates damageTarget for display, so a config value of -10 reads as 10.
						case "damageTargetHeal":
							arrayString[i] = "" + -_buff.config.damageTarget;
							break;

						case "debuffDamage":
							arrayString[i] = this.GetDebuffDamage(_buff);
							break;

						case "chanceKillOnDreadDamage":
							arrayString[i] = "" + _buff.config.chanceKillOnDreadDamage;
							break;


						case "critPowerAdd":
							arrayString[i] = "" + Mathf.RoundToInt(_buff.config.critPowerAdd * 100) + "%";
							break;

						case "critMultipler":
							arrayString[i] = "" + Mathf.RoundToInt(_buff.config.critMultipler * 100) + "%";
							break;


						case "critDreadMultipler":
							arrayString[i] = "" + Mathf.RoundToInt(_buff.config.critDreadMultipler * 100) + "%";
							break;

						case "damageToMeMultiplier":
							arrayString[i] = "" + Mathf.RoundToInt(_buff.config.damageToMeMultiplier * 100) + "%";
							break;

						case "hhPower":
							arrayString[i] = "" + Mathf.RoundToInt(_buff.config.hhPower * 100) + "%";
							break;

						case "escapeChance":
							arrayString[i] = "" + _buff.config.escapeChance;
							break;

						default:
							// An unrecognized name is shown as its raw text in bold rich-text
							// tags.
							arrayString[i] = ("<b>" + value) + "</b>";
							break;
					}
				}

				// string.Format throws a FormatException if the text refers to an index beyond the
				// number of listed values.
				desc = string.Format(desc, arrayString);
			}



			return desc;
		}

		/// <summary>
		/// Returns one number when min equals max, otherwise "min-max", so 2 and 4 give "2-4".
		/// GetConstAttack below does the same with the attack bounds.
		/// </summary>
		private string GetConstDreadAttack(UnitBuff _buff)
		{
			int min = _buff.config.dreadMin;
			int max = _buff.config.dreadMax;

			if (min == max)
			{
				return "" + max;
			}
			else
			{
				return "" + min + "-" + max;
			}
		}

		private string GetConstAttack(UnitBuff _buff)
		{
			int min = _buff.config.attackMin;
			int max = _buff.config.attackMax;

			if (min == max)
			{
				return "" + max;
			}
			else
			{
				return "" + min + "-" + max;
			}
		}

		/// <summary>
		/// Treats accuracyPersent as a multiplier. For example, 1.2 gives fp 0.2; with the target's
		/// balance accuracy at 50, the result is "20%(10)". The minus variant turns 0.8 into the
		/// same 0.2.
		/// </summary>
		private string GetAccurancyPersentPlusHack(UnitBuff _buff)
		{
			float fp = _buff.config.accuracyPersent - 1f;
			int ip = Mathf.RoundToInt(fp * _buff.target.GetConfigBalance().accuracy);

			return "" + Mathf.RoundToInt(fp * 100) + "%(" + ip + ")";
		}

		private string GetAccurancyPersentMinusHack(UnitBuff _buff)
		{
			float fp = 1 - _buff.config.accuracyPersent;
			int ip = Mathf.RoundToInt(fp * _buff.target.GetConfigBalance().accuracy);

			return "" + Mathf.RoundToInt(fp * 100f) + "%(" + ip + ")";
		}

		/// <summary>
		/// Gets the range from the buff's GetRealDamageTraget and collapses it to one number when
		/// both ends are equal.
		/// </summary>
		public string GetDebuffDamage(UnitBuff _buff)
		{
			int realDamageMin, realDamageMax;

			_buff.GetRealDamageTraget(out realDamageMin, out realDamageMax);

			if (realDamageMax == realDamageMin)
			{
				return "" + realDamageMax;
			}
			else
			{
				return "" + realDamageMin + "-" + realDamageMax;
			}
		}
	}

}
