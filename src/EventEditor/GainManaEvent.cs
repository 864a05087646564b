/*
 * Edits the "gainMana" action, whose value is a mana amount typed into one integer field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class GainManaEvent : IEventAction
	{
		
		private string manaCount;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("gainMana", manaCount);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			manaCount = triggerValue;
			// The callback keeps the raw text and flags the action dirty for the window's isDirty.
			inputFieldPrefab("Mana count: ", triggerValue, InputField.ContentType.IntegerNumber, parent, (string a) => { manaCount = a; _isDirty = true; });
		}
		
		/// <summary>
		/// Any non-empty text passes; the amount is not parsed or bounded here.
		/// </summary>
		public bool Validate() { return manaCount.Length > 0; }
	}
	
}
