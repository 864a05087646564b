/*
 * Edits the "gainExp" action, whose value is a count typed into one integer field labelled "Talant
 * points".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class GainExpEvent : IEventAction
	{
		
		private string expCount;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("gainExp", expCount);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			expCount = triggerValue;
			// The callback stores the raw text and marks the action dirty.
			inputFieldPrefab("Talant points: ", triggerValue, InputField.ContentType.IntegerNumber, parent, (string a) => { expCount = a; _isDirty = true; });
		}
		
		/// <summary>
		/// Any non-empty text passes; the number is not parsed or range-checked here.
		/// </summary>
		public bool Validate() { return expCount.Length > 0; }
	}
	
}
