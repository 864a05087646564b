/*
 * Edits a free-text "chooseOne" value in one standard input field and checks how many separators
 * it holds.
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
	public class ChooseOneEvent : IEventAction
	{
		private string value;

		private bool _isDirty;
		
		
		public bool isDirty { get { return _isDirty; } }
		
		public KeyValuePair<string, string> GetAction()
		{
			return new KeyValuePair<string, string>("chooseOne", value);
		}
		
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab)
		{
			_isDirty = false;
			value = triggerValue;
			inputFieldPrefab("Value: ", triggerValue, InputField.ContentType.Standard, parent, (string a) => { value = a; _isDirty = true; });
		}
		
		public bool Validate() {
			// Counts '.' and '/' together and passes only on an odd count of at least 3: "a.b/c.d"
			// (3) passes, while "a.b/c" (2) and "a.b" (1) fail.
			int i = value.Count(a => a == '.' || a == '/');
			return i > 1 && (i - 1) % 2 == 0;
		}
	}
	
}
