/*
 * Shared editing for the buff actions: SetAction splits a stored "buffSid.battles" value, then
 * builds a buff dropdown and a battle-count field whose callbacks update these fields and set the
 * dirty flag. GetAction joins them back in the same form under the subclass's eventName, so a
 * value read by SetAction is written back in the shape it was read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public abstract class BuffEvent : IEventAction
	{
		
		protected string battlesLast;
		protected string buffSid;
		protected bool _isDirty;
		
		protected abstract string eventName { get; }
		
		public bool isDirty { get { return _isDirty; } }
		
		public virtual KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>(eventName, buffSid + "." + battlesLast);
		}
		
		public virtual void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			string[] param = triggerValue.Split('.');
			// An empty value splits into one empty part and takes the defaults: the first sid and
			// no battle count. For example, "global_minusHP.3" gives sid global_minusHP, 3 battles
			// and dropdown index 3.
			if(string.IsNullOrEmpty(param[0])) param = new string[] { sid[0], string.Empty };
			battlesLast = param[1];
			buffSid = param[0];
			int index = sid.FindIndex(s => s == param[0]);
			// An unknown sid shows the first description, while buffSid keeps the parsed text
			// until a pick is made.
			if(index == -1) index = 0;
			dropdownPrefab("Buff sid: ", desc, desc[index], parent, (int a) => { buffSid = sid[a]; _isDirty = true; });
			inputFieldPrefab("Battles length: ", param[1], InputField.ContentType.IntegerNumber, parent, (string a) => { battlesLast = a; _isDirty = true; });
		}
		
		public virtual bool Validate() {
			return !ArrayUtils.IsNullOrEmpty(buffSid) && !ArrayUtils.IsNullOrEmpty(battlesLast);
		}

		/// <summary>
		/// Dropdown labels: entry i describes sid[i], because a pick stores sid[a], so both lists
		/// must keep the same order and length.
		/// </summary>
		protected static List<string> desc = new List<string>{
			"-10% DMG",
			"+20% manacost",
			"+5% DMG",
			"-10% HP",
			"Magic will be unavalaible",
			"- all armor",
			"+20% DREAD DMG",
			"All dropped bones rare min blue",
			"+10 mana ressurection",
			"-20% HP",
			"-30% HP",
			"+15% DMG",
			"+1 INIT",
			"-2 INIT",
			"+10% DMG",
			"+10 DMG"
		};
		
		protected static List<string> sid = new List<string>
		{
			"global_minusAttack", //"-10% DMG"
			"magicCostMore",//"+20% manacost"
			"global_plusAttack",
			"global_minusHP",//"-10% HP"
			"magicCostMegaMore",//"Magic will be unavalaible"
			"global_minusArmor",//"- all armor"
			"global_plusDreadAttack", //+20% DREAD DMG"
			"bonesMinBlue",//"All dropped bones rare min blue"
			"manaAfterBattleMore",//"+10 mana ressurection"
			
			"global_minusHP1",//"-20% HP"
			"global_minusHP2",//"-30% HP"
			"global_plusAttack2",//"+15% DMG"
			"global_plusInit",//"+1 INIT",
			"global_minusInit",//"-2 INIT",
			"global_plusAttack1",//"+10% DMG"
			"global_plusNonPercentageAttack"//"+10 DMG"
		};
		
	}
}
