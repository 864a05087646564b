using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EventEditor
{
	/// <summary>
	/// Builds a labelled input field under parent; the callback gets the text when editing ends.
	/// </summary>
	public delegate void InputFieldInstantiate(string name, string value, InputField.ContentType type, Transform parent, UnityAction<string> callback);
	
	/// <summary>
	/// Builds a labelled dropdown of values under parent with value selected; the callback gets the picked index.
	/// </summary>
	public delegate void DropdownInstantiate(string name, List<string> values, string value, Transform parent, UnityAction<int> callback);
	
	/// <summary>
	/// One action or condition of a map event as the editor edits it: a key and a value string.
	/// </summary>
	public interface IEventAction
	{
		/// <summary>
		/// True when a field was changed since SetAction.
		/// </summary>
		bool isDirty { get; }
		
		/// <summary>
		/// The action's key and its value as stored in the event config.
		/// </summary>
		KeyValuePair<string, string> GetAction();
		
		/// <summary>
		/// Reads the stored value and builds the fields for it under parent.
		/// </summary>
		void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab, DropdownInstantiate dropdownPrefab);
		
		bool Validate();
	}
	
}
