/*
 * Unity component hosting one editable action row: a type dropdown, a button, and the fields that
 * the IEventAction builds under this transform through the two Instantiate helpers. Init must run
 * before isDirty, Validate or GetTrigger, because they read the action it stores. Type changes and
 * button clicks are passed back to the caller together with this row's sibling index.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Garvador.System;


using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class EventActionEditorWindow : MonoBehaviour
	{
		
		public Transform dropdownPrefab;
		public Transform inputFieldPrefab;
		public Dropdown actionSid;
		public Button button;
		
		protected IEventAction action;
		protected bool _isDirty;
		
		public virtual bool isDirty { get { return _isDirty || action.isDirty; } }
		
		
		public virtual void Init(IEventAction _action, string trigger, string triggerValue,UnityAction<int, string> ChangeAction, UnityAction<int, Transform> ChooseAction) {
			_isDirty = false;
			
			action = _action;
			action.SetAction(triggerValue, transform, InstantiateInputField, InstantiateDropdown);
			
			// Old listeners are dropped before the value is set, so selecting the stored trigger
			// neither stacks callbacks on a repeated Init nor calls ChangeAction.
			actionSid.onValueChanged.RemoveAllListeners();
			actionSid.value = actionSid.options.FindIndex((Dropdown.OptionData a) => a.text == trigger);
			actionSid.onValueChanged.AddListener((int a) => {
				ChangeAction(transform.GetSiblingIndex(), actionSid.options[a].text);
			});
			actionSid.onValueChanged.AddListener((int a) => {
				_isDirty = true;
			});
			
			button.onClick.AddListener(() => {
				ChooseAction(transform.GetSiblingIndex(), transform);
			});
			
			Canvas.ForceUpdateCanvases();
		}
		
		public virtual bool Validate() { return action.Validate(); }
		
		public KeyValuePair<string, string> GetTrigger() { return action.GetAction(); }
		

		protected void InstantiateInputField(string name, string value, InputField.ContentType type, Transform parent, UnityAction<string> callback) {
			Transform t = GameObject.Instantiate(inputFieldPrefab, parent);
			t.GetChild(0).GetComponent<Text>().text = name;
			InputField field = t.GetComponentInChildren<InputField>();
			field.contentType = type;
			field.text = value;
			// onEndEdit reports the text once editing finishes, not on every keystroke.
			field.onEndEdit.AddListener(callback);
		}
		
		protected void InstantiateDropdown(string name, List<string> values, string value, Transform parent, UnityAction<int> callback) {
			Transform t = GameObject.Instantiate(dropdownPrefab, parent);
			t.GetChild(0).GetComponent<Text>().text = name;
			Dropdown dropdown = t.GetComponentInChildren<Dropdown>();
			dropdown.ClearOptions();
			dropdown.AddOptions(values);
			int index = dropdown.options.FindIndex(option => option.text == value);
			// If the value is not among the options, assigning 1 then 0 forces a real change so
			// the dropdown refreshes to its first option. The callback is added afterwards and
			// sees neither assignment.
			if(index != -1) dropdown.value = index;
			else { dropdown.value = 1; dropdown.value = 0; }
			dropdown.onValueChanged.AddListener(callback);
		}
		
		
	}
	
}
