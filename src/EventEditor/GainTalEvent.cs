/*
 * Edits the "gainTal" action, whose value is a talent sid typed into one standard text field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class GainTalEvent : IEventAction
	{
		
		private string talSid;
		
		private bool _isDirty;
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction() {
			return new KeyValuePair<string, string>("gainTal", talSid);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab) {
			_isDirty = false;
			talSid = triggerValue;
			// The sid is typed freely rather than picked from a list, so Validate is the only
			// check against the config.
			inputFieldPrefab("Talant sid: ", triggerValue, InputField.ContentType.Standard, parent, (string a) => { talSid = a; _isDirty = true; });
		}
		
		public bool Validate() {
			
			// Passes only when Configs.Talant returns a non-null entry for the typed sid.
			return Configs.Talant(talSid) != null;
		
		}
		
	}
	
}
