/*
 * Extends the action row into a full event option. TextSid, Text and RewardText fields sit at the
 * top, then the action's fields, then a condition dropdown row followed by the condition's own
 * fields. Init builds the children in that order, while UpdateAction and UpdateCondition each
 * replace one block and keep the rest in place. Those updates never touch children below index 4,
 * and they find the condition row as the parent of conditionDropdown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using Garvador;
using UnityEngine.Events;

namespace EventEditor
{
	public class EventOptionEditorWindow : EventActionEditorWindow
	{
		
		public string text { get; private set; }
		public string rewardText { get; private set; }
		public string textSid { get; private set; }
		
		/// <summary>
		/// First child index that the update methods may remove or reorder.
		/// </summary>
		private const int startChangableThings = 4;
		private IEventAction condition;
		
		public Transform conditionPrefab;
		private Dropdown conditionDropdown;
		
		public override bool isDirty { get { return base.isDirty || condition.isDirty; } }
		
		public void Init(IEventAction _action, string trigger, string triggerValue, IEventAction _condition, string conditionSid, string conditionValue, string optionText, string rewardText, UnityAction<EventOptionEditorWindow, string> ChangeAction, UnityAction<EventOptionEditorWindow, string> ChangeOption, UnityAction<int, Transform> ChooseAction) {
			this.textSid = optionText;
			this.rewardText = rewardText;
			InstantiateInputField("TextSid", optionText, InputField.ContentType.Standard, transform, (string a) => { textSid = a; _isDirty = true; });
			// The shown texts come from LocKit under the sid plus "_options" and "_reward"; for
			// example, sid "ev" reads "ev_options".
			InstantiateInputField("Text", LocKit.Get(optionText + "_options", false).text, InputField.ContentType.Standard, transform, (string a) => { text = a; _isDirty = true; });
			InstantiateInputField("RewardText", LocKit.Get(optionText + "_reward", false).text, InputField.ContentType.Standard, transform, (string a) => { this.rewardText = a; _isDirty = true; });
			// Each move brings the newest field to the front, so three moves leave TextSid, Text
			// and RewardText as children 0, 1 and 2.
			transform.GetChild(transform.childCount - 1).SetAsFirstSibling();
			transform.GetChild(transform.childCount - 1).SetAsFirstSibling();
			transform.GetChild(transform.childCount - 1).SetAsFirstSibling();
			// The adapter drops the sibling index and passes this window instead.
			Init(_action, trigger, triggerValue, (int _int, string _string) => { ChangeAction(this, _string); }, ChooseAction);
			conditionDropdown = GameObject.Instantiate(conditionPrefab, transform).GetComponentInChildren<Dropdown>();
			InitConditions(ChangeOption, _condition, conditionSid, conditionValue);

		}
		
		public KeyValuePair<string, string> GetCondition() { return condition.GetAction(); }
		
		private void InitConditions(UnityAction<EventOptionEditorWindow, string> ChangeOption, IEventAction _condition, string conditionSid, string conditionValue) {
			
			condition = _condition;
			conditionDropdown.value = conditionDropdown.options.FindIndex(a => a.text == conditionSid);
			conditionDropdown.onValueChanged.RemoveAllListeners();
			conditionDropdown.onValueChanged.AddListener((int a) => {
				ChangeOption(this, conditionDropdown.options[conditionDropdown.value].text);
			});
			conditionDropdown.onValueChanged.AddListener((int a) => {
				_isDirty = true;
			});
			condition.SetAction(conditionValue, transform, InstantiateInputField, InstantiateDropdown);
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
			
		}
		
		public void UpdateCondition(UnityAction<EventOptionEditorWindow, string> ChangeOption, IEventAction _condition, string conditionSid, string conditionValue) {
			
			bool find = false;
			Transform conditionButton = conditionDropdown.transform.parent;
			
			// Destroy is deferred to the end of the frame, so childCount stays fixed during the
			// loop. Every child after the condition row, meaning the old condition fields, is
			// removed.
			for(int i = startChangableThings; i < transform.childCount;i++) {
				Transform child = transform.GetChild(i);
				if(find) Destroy(child.gameObject);
				if(child == conditionButton) find = true;
			}
			
			InitConditions(ChangeOption, _condition, conditionSid, conditionValue);
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
		}
		
		public void UpdateAction(IEventAction _action, string trigger, string triggerValue,UnityAction<EventOptionEditorWindow, string> ChangeAction, UnityAction<int, Transform> ChooseAction) {
			
			Transform conditionButton = conditionDropdown.transform.parent;
			for(int i = startChangableThings; i < transform.childCount; i++) {
				Transform child = transform.GetChild(i);
				if(child == conditionButton) break;
				Destroy(child.gameObject);
			}

			// last marks the end of the current children before Init appends the new action
			// fields.
			Transform last = transform.GetChild(transform.childCount - 1);
			Init(_action, trigger, triggerValue, (int _int, string _string) => { ChangeAction(this, _string); }, ChooseAction);
			
			// Rotates children from index 4 to the end until last has moved. For example, [fixed,
			// old action (being destroyed), row, cond] + [new] becomes [fixed, new, old action,
			// row, cond], which puts the new fields ahead of the condition row.
			while(true) {
				Transform child = transform.GetChild(startChangableThings);
				child.SetAsLastSibling();
				if(child == last) break;
				Debug.Log("Switch");
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
		}
		
		public override bool Validate() { return base.Validate() && condition.Validate(); }
		
	}
	
}
