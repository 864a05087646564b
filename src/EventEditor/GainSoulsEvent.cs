/*
 * Edits the "gainSouls" action, whose value is a souls count typed into one integer field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class GainSoulsEvent : IEventAction
	{
		
		private string soulsCount;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("gainSouls", soulsCount);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			soulsCount = triggerValue;
			// The callback keeps the raw text and flags the action dirty for the window's isDirty.
			inputFieldPrefab("Souls count: ", triggerValue, InputField.ContentType.IntegerNumber, parent, (string a) => { soulsCount = a; _isDirty = true; });
		}
		
		/// <summary>
		/// Passes when ArrayUtils.IsNullOrEmpty is false for the count; the number itself is not
		/// parsed.
		/// </summary>
		public bool Validate() { return !ArrayUtils.IsNullOrEmpty(soulsCount); }
	}
	
}
