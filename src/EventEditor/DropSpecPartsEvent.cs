/*
 * Edits the "dropSpecParts" action, stored as "itemSid.count.qualityMin.qualityMax". An item
 * dropdown covers regular items and artefacts, one field takes the count, and two dropdowns set
 * the quality bounds.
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
	public class DropSpecPartsEvent : IEventAction
	{
		
		private string itemSid;
		private string count;
		private string qualityMin;
		private string qualityMax;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("dropSpecParts", itemSid + "." + count + "." + qualityMin + "." +qualityMax);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			string[] param = triggerValue.Split('.');
			// An empty value defaults to no item, no count and both qualities at index 0
			// ("random").
			if(string.IsNullOrEmpty(param[0])) param = new string[] { string.Empty, string.Empty, "0", "0" };
			
			List<string> items = Item.ITEMS.ToList();
			items.AddRange(Item.ARTEFACTS);
			
			itemSid = param[0];
			count = param[1];
			qualityMin = param[2];
			qualityMax = param[3];
			
			// Qualities are stored as indices into this list, not as names. For example, "X.3.1.3"
			// shows min "green" and max "blue", so stored bounds must parse to 0–4.
			List<string> qualities = new List<string>
			{
				"random", "gray", "green", "blue", "violet"
			};
			
			dropdownPrefab("Items type: ", items, param[0], parent, (int a) => { itemSid = items[a]; _isDirty = true; });
			inputFieldPrefab("Items count: ", param[1], InputField.ContentType.IntegerNumber, parent, (string a) => { count = a; _isDirty = true; });
			dropdownPrefab("Items minQuality: ", qualities, qualities[int.Parse(param[2])], parent, (int a) => { qualityMin = a.ToString(); _isDirty = true; });
			dropdownPrefab("Items maxQuality: ", qualities, qualities[int.Parse(param[3])], parent, (int a) => { qualityMax = a.ToString(); _isDirty = true; });
		}
		
		/// <summary>
		/// The quality bounds are not checked; only the count and the item need text.
		/// </summary>
		public bool Validate() { return count.Length > 0 && itemSid.Length > 0; }
	}
	
}
