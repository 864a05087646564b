/*
 * Edits the "openSub" action, whose value is a sub-event number typed into one integer field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class OpenSubEvent : IEventAction
	{
		
		private string subEventIndex;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("openSub", subEventIndex);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			subEventIndex = triggerValue;
			// The callback keeps the raw text and flags the action dirty for the window's isDirty.
			inputFieldPrefab("SubEvent number: ", triggerValue, InputField.ContentType.IntegerNumber, parent, (string a) => { subEventIndex = a; _isDirty = true; });
		}
		
		/// <summary>
		/// Any non-empty text passes; the number is not parsed or bounded here.
		/// </summary>
		public bool Validate() { return subEventIndex.Length > 0; }
	}
	
}
