/*
 * Provides a Unity screen for editing map events that are read through Configs and stored in one
 * JSON file under streaming assets. Opening an event goes through OpenAssertion, which asks about
 * unsaved edits, then through OpenEvent to OnEventChoose. OnEventChoose loads the event into
 * currentConfig and rebuilds one editor window per action and per option. Sub-events are opened
 * from their parent, and configsHierarhy keeps the chain of parents; Back reopens the top one.
 * OnSave validates every window, copies their triggers into currentConfig, replaces the stored
 * entry and rewrites the file plus a CSV of texts. OnDestroy drops entries that are neither main
 * events nor listed as anyone's sub-event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvador;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EventEditor {
	public class MapEventEditor : MonoBehaviour {
		/// <summary>
		/// Member names double as the strings stored in a config's action and condition lists and
		/// are matched with Enum.Parse, so renaming a member makes stored entries with the old name
		/// fall back to a default. The dropdown sorts them by name, so member order does not change
		/// the UI.
		/// </summary>
		private enum actions {
			// actions first
			hitMinion,
			dropRndParts,
			dropSpecParts,
			startBattle,
			buffParty,
			gainMana,
			buffEnemies,
			dropIratusItem,
			hitMinionPos,
			gainExp,
			gainTal,
			gainSouls,
			hitMinionParty,
			close,
			looseItem,
			looseIratusItem,
			battleResult,
			chooseOne,
			openSub,
			buffIratus,
			haveMinion,
			haveItem,
			haveMana,
			haveIratusItem,
			haveMinionsInAllSquads,
			dropMinion,
			once,
			buffUnitOnPos,
			noCondition,
		}

		public GameObject actionSet;
		public GameObject optionSet;
		public Button button;
		public InputField name;
		public InputField textSid;
		public InputField text;
		public Button newEvent;
		public Button newOption;
		public Button removeOption;
		public Button newAction;
		public Button removeAction;
		public Button saveButton;
		public Button backButton;
		public Button showAllEventsButton;
		public Button newSubevent;
		public Button chooseOrRemoveButton;
		
		public Transform eventList;
		public Transform subeventList;
		public Transform actionsList;
		public Transform optionsList;
		public InputField level;
		public Dropdown actionsDropdown;
		public Dropdown optionsDropdown;
		public Dropdown conditionsDropdown;
		public Transform dropdownPrefab;
		public Transform inputFieldPrefab;
		public EventActionEditorWindow actionPrefab;
		public EventOptionEditorWindow optionPrefab;

		public GameObject assertionWindow;
		public Button okButton;
		public Button cancelButton;

		public Toggle forceChangeIsMainToggle;
		public Dropdown statusDropdown;

		List<EventActionEditorWindow> listActions = new List<EventActionEditorWindow>();
		List<EventOptionEditorWindow> listOptions = new List<EventOptionEditorWindow>();

		/// <summary>
		/// Covers only the event's own fields: it is set by the field listeners and AddSubEvent,
		/// and cleared at the end of OnEventChoose.
		/// </summary>
		bool _isDirty = false;
		/// <summary>
		/// True as soon as any action window or option window reports dirty, logging the first one
		/// found; otherwise it falls back to _isDirty.
		/// </summary>
		bool isDirty {
			get {
				for(int i = 0; i < listActions.Count; i++) {
					if(listActions[i].isDirty) {
						Debug.Log("action " + i + " is dirty");
						return true;
					}
				}
				for(int i = 0; i < listOptions.Count; i++) {
					if(listOptions[i].isDirty) {
						Debug.Log("option " + i + " is dirty");
						return true;
					}
				}

				return _isDirty;
			}
		}

		/// <summary>
		/// These hold the indexes of the highlighted child in actionsList and optionsList.
		/// RemoveAction and RemoveOption delete the child at this index, so each must stay a valid
		/// index while its list is non-empty.
		/// </summary>
		int choosenAction = 0;
		int choosenOption = 0;
		bool removeMode = false;

		/// <summary>
		/// Holds the parents of the open sub-event, with the nearest parent on top, and is empty
		/// while a main event is open. OnSave checks Count to pick the status and uses Peek to find
		/// the parent whose subEvents entry follows a rename.
		/// </summary>
		Stack<MapEventConfig> configsHierarhy = new Stack<MapEventConfig>();
		/// <summary>
		/// This is the working config: edits reach the file only when OnSave passes.
		/// </summary>
		MapEventConfig currentConfig = new MapEventConfig();

		/// <summary>
		/// Every enum member has a factory here, so a lookup with a parsed member never misses.
		/// Each call builds a new object, which gives every window its own content.
		/// </summary>
		Dictionary<actions, Func<IEventAction>> getContent = new Dictionary<actions, Func<IEventAction>>() {
			{ actions.battleResult, () => new BattleResultEvent() },
			{ actions.buffEnemies , () => new BuffEnemiesEvent() },
			{ actions.buffIratus , () => new BuffIratusEvent() },
			{ actions.buffParty , () => new BuffPartyEvent() },
			{ actions.chooseOne , () => new ChooseOneEvent() },
			{ actions.close , () => new CloseEvent() },
			{ actions.dropIratusItem, () => new DropIratusItemEvent() },
			{ actions.dropRndParts , () => new DropRndEvent() },
			{ actions.dropSpecParts , () => new DropSpecPartsEvent() },
			{ actions.gainExp , () => new GainExpEvent() },
			{ actions.gainMana , () => new GainManaEvent() },
			{ actions.gainTal , () => new GainTalEvent() },
			{ actions.hitMinion , () => new HitEvent() },
			{ actions.hitMinionParty , () => new HitMinionParty() },
			{ actions.hitMinionPos , () => new HitMinionPos() },
			{ actions.looseItem , () => new LooseItem() },
			{ actions.looseIratusItem , () => new LooseIratusItem() },
			{ actions.openSub , () => new OpenSubEvent() },
			{ actions.startBattle , () => new StartBattleEvent() },
			{ actions.haveItem , () => new HaveItemCondition() },
			{ actions.haveMinion , () => new HaveUnitCondition() },
			{ actions.haveMana , () => new HaveManaCondition() },
			{ actions.haveIratusItem , () => new HaveIratusItemCondition() },
			{ actions.noCondition , () => new NoCondition() },
			{ actions.haveMinionsInAllSquads , () => new HaveUnitInAllSquadsCondition() },
			{ actions.gainSouls , () => new GainSoulsEvent() },
			{ actions.once , () => new OnceCondition() },
			{ actions.dropMinion, () => new DropMinion() },

			{ actions.buffUnitOnPos , () => new BuffUnitOnPosEvent() },
		};

		/// <summary>
		/// Only name, textSid, level and the toggle mark the event dirty. Action and option windows
		/// report their own state through isDirty.
		/// </summary>
		void Start () {
			InitMainList();
			InitActionsList();
			InitButtons();
			InitOptionsList();

			name.onValueChanged.AddListener((a) => _isDirty = true);
			textSid.onValueChanged.AddListener((a) => _isDirty = true);
			level.onValueChanged.AddListener((a) => _isDirty = true);
			forceChangeIsMainToggle.onValueChanged.AddListener((a) => _isDirty = true);
		}

		void InitButtons() {
			// Appends at index childCount, the new last position, with dropRndParts and an empty
			// parameter.
			newAction.onClick.AddListener(() => AddAction("dropRndParts", "", actionsList.childCount));
			removeAction.onClick.AddListener(RemoveAction);

			newOption.onClick.AddListener(() => AddOption("openSub", "", "", "", "", "", optionsList.childCount));
			removeOption.onClick.AddListener(RemoveOption);

			saveButton.onClick.AddListener(OnSave);
			backButton.onClick.AddListener(Back);

			newSubevent.onClick.AddListener(AddSubEvent);
			
			chooseOrRemoveButton.onClick.AddListener(ChooseMode);
			removeMode = false;
			UpdateRemoveButton();

			// Opens as a main event, going through the unsaved-edits check first.
			newEvent.onClick.AddListener(() => OpenAssertion("", true));

			showAllEventsButton.onClick.AddListener(InitFullList);
		}

		/// <summary>
		/// Unlike InitMainList, this lists NotMain events too. Each button reads removeMode at
		/// click time, so the same button either deletes or opens.
		/// </summary>
		void InitFullList() {
			Release(eventList);

			var events = Configs.ListEvents();

			foreach(var _event in events) {
				var b = Instantiate(button, eventList);
				b.GetComponentInChildren<Text>().text = _event.sid;
				b.onClick.AddListener(() => {
					if(removeMode) {
						RemoveEvent(_event.sid);
					}
					else {
						OpenAssertion(_event.sid, true);
					}
				});
			}
		}

		/// <summary>
		/// Appends without clearing. The callers other than Start call Release(eventList) before
		/// it.
		/// </summary>
		void InitMainList() {
			var events = Configs.ListEvents().Where(e => e.status != MapEventConfig.MapEventStatus.NotMain);

			foreach(var _event in events) {
				var b = Instantiate(button, eventList);
				b.GetComponentInChildren<Text>().text = _event.sid;
				b.onClick.AddListener(() => {
					if(removeMode) {
						RemoveEvent(_event.sid);
					}
					else {
						OpenAssertion(_event.sid, true);
					}
				});
			}
		}

		/// <summary>
		/// Removes every entry with this sid and rewrites the file. Parents that list the sid in
		/// subEvents keep it.
		/// </summary>
		void RemoveEvent(string sid) {
			var events = Configs.ListEvents();
			events.RemoveAll(e => e.sid == sid);
			SaveConfig(events.ToArray());
			Configs.ReloadConfigs();
			Release(eventList);
			InitMainList();
		}

		/// <summary>
		/// Lists every member by name, in sorted order, including the condition names.
		/// </summary>
		void InitActionsList() {
			var v = Enum.GetNames(typeof(actions)).ToList();
			v.Sort();

			actionsDropdown.ClearOptions();
			actionsDropdown.AddOptions(v);
		}

		/// <summary>
		/// Option triggers are limited to these four names. The conditions list starts with a blank
		/// entry; because that entry names no member, the option code maps it to noCondition.
		/// </summary>
		void InitOptionsList() {
			List<string> options = new List<string>() { "openSub", "close", "startBattle", "chooseOne" };

			optionsDropdown.ClearOptions();
			optionsDropdown.AddOptions(options);

			options = new List<string>() { "", "haveMinion", "haveMana", "haveItem", "haveIratusItem", "haveMinionsInAllSquads", "once" };
			conditionsDropdown.ClearOptions();
			conditionsDropdown.AddOptions(options);
		}

		/// <summary>
		/// The sid is copied to a local, so each closure opens its own sub-event rather than the
		/// last one.
		/// </summary>
		void InitSubList() {
			for(int i = 0; i < currentConfig.subEvents.Count; i++) {
				var btn = Instantiate(button, subeventList);
				var sid = currentConfig.subEvents[i];
				btn.GetComponentInChildren<Text>().text = sid;
				btn.onClick.AddListener(
					() => {
						OpenAssertion(sid, false);
					});
			}
		}

		/// <summary>
		/// The child record is written to the file at once. The parent's new subEvents entry lives
		/// only in currentConfig until OnSave, which is why the event is marked dirty.
		/// </summary>
		void AddSubEvent() {
			_isDirty = true;
			// The new sid comes from the name field plus the current count, raised until it is
			// unused. For example, "cave" with two sub-events gives "cave_sub2".
			var n = currentConfig.subEvents.Count;
			// Both the parent's list and the stored events are checked, so n skips any name
			// already in use anywhere.
			while(currentConfig.subEvents.Contains(name.text + "_sub" + n) || Configs.MapEvent(name.text + "_sub" + n) != null) {
				n++;
			}
			var newSubEvent = name.text + "_sub" + n;
			currentConfig.subEvents.Add(newSubEvent);
			MapEventConfig config = new MapEventConfig() {
				sid = newSubEvent
			};

			var events = Configs.ListEvents();
			events.Add(config);
			SaveConfig(events.ToArray());
			Configs.ReloadConfigs();

			Release(subeventList);
			InitSubList();
		}

		void UpdateRemoveButton() {
			if(removeMode) {
				chooseOrRemoveButton.GetComponentInChildren<Text>().text = "Remove mode";
			}else {
				chooseOrRemoveButton.GetComponentInChildren<Text>().text = "Choose mode";
			}
		}

		/// <summary>
		/// Remove mode also changes what sub-event buttons do, through OnSubEventChoose.
		/// </summary>
		void ChooseMode() {
			removeMode = !removeMode;
			UpdateRemoveButton();
		}

		void OnEventChoose(string sid) {
			choosenOption = 0;
			choosenAction = 0;
			listActions = new List<EventActionEditorWindow>();
			listOptions = new List<EventOptionEditorWindow>();

			// A found config is replaced by what Clone returns; a missing one is replaced by a
			// blank config.
			currentConfig = Configs.MapEvent(sid);

			if(currentConfig != null) {
				currentConfig = currentConfig.Clone();
			}
			else {
				currentConfig = new MapEventConfig();
			}

			name.text = currentConfig.sid;
			// The text field shows the localized string for the key, while textSid keeps the key
			// itself.
			text.text = Garvador.System.LocKit.Get(currentConfig.text, false).text;
			textSid.text = currentConfig.text;
			level.text = currentConfig.level.ToString();

			Release(subeventList);
			InitSubList();

			Release(actionsList);
			// action and actionParam are parallel lists, and index i in both describes one action.
			for(int i = 0; i < currentConfig.action.Count; i++) {
				var k = i;
				AddAction(currentConfig.action[i], currentConfig.actionParam[i], k);
			}

			Release(optionsList);
			for(int i = 0; i < currentConfig.options.Count; i++) {
				var k = i;
				var opt = currentConfig.options[i];
				AddOption(opt.action, opt.actionParam, opt.condition, opt.conditionParam, opt.text, opt.rewardText, k);
			}

			actionsList.gameObject.SetActive(false);
			actionsList.gameObject.SetActive(true);

			optionsDropdown.gameObject.SetActive(false);
			optionsDropdown.gameObject.SetActive(true);

			forceChangeIsMainToggle.isOn = false;
			// The cast makes the dropdown's entry order follow MapEventStatus.
			statusDropdown.value = (int)currentConfig.status;

			// This reset comes last because the text assignments above fire the onValueChanged
			// listeners, which set _isDirty.
			_isDirty = false;
		}

		/// <summary>
		/// Starting from a main event clears the parent chain and disables Back. Back needs this,
		/// because Peek would throw on an empty stack.
		/// </summary>
		void OnMainEventChoose(string sid) {
			configsHierarhy.Clear();
			backButton.interactable = false;
			OnEventChoose(sid);
		}

		/// <summary>
		/// In remove mode, only the working parent's list loses the sid. The record itself stays in
		/// the file until OnDestroy drops it if nothing lists it.
		/// </summary>
		void OnSubEventChoose(string sid) {
			if(removeMode) {
				currentConfig.subEvents.Remove(sid);
				Release(subeventList);
				InitSubList();
			}
			else {
				backButton.interactable = true;
				configsHierarhy.Push(currentConfig);
				OnEventChoose(sid);
			}
		}

		/// <summary>
		/// When there are unsaved edits, the dialog's listeners are rebuilt on every call. On OK
		/// they run in order: save, open the target, hide the dialog, then pop if asked; the target
		/// opens and the pop runs only when the save went through. Cancel skips the save.
		/// </summary>
		void OpenAssertion(string sid, bool isMain, bool needToPopAfter = false) {
			if(isDirty) {
				assertionWindow.SetActive(true);

				okButton.onClick.RemoveAllListeners();
				cancelButton.onClick.RemoveAllListeners();

				okButton.onClick.AddListener(OnSave);
				okButton.onClick.AddListener(() => { if(!isDirty) OpenEvent(sid, isMain); });
				okButton.onClick.AddListener(() => assertionWindow.SetActive(false));

				cancelButton.onClick.AddListener(() => OpenEvent(sid, isMain));
				cancelButton.onClick.AddListener(() => assertionWindow.SetActive(false));

				if(needToPopAfter) {
					okButton.onClick.AddListener(() => {
						if(!isDirty && configsHierarhy.Count > 0) {
							configsHierarhy.Pop();
						}
					});
					cancelButton.onClick.AddListener(() => {
						if(configsHierarhy.Count > 0) {
							configsHierarhy.Pop();
						}
					});
				}
			}else {
				OpenEvent(sid, isMain);
				if(configsHierarhy.Count > 0 && needToPopAfter) {
					configsHierarhy.Pop();
				}
			}
		}

		void OpenEvent(string sid, bool isMain) {
			if(isMain) {
				OnMainEventChoose(sid);
			}
			else {
				OnSubEventChoose(sid);
			}
		}

		/// <summary>
		/// Every window is validated with no early exit, so each failing one gets logged before the
		/// save is refused.
		/// </summary>
		void OnSave() {
			var oldName = currentConfig.sid;
			currentConfig.sid = name.text;

			bool pass = true;

			for(int i = 0; i < listActions.Count; i++) {
				var worked = listActions[i].Validate();
				if(!worked) {
					pass = false;
					Debug.Log("Validation pass broken on action " + i);
				}
			}

			for(int i = 0; i < listOptions.Count; i++) {
				var worked = listOptions[i].Validate();
				if(!worked) {
					pass = false;
					Debug.Log("Validation pass broken on option " + i);
				}
			}
			if(pass) {
				currentConfig.text = textSid.text;
				// int.Parse throws on level text that is not a number, which stops the save after
				// validation has passed.
				currentConfig.level = int.Parse(level.text);
				// Main events take the dropdown status and sub-events are forced to NotMain. The
				// toggle below overrides this for both.
				currentConfig.status = configsHierarhy.Count == 0 ? (MapEventConfig.MapEventStatus)statusDropdown.value : MapEventConfig.MapEventStatus.NotMain;

				currentConfig.action = new List<string>();
				currentConfig.actionParam = new List<string>();
				currentConfig.options = new List<MapEventOption>();

				if(forceChangeIsMainToggle.isOn) {
					currentConfig.status = (MapEventConfig.MapEventStatus)statusDropdown.value;
				}

				for(int i = 0; i < listActions.Count; i++) {
					// Each pair's key becomes the stored action name and its value becomes the
					// parameter. The order follows listActions.
					var trig = listActions[i].GetTrigger();
					currentConfig.action.Add(trig.Key);
					currentConfig.actionParam.Add(trig.Value);
				}

				for(int i = 0; i < listOptions.Count; i++) {
					var trig = listOptions[i].GetTrigger();
					var condition = listOptions[i].GetCondition();
					currentConfig.options.Add(new MapEventOption() {
						action = trig.Key,
						actionParam = trig.Value,
						condition = condition.Key,
						conditionParam = condition.Value,
						text = listOptions[i].textSid,
						rewardText = listOptions[i].rewardText
					});
				}

				var events = Configs.ListEvents();
				// Replaces the stored entry under the sid the event was opened with; a renamed
				// event leaves no entry under its old sid.
				var old = events.Find(c => c.sid == oldName);
				if(old != null) {
					events.Remove(old);
				}

				// Only the stored parent's list is updated here: its entry for oldName is swapped
				// for the new sid, so the parent still points at the renamed child.
				if(configsHierarhy.Count > 0) {
					var prevName = configsHierarhy.Peek().sid;

					var parentEvent = events.Find(s => s.sid == prevName);
					if(parentEvent != null) {
						var subEvents = parentEvent.subEvents;
						int thisIndex = subEvents.FindIndex(s => s == oldName);
						if(thisIndex >= 0) {
							subEvents[thisIndex] = currentConfig.sid;
						}
					}
				}

				// Appended at the end, so a saved event moves to the end of the file.
				events.Add(currentConfig);

				SaveLocale();
				SaveConfig(events.ToArray());
				// Reopening rebuilds the windows and clears every dirty flag; the OK handler in
				// OpenAssertion relies on this to see that the save went through.
				OnEventChoose(currentConfig.sid);
			}
		}

		/// <summary>
		/// Overwrites a CSV named after the event in the temporary cache. The first line is
		/// "textSid;text", followed by two lines per option. For example, option sid "ev_a" gives
		/// the keys "ev_a_options" and "ev_a_reward".
		/// </summary>
		void SaveLocale() {
			var filePath = Application.temporaryCachePath + "/" + name.text + ".csv";

			var toFile = string.Empty;
			toFile += string.Format("{0};{1}", textSid.text, text.text);

			foreach(var opt in listOptions) {
				toFile += string.Format("\n{0};{1}\n{2};{3}", opt.textSid + "_options", opt.text, opt.textSid + "_reward", opt.rewardText);
			}

			File.WriteAllText(filePath, toFile);
			Debug.Log("Locale saved to " + filePath);
		}

		/// <summary>
		/// With one parent on the stack, that parent is a main event and reopens as main, which
		/// clears the stack.
		/// </summary>
		void Back() {
			OpenAssertion(configsHierarhy.Peek().sid, configsHierarhy.Count == 1, true);
		}

		/// <summary>
		/// Serializes the whole array over the existing file, so any event the caller leaves out is
		/// deleted. It then reloads Configs and rebuilds the main list.
		/// </summary>
		void SaveConfig(MapEventConfig[] events) {
			File.WriteAllText(Application.streamingAssetsPath + "/DB/mapEvents.json", JsonUtility.ToJson(new JsonData() {
				mapEvents = events
			}));

			Configs.ReloadConfigs();
			Release(eventList);
			InitMainList();
		}

		/// <summary>
		/// Destroy is deferred, so childCount and the child indexes stay unchanged during the loop
		/// and until the frame ends.
		/// </summary>
		void Release(Transform parent) {
			for(int i = 0; i < parent.childCount; i++) {
				var child = parent.GetChild(i);
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// A newly added action becomes the highlighted one; AddOption leaves the selection alone.
		/// </summary>
		Transform AddAction(string trigger, string triggerValue, int index) {
			var gObj = ShowActionContent(trigger, triggerValue, actionsList, index);
			
			ChooseAction(index, gObj);
			return gObj;
		}

		Transform AddOption(string trigger, string triggerValue, string condition, string conditionValue, string optionText,string rewardText , int index) {
			var gObj = ShowOptionContent(trigger, triggerValue, optionText,rewardText , condition, conditionValue, optionsList, index);
			return gObj;
		}

		void LogDump() {
			for(int i = 0; i < listActions.Count; i++) {
				Debug.Log("action " + i + ": " + listActions[i].GetTrigger());
			}
			for(int i = 0; i < listOptions.Count; i++) {
				Debug.Log("option " + i + ": " + listOptions[i].GetTrigger() + " with condition: " + listOptions[i].GetCondition());
			}
		}

		#region Actions
		/// <summary>
		/// DestroyImmediate makes childCount reflect the removal at once. For example, removing
		/// index 2 of three actions leaves two, so the selection moves to 0.
		/// </summary>
		void RemoveAction() {
			var go = actionsList.GetChild(choosenAction).gameObject;
			listActions.RemoveAll(a => a.gameObject == go);
			DestroyImmediate(go);
			if(choosenAction >= actionsList.childCount) {
				choosenAction = 0;
			}
			if(actionsList.childCount != 0) {
				ChooseAction(choosenAction, actionsList.GetChild(choosenAction));
			}
		}

		/// <summary>
		/// Greys the previous highlight to 0.3 and lightens the new one to 0.6. choosenAction must
		/// still be a valid child index when this runs.
		/// </summary>
		void ChooseAction(int index, Transform set) {
			actionsList.GetChild(choosenAction).GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f);
			choosenAction = index;
			set.GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f);
			Debug.Log("Set action choosen: " + index);
		}

		void ChangeAction(int i, string newTrigger) {
			var go = actionsList.GetChild(i).gameObject;
			listActions.RemoveAll(a => a.gameObject == go);
			// Destroy is deferred, and the replacement is appended to the end. SetSiblingIndex
			// then moves it back to the same position, and its entry in listActions follows.
			Destroy(go);
			AddAction(newTrigger, "", i).SetSiblingIndex(i);
			// ShowActionContent appended the replacement to listActions, so it is the last entry
			// there.
			var added = listActions[listActions.Count - 1];
			listActions.RemoveAt(listActions.Count - 1);
			listActions.Insert(i, added);
		}

		Transform ShowActionContent(string trigger, string triggerValue, Transform set, int index) {
			actions triggerAction;
			// An empty or unknown name gets dropRndParts content, but the original string is still
			// passed to Init.
			if(string.IsNullOrEmpty(trigger) || !Enum.IsDefined(typeof(actions), trigger)) {
				triggerAction = actions.dropRndParts;
			}
			else {
				triggerAction = (actions)Enum.Parse(typeof(actions), trigger);
			}
			var actionSetInstance = Instantiate(actionPrefab, set);
			actionSetInstance.Init(getContent[triggerAction](), trigger, triggerValue, ChangeAction, ChooseAction);

			listActions.Add(actionSetInstance);

			return actionSetInstance.transform;
		}
		#endregion

		#region Options
		void ChooseOption(int index, Transform set) {
			optionsList.GetChild(choosenOption).GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f);
			choosenOption = index;
			set.GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f);
			Debug.Log("Set option choosen: " + index);
		}

		void ChangeOptionTrigger(EventOptionEditorWindow optWindow, string newTrigger) {
			// Enum.Parse has no fallback here and throws on a name that is not a member. The
			// window is kept and its content is replaced with an empty parameter.
			actions triggerAction = (actions)Enum.Parse(typeof(actions), newTrigger);
			
			optWindow.UpdateAction(getContent[triggerAction](), newTrigger, "", ChangeOptionTrigger, ChooseOption);
		}

		void ChangeOptionCondition(EventOptionEditorWindow optWindow, string condition) {
			// Any name that is not a member, including the blank dropdown entry, maps to
			// noCondition.
			actions triggerCondition = actions.noCondition;
			if(Enum.IsDefined(typeof(actions), condition)) {
				triggerCondition = (actions)Enum.Parse(typeof(actions), condition);
			}

			optWindow.UpdateCondition(ChangeOptionCondition, getContent[triggerCondition](), condition, "");
		}

		/// <summary>
		/// Mirrors RemoveAction: after an immediate destroy, a selection past the end wraps to 0.
		/// </summary>
		void RemoveOption() {
			var go = optionsList.GetChild(choosenOption).gameObject;
			listOptions.RemoveAll(a => a.gameObject == go);
			DestroyImmediate(go);
			if(choosenOption >= optionsList.childCount) {
				choosenOption = 0;
			}
			if(optionsList.childCount != 0) {
				ChooseOption(choosenOption, optionsList.GetChild(choosenOption));
			}
		}

		Transform ShowOptionContent(string trigger, string triggerValue, string optionText , string rewardText  , string condition, string conditionValue, Transform set, int index) {
			actions triggerAction;
			// An empty or unknown trigger gets close content. The condition is matched separately
			// below.
			if(string.IsNullOrEmpty(trigger) || !Enum.IsDefined(typeof(actions), trigger)) {
				triggerAction = actions.close;
			}
			else {
				triggerAction = (actions)Enum.Parse(typeof(actions), trigger);
			}

			actions triggerCondition = actions.noCondition;
			if(Enum.IsDefined(typeof(actions), condition)) {
				triggerCondition = (actions)Enum.Parse(typeof(actions), condition);
			}

			var optionSetInstance = Instantiate(optionPrefab, set);
			optionSetInstance.Init(getContent[triggerAction](), trigger, triggerValue, getContent[triggerCondition](), condition, conditionValue, optionText, rewardText, ChangeOptionTrigger, ChangeOptionCondition, ChooseOption);

			listOptions.Add(optionSetInstance);

			return optionSetInstance.transform;
		}
		#endregion

		void Update() {
			// F11 dumps every action trigger and every option trigger and condition to the log.
			if(Input.GetKeyUp(KeyCode.F11)) {
				LogDump();
			}
		}

		void OnDestroy() {
			List<string> nonGarbageList = new List<string>();

			// nonGarbageList is built before anything is removed. An unreferenced NotMain event is
			// dropped, but a NotMain sub-event listed by any event stays, even when that listing
			// event is itself dropped in the same pass.
			var events = Configs.ListEvents();
			foreach(var config in events) {
				if(config.status != MapEventConfig.MapEventStatus.NotMain) {
					nonGarbageList.Add(config.sid);
				}

				nonGarbageList.AddRange(config.subEvents);
			}

			events.RemoveAll(e => !nonGarbageList.Contains(e.sid));

			SaveConfig(events.ToArray());
		}
	}
}
