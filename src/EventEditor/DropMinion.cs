using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	/// <summary>
	/// Drops a minion chosen from the units that are not enemies.
	/// </summary>
	public class DropMinion : IEventAction
	{
		
		private string minion;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("dropMinion", minion);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			minion = triggerValue;
			
			// Requires at least two units, because units[1] is read below.
			List<string> units = Configs.GetUnitList().Where(u=>!u.enemy).Select(u=>u.sid).ToList();
			
			// The dropdown starts on the stored minion, or on units[1] when it is not in the list,
			// and a pick marks the action dirty.
			dropdownPrefab("Minion: ", units, units.Contains(minion) ? minion : units[1], parent, (int a) => { minion = units[a]; _isDirty = true; });
		}
		
		public bool Validate() { return !ArrayUtils.IsNullOrEmpty(minion); }
	}
	
}
