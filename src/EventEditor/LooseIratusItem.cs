/*
 * Edits the "looseIratusItem" action, stored as "itemSid.count". A dropdown covers the Iratus
 * items plus a trailing "randomIratus" entry, and an integer field takes the count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class LooseIratusItem : IEventAction
	{
		
		private string itemSid;
		private string count;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("looseIratusItem", itemSid + "." + count);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			string[] param = triggerValue.Split('.');
			// An empty value defaults to no item and no count; for example, "X.2" gives item X and
			// count 2.
			if(string.IsNullOrEmpty(param[0])) param = new string[] { string.Empty, string.Empty };
			
			List<string> itemList = IratusItem.ITEMS.ToList();
			itemList.Add("randomIratus");
			itemSid = param[0];
			count = param[1];
			
			dropdownPrefab("Items type: ", itemList, param[0], parent, (int a) => { itemSid = itemList[a]; _isDirty = true; });
			inputFieldPrefab("Items count: ", param[1], InputField.ContentType.IntegerNumber, parent, (string a) => { count = a; _isDirty = true; });
		}
		
		public bool Validate() {
			// With an empty item sid the dropdown still shows its first entry, but itemSid stays
			// empty, so this fails until an item is picked and a count is typed.
			return count.Length > 0 && itemSid.Length > 0;
		}
	}
	
}
