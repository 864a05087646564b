/*
 * Edits the "dropRndParts" action, whose value is an item count typed into one integer field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class DropRndEvent : IEventAction
	{
		
		private string count;
		
		private bool _isDirty;
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("dropRndParts", count);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			count = triggerValue;
			inputFieldPrefab("Items count: ", triggerValue, InputField.ContentType.IntegerNumber, parent, (string a) => { count = a; _isDirty = true; });
		}
		
		public bool Validate() {
			// Any non-empty text passes; the integer content type limits what the field accepts,
			// but the count is not parsed here.
			return count.Length > 0;
		}
	}
	
}
