/*
 * Runs one map event as a UI panel that is also a static singleton. Init takes an event config,
 * applies its automatic actions in order and then builds one button per option, disabling those
 * whose condition fails. OnBtn runs the chosen option through the same OnAction dispatcher. Most
 * actions queue closures on onClose, and those closures change the save data only when a "close"
 * action, a "startBattle" action or Close() drains the list. While they run, the closures fill the
 * text and icon lists that Close() renders as the end screen. Sub-events re-enter Init, and the
 * save data's currentEventSid lets the next session resume the event that was left open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Iratus;
using Iratus.GameMenu;
using Garvador.System;
using Garvador.Battle;

namespace Garvador.Map
{
    using UnityEngine;
    using UnityEngine.UI;

    public class CAUiMapEvent : MonoBehaviour
	{
        /// <summary>
        /// One entry on the end screen, handed to CAUiEventEndIconElement.Init by Close. Some
        /// callers, such as GainSouls, CreateMinion and AddBuffDescription, leave bg null.
        /// </summary>
        public class EndIconData
        {
            public string header;
            public string desc;
            public Sprite bg;
            public Sprite icon;
        }

        #region Fields

        /// <summary>
        /// Makes "once" options non-interactable. Init sets it when it runs to its end, so a
        /// sub-event opened later in the same session sees it as true. Each Init also queues a
        /// callback that resets it.
        /// </summary>
        private bool alreadyOpen;
		/// <summary>
		/// Assigned in Awake, so it holds the most recently awakened instance.
		/// </summary>
		public static CAUiMapEvent me;
		public GameObject backFon;
		public GameObject content;
		public Text eventHeader;
		public Text caption;
		public Image image;

		private List<GameObject> listButtons = new List<GameObject>();
		private MapEventConfig mapEvent;

		/// <summary>
		/// The map cell of the current event. Battle results are applied only when the save's
		/// idBattleRoom matches it, and StartBattle passes it to BattleInit.
		/// </summary>
		private int currentCellID;
        /// <summary>
        /// True from SetInit until the first onClose callback resets it, so one session that runs
        /// through several sub-events is set up only once.
        /// </summary>
        private bool init;
        /// <summary>
        /// Deferred effects of the event. "close", "startBattle" and Close() each run every entry
        /// and then replace the list; entries added during that pass still run, because the loop
        /// rereads Count.
        /// </summary>
        private List<Action> onClose = new List<Action>();

        /// <summary>
        /// Lines and icons for the end screen, filled by the action methods as their closures run.
        /// SetInit creates both lists anew, and Close() reads them.
        /// </summary>
        private List<string> endTextReward;
        private List<EndIconData> endIconsReward;
        public Text endScreenText;
        public Transform endScreenIconPlace;
        public GameObject closeButton;

        public Text debugText;

        #endregion

        /// <summary>
        /// The panel starts hidden, and only Init shows it again.
        /// </summary>
        public void Awake()
		{
			me = this;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Init hides the header on every call, so the header stays visible only if this is called
		/// after Init.
		/// </summary>
		public void PushHeader(string header)
		{
			image.gameObject.SetActive(true);
			eventHeader.text = header;
			eventHeader.gameObject.SetActive(true);
		}

        /// <summary>
        /// Starts a session. The reset callback added here is the first entry in a fresh onClose
        /// list, which makes Init's onClose.Count == 1 check true while no other effect is queued.
        /// </summary>
        void SetInit()
        {
            init = true;
            // The outcomes work on the save data's roster: it takes the squad as shown, as HealSquad does.
            GameData.Instance().data.allUnits = GameMenuUIController.me.alliesController.GetSave();
            endTextReward = new List<string>();
            endIconsReward = new List<EndIconData>();
            // Clearing currentEventSid when the session closes stops the next Init from resuming
            // this event.
            onClose.Add(() => 
            {
                init = false;
                GameData.Instance().data.currentEventSid = string.Empty;

            });
        }

        /// <summary>
        /// Fills the panel for one event. Sub-event actions call this again recursively with the
        /// same cell id.
        /// </summary>
        public void Init(MapEventConfig _e, int currentID)
        {
            eventHeader.gameObject.SetActive(false);
            // The event saved as open, if any. It takes priority over _e at the start of a
            // session.
            MapEventConfig open = Configs.MapEvent(GameData.Instance().data.currentEventSid);
            // On the first call of a session, a saved open event replaces the requested one, so an
            // interrupted event resumes; the recursive call then runs with init already true.
            if (!init && open != null)
            {
                SetInit();
                Init(open, currentID);
                return;
            }
            if (!init)
            {
                SetInit();
            }
            debugText.text = _e.sid;
            // Recording the sid lets a later session resume this event; the SetInit callback
            // clears it on close.
            GameData.Instance().data.currentEventSid = _e.sid;
            currentCellID = currentID;
            // Destroys any buttons left by a parent event before this event's own buttons are
            // built.
            Release();
            mapEvent = _e;
            caption.text = LocKit.Get(mapEvent.text).text;
			gameObject.SetActive(true);
			backFon.SetActive(true);

            #region DO ACTIONS

            // action and actionParam are parallel lists read at the same index, so actionParam
            // needs at least as many entries as action.
            if (mapEvent.action != null)
			{
				for (int i = 0; i < mapEvent.action.Count; i++)
				{
                    bool proceed = OnAction(mapEvent.action[i], mapEvent.actionParam[i]);
                    // A false result means OnAction has already opened a sub-event with its own
                    // Init call. Stopping here keeps this event from running its remaining actions
                    // or adding its buttons over the sub-event's. In that case alreadyOpen is not
                    // set by this call either.
                    if (!proceed)
                    {
                        return;
                    }
				}
			}

            // Buttons are built when no option's action is "close", or when onClose holds just one
            // callback. Otherwise Close() runs at once and the end screen replaces the options.
            // Example: a first open whose own actions queue nothing has only SetInit's callback,
            // so its options appear even when one of them closes.
            if (!mapEvent.options.Any(o => o.action == "close") || onClose.Count == 1)
            {
                for (int i = 0; i < mapEvent.options.Count; i++)
                {
                    bool show = true;
                    // Multi-value parameters are split on '/'. For haveMana, a parameter that is
                    // not a number makes int.Parse throw. Unknown or empty conditions leave the
                    // option enabled.
                    switch (mapEvent.options[i].condition)
                    {
                        case "haveMana":
                            show = HasMana(int.Parse(mapEvent.options[i].conditionParam));
                            break;
                        case "haveItem":
                            show = HasItem(mapEvent.options[i].conditionParam);
                            break;
                        case "haveMinion":
                            show = HasMinion(mapEvent.options[i].conditionParam.Split('/'));
                            break;
                        case "haveIratusItem":
                            show = HasIratusItem(mapEvent.options[i].conditionParam.Split('/'));
                            break;
                        case "haveMinionsInAllSquads":
                            show = HasMinionsInAllSquads(mapEvent.options[i].conditionParam.Split('/'));
                            break;
                        case "once":
                            show = !alreadyOpen;
                            break;
                        default:
                            show = true;
                            break;
                    }

                    // A button is made for every option, including those that fail their
                    // condition; those are greyed out below rather than left out.
                    GameObject btn = Res.Instance().InstPref("ui/mapEventButton");
                    string text = LocKit.Get(mapEvent.options[i].text + "_options").text;
                    string reward;
                    Sprite icon = null;
                    // Reward text comes from the "<text>_reward" localization key. When that key
                    // is missing, the text is empty and a sprite from "map2d/rewards/<text>" is
                    // used as the icon instead.
                    if (!LocKit.TryGet(mapEvent.options[i].text + "_reward", out reward))
                    {
                        reward = string.Empty;
                        icon = Res.Instance().GetSprite("map2d/rewards/" + mapEvent.options[i].text);
                    }
                    // The option index i is given to the button, so a press can be matched to
                    // mapEvent.options[i] in OnBtn.
                    btn.GetComponent<CAUiMapEventButton>().Init(i, text, reward, icon);
                    btn.transform.SetParent(content.transform);
                    // Position and scale are reset after parenting so the layout group places the
                    // button at unit scale.
                    btn.transform.localPosition = Vector3.zero;
                    btn.transform.localScale = Vector3.one;
                    listButtons.Add(btn);

                    if (!show)
                        btn.GetComponentInChildren<Button>().interactable = false;
                }
            }
            else
            {
                Close();
            }

			#endregion

            // Reached only when no action redirected to a sub-event. Each call adds a further
            // reset callback, and all of them run on close.
            alreadyOpen = true;
            onClose.Add(() => alreadyOpen = false);
		}

        /// <summary>
        /// Builds a comma-joined summary of what an event gives from both its actions and its
        /// options, following openSub into sub-events recursively. A null config gives an empty
        /// string.
        /// </summary>
        string GetReward(MapEventConfig config)
        {
            string reward = string.Empty;
            if (config == null)
            {
                return string.Empty;
            }
            // needClose is true only when the event has exactly one action-or-option in total, so
            // that a lone "close" is described as "Nothing". Example: one gainMana "5" action plus
            // one close option makes a count of 2 and the summary "Gain 5 mana".
            bool needClose = config.action.Count + config.options.Count == 1;
            for (int i = 0; i < config.action.Count; i++)
            {
                string r = GetRewardDescription(config, config.action[i], config.actionParam[i], needClose);
                if (!string.IsNullOrEmpty(r))
                {
                    reward += r + ",";
                }
            }
            for (int i = 0; i < config.options.Count; i++)
            {
                string r = GetRewardDescription(config, config.options[i].action, config.options[i].actionParam, needClose);
                if (!string.IsNullOrEmpty(r))
                {
                    reward += r + ",";
                }
            }
            // Removes the trailing comma. For example, "Battle,Gain 5 mana," becomes "Battle,Gain
            // 5 mana".
            return reward.Length > 0 ? reward.Substring(0, reward.Length - 1) : string.Empty;
        }

        /// <summary>
        /// Turns one trigger and its parameter into a short English phrase. Dotted parameters
        /// follow the same layouts that OnAction's handlers parse.
        /// </summary>
        string GetRewardDescription(MapEventConfig mapEvent, string _trigger, string _triggerValue, bool needClose)
        {
            switch (_trigger)
            {
                case "openSub":
                    // The parameter is an index into subEvents, and the sub-event's whole summary
                    // is used as this entry.
                    return GetReward(Configs.MapEvent(mapEvent.subEvents[int.Parse(_triggerValue)]));

                case "close":
                    if (needClose)
                    {
                        return "Nothing";
                    }
                    break;

                case "dropRndParts":
                    return "Drop " + _triggerValue + " body parts";

                case "dropSpecParts":
                    string[] split = _triggerValue.Split('.');
                    return string.Format("Drop {0} {1}", split[0], split[1]);

                case "startBattle":
                    return "Battle";

                case "buffParty":
                    string[] split2 = _triggerValue.Split('.');
                    return string.Format("Party {0} on {1} battles", LocKit.Get(Configs.Buff(split2[0]).desc).text, split2[1]);

                case "gainMana":
                    return "Gain " + _triggerValue + " mana";

                case "buffEnemies":
                    string[] split3 = _triggerValue.Split('.');
                    return string.Format("Enemies {0} on {1} battles", LocKit.Get(Configs.Buff(split3[0]).desc).text, split3[1]);

                case "dropIratusItem":
                    return "Drop " + ((_triggerValue == "random") ? "Iratus object" : _triggerValue);

                case "hitMinion":
                    string[] split4 = _triggerValue.Split('.');
                    return string.Format("{0} gets {1} damage", split4[0], split4[1]);

                case "hitMinionPos":
                    string[] split5 = _triggerValue.Split('.');
                    // Positions are stored from zero, so 0 is shown as minion 1.
                    return string.Format("{0} minion gets {1} damage", int.Parse(split5[0]) + 1, split5[1]);

                case "gainExp":
                    return "Gain " + _triggerValue + " talant points";

                case "gainTal":
                    return LocKit.Get(Configs.Talant(_triggerValue).desc).text;

                case "hitMinionParty":
                    return "All minions get " + _triggerValue + "damage";

                case "looseItem":
                    string[] split6 = _triggerValue.Split('.');
                    // The parameter is "sid.count", and a count of "1000" is shown as "all".
                    return string.Format("loose {1} {0}", (split6[1] == "1000") ? "all" : split6[1], split6[0]);

            }
            // Unknown triggers, and a "close" when needClose is false, give an empty string, which
            // GetReward skips.
            return string.Empty;
        }

        /// <summary>
        /// Returns true if need to proceed other actions
        /// </summary>
        bool OnAction(string _action, string _param)
        {
            // Any info popup is hidden before each action runs.
            CAUiPopupInfo.me.Hide();
            switch (_action)
            {
                case "close":
                    // A callback added during the run (a drop's pickup sound) runs in this pass
                    // too; then the list is swapped for a new one.
                    for (int i = 0; i < onClose.Count; i++) onClose[i].Invoke();
                    onClose = new List<Action>();
					// Control goes back to the map after the queued effects have been applied.
					CAMapGame.me.CloseEvent();
					break;

                case "battleResult":
                    // The parameter is "defeatIndex/retreatIndex". Both are indices into
                    // subEvents.
                    int[] result = Array.ConvertAll<string, int>(_param.Split('/'), int.Parse);
                    // The result is read once, so the close callback clears battleResultToMap only
                    // if nothing has changed it since, and a newer result is kept.
                    int currentBattleResult = GameData.Instance().data.battleResultToMap;
                    onClose.Add(() =>
                    {
                        if (GameData.Instance().data.battleResultToMap == currentBattleResult)
                        {
                            GameData.Instance().data.battleResultToMap = 0;
                        }
                    });
                    // A result that belongs to another cell's battle is ignored, and the remaining
                    // actions go on.
                    if (GameData.Instance().data.idBattleRoom != currentCellID)
                    {
                        break;
                    }
                    if (currentBattleResult == (int)EndType.hesmiRetreat)
                    {
                        Init(Configs.MapEvent(mapEvent.subEvents[result[1]]), currentCellID);
                        return false;
                    }
                    if (currentBattleResult == (int)EndType.hesmiDefeat)
                    {
                        Init(Configs.MapEvent(mapEvent.subEvents[result[0]]), currentCellID);
                        return false;
                    }
                    // Results other than defeat or retreat let the rest of the event run normally.
                    return true;

                case "startBattle":
                    // Effects queued by earlier actions are applied before the battle starts,
                    // because the panel does not return to drain them afterwards.
                    for (int i = 0; i < onClose.Count; i++) onClose[i].Invoke();
                    onClose = new List<Action>();
                    // The parameter is "battleSid.arena".
                    StartBattle(_param.Split('.'));
                    break;

                case "chooseOne":
                    // The chosen sub-event opens; false stops the caller from running the rest
                    // of the parent event, as for openSub.
                    Init(Configs.MapEvent(mapEvent.subEvents[ChooseOneBranch(_param)]), currentCellID);
                    return false;

                case "openSub":
                    // The parameter is an index into subEvents. Returning false stops the calling
                    // Init from building the parent event on top of the sub-event.
                    Init(Configs.MapEvent(mapEvent.subEvents[int.Parse(_param)]), currentCellID);
                    return false;

                case "gainMana":
                    // The closures capture _param and parse it only when onClose runs, so a bad
                    // number throws at close time rather than here.
                    onClose.Add(() => GainMana(int.Parse(_param)));
                    break;

                case "gainExp":
                    onClose.Add(() => GainExp(int.Parse(_param)));
                    break;

                case "gainTal":
                    onClose.Add(() => GainTalant(_param));
                    break;

                case "looseItem":
                    onClose.Add(() => LoseItem(_param.Split('.')));
                    break;

                case "dropSpecParts":
                    onClose.Add(() => DropSpecifiedParts(_param));
                    break;

                case "dropRndParts":
                    onClose.Add(() => DropRndParts(int.Parse(_param)));
                    break;

                case "hitMinion":
                    onClose.Add(() => HitMinion(_param.Split('.')));
                    break;

                case "hitMinionPos":
                    onClose.Add(() => HitMinionOnPos(_param.Split('.')));
                    break;

                case "hitMinionParty":
                    onClose.Add(() => GetDamage(int.Parse(_param)));
                    break;

                case "dropIratusItem":
                    onClose.Add(() => DropIratusItem(_param));
                    break;

                case "looseIratusItem":
                    onClose.Add(() => LooseIratusItem(_param));
                    break;

                case "buffParty":
                    onClose.Add(() => De_BuffParty(_param.Split('.')));
                    break;

                case "buffEnemies":
                    onClose.Add(() => De_BuffEnemies(_param.Split('.')));
                    break;

                case "buffIratus":
                    onClose.Add(() => De_BuffIratus(_param.Split('.')));
                    break;

                case "dropMinion":
                    onClose.Add(() => CreateMinion(_param));
                    break;

                case "tutorial":
                    // Unlike most actions, this takes effect at once instead of being queued.
                    TutorialGameMenuManager.OpenAll = true;
                    break;

                case "gainSouls":
                    onClose.Add(() => GainSouls(int.Parse(_param)));
                    break;

                case "buffUnitOnPos":
                    onClose.Add(() => BuffUnitOnPos(_param));
                    break;

                default:
                    // Unknown tags are logged and skipped, and the following actions still run.
                    Debug.LogWarning("Unspecified event tag: " + _action);
                    break;
            }
            return true;
        }

        /// <summary>
        /// The parameter is "sid.count" or "randomIratus.count". Each pass removes one item;
        /// equipped items are searched before the inventory.
        /// </summary>
        void LooseIratusItem(string _param)
        {
            GameData manager = GameData.Instance();
            string[] _params = _param.Split('.');
            IratusItem item;
            int i = 0;
            int count = int.Parse(_params[1]);
            Dictionary<string, int> addStatistics = new Dictionary<string, int>();
            // The loop stops early when no matching item is left. For example, "x.3" with only two
            // copies held removes two and reports 2.
            for (; i < count; i++)
            {
                if (_params[0] == "randomIratus")
                {
                    IEnumerable<IratusItem> allItems =
                        from elem in manager.data.allItems
                        where elem is IratusItem
                        select (IratusItem)elem;
                    allItems = allItems.Concat(from elem in manager.data.equipedItems select elem);
                    item = allItems.GetRandom();
                    if (!manager.data.equipedItems.Remove(item))
                    {
                        if (!manager.data.allItems.Remove(item))
                        {
                            break;
                        }
                        if (!addStatistics.ContainsKey(item.sid))
                        {
                            addStatistics.Add(item.sid, 0);
                        }
                        addStatistics[item.sid]++;
                    }
                }
                else
                {
                    int pos = manager.data.equipedItems.FindIndex(it => it.sid == _params[0]);
                    if (pos != -1)
                    {
                        manager.data.equipedItems.RemoveAt(pos);
                    }
                    else
                    {
                        pos = manager.data.allItems.FindIndex(it => it.sid == _params[0]);
                        if (pos != -1)
                        {
                            manager.data.allItems.RemoveAt(pos);
                        }
                        else break;
                    }
                    if (!addStatistics.ContainsKey(_params[0]))
                    {
                        addStatistics.Add(_params[0], 0);
                    }
                    addStatistics[_params[0]]++;
                }
            }
            // One end-screen line is added for each removed sid, with its count.
            foreach (var element in addStatistics)
            {
                endTextReward.Add(string.Format(GetLocaled("event_loose_item"), element.Key, element.Value));
            }
        }

        /// <summary>
        /// The parameter is "buffSid.battles.pos", where pos is a number or "random".
        /// </summary>
        void BuffUnitOnPos(string _param)
        {
            string[] _params = _param.Split('.');
            int index;
            List<UIUnit> teams = GLOBAL.Instance.UnitsForBattle;
            if (_params[2] == "random") 
                index = UnityEngine.Random.Range(0, teams.Count);
            else
            {
                index = int.Parse(_params[2]);
                // Positions count from the back of the squad list, and the result is clamped into
                // range. With four units, pos 0 gives index 3 and pos 3 gives index 0.
                index = Mathf.Clamp(3 - index, 0, teams.Count - 1);
            }
            // The label shows the list index plus one.
            AddBuffDescription(_params[0], GetLocaled(teams[index].sid) + "[" + (index + 1) + "]", _params[1], _params[0]);
            teams[index].buffs.Add(new BuffSave() { battlesLast = int.Parse(_params[1]), sid = _params[0] });
        }

        void GainSouls(int count)
        {
            endIconsReward.Add(new EndIconData()
            {
                header = GetLocaled("soul"),
                desc = string.Format(GetLocaled("drop_MegaResource"), count),
                icon = Res.Instance().GetSprite("icons/items/craft_item_soul")
            });
            // The save's counter is raised as soon as this callback runs.
            GameData.Instance().data.megaResourceIratus += count;
        }

        void CreateMinion(string sid)
        {
            UIUnit unit = UIUnit.CreateUnit(sid, true);
            if (unit == null)
            {
                return;
            }
            UIUnit[] units = GameData.Instance().data.allUnits;
            // The new unit fills the first slot whose entry is null or has an empty sid. When
            // there is no free slot, the unit is not stored, but its icon is still shown.
            int id = Array.FindIndex(units, e => string.IsNullOrEmpty(e?.sid));
            if (id != -1)
            {
                units[id] = unit;
            }
            endIconsReward.Add(new EndIconData()
            {
                header = GetLocaled(sid),
                icon = SpritesLoader.LoadAllyBlueprintSprite(sid)
            });
            // The allies menu is reloaded so it shows the roster change.
            FindObjectOfType<AlliesMenuController>().LoadAllies();
        }

        void StartBattle(string[] param)
		{
            string _type = param[0];
            string decorationType = CAMapGame.me.GetArenaType();

			// The map's debug log records the battle before it starts.
			CAMapGame.me.AddDebugEntry(-1, "battle", _type);

            BattleConfig config = Configs.Battle(_type);
            // The arena from the event's parameter replaces the one on the config returned by
            // Configs.Battle.
            config.arena = param[1]; 
            BattleInit.Init(config, null, decorationType, currentCellID, currentCellID);
		}

        int ChooseOneBranch(string param)
        {
            // The parameter alternates a sub-event index and its weight, separated by '.' or '/'.
            // For example, "0.30/1.70" gives {0,30,1,70}.
            int[] chances = Array.ConvertAll<string, int>(param.Split('.', '/'), int.Parse);
            return RollTheDice(chances);
        }

        /// <summary>
        /// The parameter is "sid.battles". The buff is stored on the Iratus list of the save data.
        /// </summary>
        void De_BuffIratus(string[] param)
        {
            string sid = param[0];
            int x = int.Parse(param[1]);
            AddBuffDescription(sid, GetLocaled("buffOnIratus"), param[1], sid);
            GameData.Instance().data.iratusBuffs.Add(new BuffSave()
            {
                sid = sid,
                battlesLast = x
            });
        }

        void De_BuffEnemies(string[] param)
        {
            string sid = param[0];
            int x = int.Parse(param[1]);
            AddBuffDescription(sid, GetLocaled("buffOnEnemy"), param[1], sid);
            GameData.Instance().data.enemiesParty_De_Buffs.Add(new BuffSave()
            {
                sid = sid,
                battlesLast = x
            });
            // Refreshes the menu's global buff display so the new enemy buff appears.
            GameMenuUIController.me.SetGlobalBuffs();
        }

		/// <summary>
		/// A positive count adds mana and a negative count removes it. The real change is made by
		/// AddMana with the unclamped count.
		/// </summary>
		void GainMana(int count)
		{
            GLOBAL instance = GLOBAL.Instance;
			int currentMana = instance.currentItarusMana;
			int maximumMana = instance.maximumItarusMana;
            if (count > 0)
            {
                // The reported gain is capped at the headroom. With 8 of 10 mana and a count of 5,
                // the report says 2.
                endTextReward.Add(string.Format(LocKit.Get("event_mana_add").text, Mathf.Min(count, maximumMana - currentMana)));
            }
            else
            {
                // The reported loss is capped at the mana held. With 3 mana and a count of -5, the
                // report says 3.
                endTextReward.Add(String.Format(LocKit.Get("event_mana_loose").text, Mathf.Min(Mathf.Abs(count), currentMana)));
            }
            GLOBAL.Instance.AddMana(count);
        }

        /// <summary>
        /// Every unit in the battle squad gets the same buff. Its label counts down from 4, in list
        /// order.
        /// </summary>
        void De_BuffParty(string[] param)
		{
            string sid = param[0];
            int x = int.Parse(param[1]);
			int i = 0;
            foreach (var unit in GLOBAL.Instance.UnitsForBattle)
            {
                AddBuffDescription(sid, GetLocaled(unit.sid) + "[" + (4 - i) + "]", param[1], sid);
                unit.buffs.Add(new BuffSave() { sid = sid, battlesLast = x });
                i++;
            }
        }

        /// <summary>
        /// The parameter is "sid.percent", with an optional fourth field that caps how many
        /// matching units are hit; without that field the cap is 16. The third field is not read.
        /// </summary>
        void HitMinion(string[] param)
        {
            string sid = param[0];
            int percent = int.Parse(param[1]);
            int i = (param.Length > 3) ? int.Parse(param[3]) : 16;
            UIUnit[] units = GameData.Instance().data.allUnits;
            UIUnit[] myUnits = Array.FindAll(units, unit => unit?.sid == sid);
            float koef = percent / 100f;
            foreach (UIUnit element in myUnits)
            {
                // Damage is a percentage of maximum health, rounded. For example, 25 percent of 40
                // is 10.
                int damage = Mathf.RoundToInt(element.MaxHealth * koef);
                AddHitDescription(element.sid, (4 - Array.IndexOf(units, element)).ToString(), damage.ToString());
                // Health is clamped to the range from zero to maximum health, so a negative
                // percentage heals up to full health.
                element.Health = Mathf.Clamp(element.Health - damage, 0, element.MaxHealth);
                // Dead units lose their roster slot but are not taken out of the squad list.
                CheckUnitForRemove(element);
                i--;
                if (i <= 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The parameter is "pos.percent". A pos of -1 picks a random unit, and other positions map
        /// through 3 - pos as in BuffUnitOnPos.
        /// </summary>
        void HitMinionOnPos(string[] param)
        {
            int index = int.Parse(param[0]);
            int percentOfMaxHP = int.Parse(param[1]);
            List<UIUnit> teams = GLOBAL.Instance.UnitsForBattle;
            // Empty entries are removed from the shared squad list itself, so the index counts
            // only real units.
            teams.RemoveAll(_unit => _unit == null || string.IsNullOrEmpty(_unit.sid));
            if (index == -1) index = UnityEngine.Random.Range(0, teams.Count);
            else index = Mathf.Clamp(3 - index, 0, teams.Count - 1);
            UIUnit unit = teams[index];
            float koef = percentOfMaxHP / 100f;
            int damage = Mathf.RoundToInt(unit.MaxHealth * koef);
            AddHitDescription(unit.sid, (4 - index).ToString(), damage.ToString());
            unit.Health = Mathf.Clamp(unit.Health - damage, 0, unit.MaxHealth);
            CheckUnitForRemove(unit, true);
        }

        void GainExp(int exp)
        {
            endTextReward.Add(string.Format(LocKit.Get("event_exp_add").text, exp));
            // The points are added to the save right away, and the line reports the amount exactly
            // as given.
            GameData.Instance().data.talantsPoint += exp;
        }

        void GainTalant(string sid)
        {
            endTextReward.Add(string.Format(GetLocaled("event_tal_add"), GetLocaled(sid), GetLocaled("talant_" + sid + "_desc")));
            // Unlocks the talent in the game data after the reward line has been added.
            GameData.Instance().TalantOpen(sid);
        }

        void GetDamage(int damage)
        {
            // Each unit loses the given percentage of its own maximum health, rounded.
            List<UIUnit> units = new List<UIUnit>(GLOBAL.Instance.UnitsForBattle);
            float koef = damage / 100f;
            // A copy is walked, because units killed here are removed from the squad list.
            for (int i = 0; i < units.Count; i++)
            {
                UIUnit _unit = units[i];
                if (_unit == null)
                {
                    continue;
                }
                int x = Mathf.RoundToInt(_unit.MaxHealth * koef);
                AddHitDescription(_unit.sid, (4 - i).ToString(), x.ToString());
                _unit.Health = Mathf.Clamp(_unit.Health - x, 0, _unit.MaxHealth);
                CheckUnitForRemove(_unit, true);
            }
        }

        /// <summary>
        /// The parameter is "sid.n". It removes n shuffled copies, clamped to how many are held.
        /// </summary>
        void LoseItem(string[] param)
        {
            Inventory inventory = FindObjectOfType<Inventory>();
            // The matching items are put in random order, so the copies removed are chosen at
            // random.
            List<Item> toRemove = inventory.Where(elem => elem.sid == param[0]).OrderBy(i => UnityEngine.Random.value).ToList();
            // The count is clamped to how many are held, and index is the last one removed: with
            // no matching items it is -1, the loop does not run and 0 is reported.
            int index = Mathf.Clamp(int.Parse(param[1]), 0, toRemove.Count) - 1;
            int index2 = index;
            for (; index >= 0; index--)
            {
                inventory.SpendCommonItem(toRemove[index]);
            }
            // After the loop index is -1, so index2-index equals the number removed. Example:
            // a count of 3 gives index2 2, and 3 is reported.
            endTextReward.Add(string.Format(GetLocaled("event_loose_item"), param[0], index2 - index));
            toRemove.Sort();
        }

        /// <summary>
        /// The parameter is "type.count.a.b". When a and b are both 0, the default generator
        /// overload is used.
        /// </summary>
        void DropSpecifiedParts(string param)
        {
            string[] _params = param.Split('.');
            string type = _params[0];
            int count = int.Parse(_params[1]);
            int a = int.Parse(_params[2]);
            int b = int.Parse(_params[3]);
            Inventory inventory = FindObjectOfType<Inventory>();
            for (int i = 0; i < count; i++)
            {
                Item item;
                if (a == b && a == 0)
                    item = ItemGenerator.Generate(type);
                else
                    item = ItemGenerator.Generate(type, UnityEngine.Random.Range(a == 0 ? 1 : a, b == 0 ? 5 : b + 1));
                AddDropDescrition(item.GetHeader(), item.GetDescrition(), type, item.rare.ToString());
                inventory.AddItem(item);
                Debug.LogFormat("Generated: {0} with rarity {1}", type, item.rare);
            }
            // Queued on onClose while it is being drained, so the sound plays in the same pass.
            onClose.Add(() => SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Picking up resources")));
        }

        void DropRndParts(int num)
		{
            Debug.Log("dropRndParts = " + num);
			Inventory inventory = FindObjectOfType<Inventory>();
			string[] items = Item.ITEMS;
			for (int i = 0; i < num; i++)
			{
                // Each item gets its own random type from Item.ITEMS.
                Item item = ItemGenerator.Generate(items.GetRandom());
				inventory.AddItem(item);
				AddDropDescrition(item.GetHeader(), item.GetDescrition(), item.sid, item.rare.ToString());
			}
            onClose.Add(() => SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Picking up resources")));
		}

		void DropIratusItem(string sid)
		{
			IratusItem item;
            Inventory inventory = FindObjectOfType<Inventory>();
            if (sid == "random")
			{
				item = IratusItem.GetRandomItem();
			}
			else
			{
				// A named item is created at rarity 0, while the end-screen entry below always
				// uses the rarity "1" background.
				item = new IratusItem { sid = sid, rare = 0, type = IratusItem.GetItemType(sid) };
			}
			endIconsReward.Add(new EndIconData()
			{
				header = item.GetHeader(),
				desc = item.GetDescrition(),
				icon = SpritesLoader.LoadIratusItem(item.sid),
				bg = SpritesLoader.LoadRareBG("1")
			});
			inventory.AddIratusItem(item, true);
            onClose.Add(() => SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Picking up resources")));
		}

		#region HAS metodz
		bool HasMinion(string[] sids)
		{
			List<UIUnit> units = GLOBAL.Instance.UnitsForBattle;
			if (units == null)
			{
				return false;
			}
			// True when any squad unit has one of the listed sids.
			UIUnit unit = units.Find(un => sids.Contains(un.sid));
			return unit != null;
		}

		bool HasItem(string sid)
		{
            var inventory = FindObjectOfType<Inventory>();
			// True when the inventory holds at least one item with this sid.
			return inventory.Any(it => it.sid == sid);
		}

		bool HasMana(int count)
		{
			return GLOBAL.Instance.currentItarusMana >= count;
		}

		bool HasIratusItem(string[] sids)
		{
			GameData game = GameData.Instance();
			// An empty parameter splits to a single empty string, and that means any Iratus item
			// counts, whether equipped or in the save's item list.
			if (sids.Length == 0 || sids[0].IsNullOrEmpty())
			{
				return game.data.equipedItems.Count > 0 || game.data.allItems.Any(it => it is IratusItem);
			}
			// With sids given, equipped items and the Inventory's iratusItems list are checked.
			return game.data.equipedItems.Any(it => sids.Contains(it.sid)) || FindObjectOfType<Inventory>().iratusItems.Any(it => sids.Contains(it.sid));
		}

        bool HasMinionsInAllSquads(string[] sids)
        {
            // Each listed sid must be matched by a different unit across packs 0 to 3. Remove
            // takes one occurrence, so "a/a" needs two units with sid a.
            List<string> needUnit = sids.ToList();
            AlliesMenuController AMC = FindObjectOfType<AlliesMenuController>();
            List<UIUnit> unitsOnBattle = new List<UIUnit>();
            for (int i = 0; i < 4; i++)
            {
                unitsOnBattle.AddRange(AMC.GetPack(i));
            }
            foreach (var unit in unitsOnBattle)
            {
                needUnit.Remove(unit.sid);
            }
            return needUnit.Count == 0;
        }
		#endregion

		/// <summary>
		/// A unit at zero health gets an empty UIUnit in its roster slot, and optionally is also
		/// removed from the battle squad.
		/// </summary>
		void CheckUnitForRemove(UIUnit unit, bool deleteFromSquadToo = false)
		{
			if (unit.Health <= 0f)
			{
                if (deleteFromSquadToo)
                {
                    GLOBAL.Instance.UnitsForBattle.Remove(unit);
                }
				UIUnit[] units = GameData.Instance().data.allUnits;
				int index = Array.FindIndex(units, _unit => unit == _unit);
                units[index] = new UIUnit(string.Empty);
			}
		}

		public void OnBtn(int _i)
		{
            // needCloseAfter is read before the action runs, because openSub or chooseOne can
            // replace mapEvent with a sub-event.
            bool needCloseAfter = false;
            if (mapEvent.options[_i].needCloseAfter)
            {
                needCloseAfter = true;
            }
			MapEventOption option = mapEvent.options[_i];
			OnAction(option.action, option.actionParam);
            if (needCloseAfter)
            {
                CAMapGame.me.CloseEvent();
            }
        }

        #region ADD DESCRIPTION METODZ

        /// <summary>
        /// buffDesc is used as a localization key for the description. Callers pass the buff sid
        /// for both buffDesc and buffSid.
        /// </summary>
        void AddBuffDescription(string buffDesc, string unit, string battles, string buffSid)
        {
            endIconsReward.Add(new EndIconData()
            {
                desc = string.Format(GetLocaled("unit_buffed"), unit, GetLocaled(buffDesc), battles),
                header = GetLocaled(buffSid + "_name"),
                icon = GlobalBuffIcons.GetIcon(buffSid)
            });
        }

        void AddHitDescription(string unit, string pos, string damage)
        {
            endTextReward.Add(String.Format(GetLocaled("unit_hitted"), unit, pos, damage));
        }

        void AddDropDescrition(string name, string desc, string sid, string rare)
        {
            endIconsReward.Add(new EndIconData()
            {
                header = name,
                desc = desc,
                bg = SpritesLoader.LoadRareBG(rare),
                icon = SpritesLoader.LoadInventoryElem(sid)
            });
        }
        #endregion

        /// <summary>
        /// Returns the index that belongs to the weight slot where a uniform roll lands. For
        /// {0,30,1,70} the total is 100; a roll of 45 passes 30, leaves 15, and returns 1.
        /// </summary>
        int RollTheDice(int[] chances) //чёт и нечёт идут чередом: первым всегда идёт номер куба с таким шансом
        {
            float maxChance = 0;
            for (int i = 1; i < chances.Length; i += 2)
            {
                maxChance += chances[i];
            }
            float rndChance = UnityEngine.Random.Range(0, maxChance);
            for (int j = 1; j < chances.Length; j += 2)
            {
                if (rndChance < chances[j])
                {
                    return chances[j - 1];
                }
                rndChance -= chances[j];
            }
            // Reached when no weight is hit, for example when all weights are zero.
            Debug.LogError("Rolling this dice was a mistake!");
            return -1;
        }

        private string GetLocaled(string str)
        {
            return LocKit.Get(str).text;
        }

        /// <summary>
        /// Applies the queued effects first, so the reward lists are complete before the end screen
        /// is built from them.
        /// </summary>
        public void Close()
        {
            for (int i = 0; i < onClose.Count; i++) onClose[i].Invoke();
            onClose = new List<Action>();
            if (endIconsReward.Count == 0 && endTextReward.Count == 0)
            {
                // Guarantees the end screen is never empty.
                endTextReward.Add(GetLocaled("event_no_reward"));
            }
            image.gameObject.SetActive(false);
            listButtons.ForEach(b => Destroy(b.gameObject));
            // Each section is shown only when it has entries. The text lines are joined with
            // newlines.
            endScreenText.transform.parent.gameObject.SetActive(endTextReward.Count != 0);
            endScreenIconPlace.gameObject.SetActive(endIconsReward.Count != 0);
            endScreenText.text = string.Join("\n", endTextReward.ToArray());
            closeButton.SetActive(true);

            foreach (var element in endIconsReward)
            {
                // One prefab is made per icon entry under the icon area; ReleaseEndScreen destroys
                // them again.
                GameObject obj = Res.Instance().InstPref("map2d/end_event_element", Vector3.zero, endScreenIconPlace);
                var script = obj.GetComponent<CAUiEventEndIconElement>();
                script.transform.localPosition = Vector3.zero;
                script.Init(element);
            }
        }

        /// <summary>
        /// Puts the panel back in its options state: the end-screen text is cleared and its spawned
        /// icons are destroyed.
        /// </summary>
        void ReleaseEndScreen()
        {
            image.gameObject.SetActive(true);
            closeButton.SetActive(false);
            endScreenText.text = string.Empty;
            endScreenText.transform.parent.gameObject.SetActive(false);
            foreach (Transform element in endScreenIconPlace)
            {
                Destroy(element.gameObject);
            }
            endScreenIconPlace.gameObject.SetActive(false);
        }

        public void OnCloseBtn()
        {
            CAMapGame.me.CloseEvent();
        }

        public void OnClose()
        {
            ReleaseEndScreen();
            gameObject.SetActive(false);
            backFon.SetActive(false);
            CAUiPopupInfo.me.Hide();
            // The allies menu is reloaded to show health, roster and buff changes made by the
            // event.
            GameMenuUIController.me.alliesController.LoadAllies();
        }

        /// <summary>
        /// Only the option buttons are removed; the end screen is left as it is.
        /// </summary>
        public void Release()
        {
            for (int i = 0; i < listButtons.Count; i++)
            {
                Destroy(listButtons[i]);
            }
            listButtons.Clear();
        }

        public void Update()
        {
            // The layout is rebuilt every frame so option buttons and end-screen elements size
            // correctly after their contents change.
            Canvas.ForceUpdateCanvases();
            var parents = gameObject.GetComponentsInChildren<LayoutGroup>();

            foreach (var element in parents)
            {
                element.CalculateLayoutInputHorizontal();
                element.CalculateLayoutInputVertical();
                element.SetLayoutHorizontal();
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)element.transform);
            }

            if (CACheatCode.cheatActived)
            {
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.I))
                {
                    debugText.gameObject.SetActive(true);
                }
            }
        }
    }
}
