/*
 * Edits the "dropIratusItem" action: one dropdown over the Iratus items plus a leading "random"
 * entry, with the chosen name stored as the value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class DropIratusItemEvent : IEventAction
	{
		
		private string itemSid;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("dropIratusItem", itemSid);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			itemSid = string.IsNullOrEmpty(triggerValue) ? "random" : triggerValue;
			
			List<string> items = IratusItem.ITEMS.ToList();
			// "random" sits at index 0, so for an empty stored value the dropdown's fallback to
			// the first option matches itemSid "random".
			items.Insert(0, "random");
			
			dropdownPrefab("Item name: ", items, triggerValue, parent, (int a) => { itemSid = items[a]; _isDirty = true; });
			
		}
		
		public bool Validate() {
			return itemSid.Length > 0;
		}
	}
	
}
