/*
 * Parameterless "close" action: it builds no fields, stores an empty value, is never dirty and
 * always validates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class CloseEvent : IEventAction
	{
		public bool isDirty { get { return false; } }
		
		public KeyValuePair<string, string> GetAction()
		{
			return new KeyValuePair<string, string>("close", string.Empty);
		}
		
		/// <summary>
		/// Nothing is read or built here, so any trigger value is ignored.
		/// </summary>
		public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab)
		{
			
		}
		
		public bool Validate() { return true; }
	}
	
}
