/*
 * Extends the buff action with a target position, stored as "buffSid.battles.pos" and edited
 * through a third dropdown next to the buff and battle-count controls.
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
	public class BuffUnitOnPosEvent : BuffEvent
	{
		private string pos;
		protected override string eventName { get { return "buffUnitOnPos"; } }
		
		public override KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>(eventName, string.Format("{0}.{1}.{2}", buffSid, battlesLast, pos));
		}
		
		public override void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			string[] param = triggerValue.Split('.');
			// An empty value defaults to the first buff sid, no battle count and position
			// "random". For example, "global_plusInit.2.1" gives sid global_plusInit, 2 battles
			// and position 1.
			if(string.IsNullOrEmpty(param[0])) param = new string[] { sid[0], string.Empty, "random" };
			battlesLast = param[1];
			buffSid = param[0];
			pos = param[2];
			int index = sid.FindIndex(s => s == param[0]);
			if(index == -1) index = 0;
			
			// A dropdown pick stores the chosen text itself, so pos ends up as one of these five
			// strings.
			List<string> positions = new List<string> {
				"0",
				"1",
				"2",
				"3",
				"random"
			};
			
			dropdownPrefab("Buff sid: ", desc, desc[index], parent, (int a) => { buffSid = sid[a]; _isDirty = true; });
			inputFieldPrefab("Battles length: ", param[1], InputField.ContentType.IntegerNumber, parent, (string a) => { battlesLast = a; _isDirty = true; });
			dropdownPrefab("Position: ", positions, pos, parent, (int a) => { pos = positions[a]; _isDirty = true; });
		}
		
		public override bool Validate() {
			// Also requires a position, on top of the buff sid and battle count.
			return base.Validate() && !ArrayUtils.IsNullOrEmpty(pos);
		}
		
	}
	
}
