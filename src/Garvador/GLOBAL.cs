/*
 * Keeps one object alive across scene loads to hold state shared between scenes: the squads for
 * the next battle, learned skills, battle loot and the mana pair that is read from the save and
 * written back on quit. Each frame it runs the sound and input processing, and it lets the keypad
 * change the time scale. When cheats are on, it binds function keys to editor and test scenes, and
 * it unbinds them while the battle scene is loaded. Its private dump methods walk event configs
 * recursively and write text files.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garvador;
using System.Linq;
using System.IO;

namespace Garvador
{
    //Глобальный контейнер всяких хренек для хранения между сценами
    public class GLOBAL : MonoBehaviour
    {
        [global::System.NonSerialized]
        public int battlesCount = 0;
        public List<string> itemNames = new List<string> { "armor", "blood", "heart", "ash", "rags", "skull", "weapon", "bones" };
        public bool animationTestMode;
        
        private List<UIUnit> unitsForBattle;
        private List<EnemyUnit> enemyUnitsForBattle;
        private Dictionary<string, List<string>> learnedSkills;
        public List<Item> itemsFromBattle;

        /// <summary>
        /// Both stay -1 until LoadPlayer or NewPlayer sets them.
        /// </summary>
        public int currentItarusMana = -1;
        public int maximumItarusMana = -1;

        public static GLOBAL Instance { get; private set; }

        private List<string> eventsSidChecked = new List<string>();

        /// <summary>
        /// When a second copy appears, for example because a scene holding one is loaded again,
        /// that copy destroys itself and the first Instance remains.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(Instance);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Writes a text tree of each event whose status is not NotMain, shown with its localized
        /// texts. The visited list is cleared before and after the walk, so an event reached
        /// through an earlier root prints as empty under the later one.
        /// </summary>
        private void EventLocDump()
        {
            eventsSidChecked = new List<string>();
            var list = Configs.ListEvents().Where(wv => wv.status != MapEventConfig.MapEventStatus.NotMain).ToList();
            
            string fileText = string.Empty;
            foreach (var l in list)
            {
                fileText += GetEventLocDesc(l.sid, 0);
                fileText += "\n*-------------------------------------------------*\n";
            }

            // A relative path, so the file goes to the process's working directory.
            File.WriteAllText("eventsLocDump.txt", fileText);
            eventsSidChecked = new List<string>();
        }

        /// <summary>
        /// Returns one indented line for the event, followed by one block per non-null option. Each
        /// event id is printed only once per walk: on a repeat visit, even from another root, the
        /// method returns an empty string. That also stops cycles, and depth 100 throws as a
        /// further guard.
        /// </summary>
        private string GetEventLocDesc(string eventSid, int level)
        {
            if (eventsSidChecked.Contains(eventSid))
            {
                return string.Empty;
            }
            eventsSidChecked.Add(eventSid);
            if (level >= 100)
                throw new global::System.Exception();

            var e = Configs.MapEvent(eventSid);
            var retText = string.Empty;
            // Adds two spaces per level, so level 3 gives six spaces before the arrow.
            for (int i=0; i<level; i++)
            {
                retText += "  ";
            }

            if (e == null)
            {
                return retText + @" -> NULL EVENT!" + "\n";
            }

            retText += "-> " + e.sid + "[" + Garvador.System.LocKit.Get(e.text).text + "]\n";
            for (int i=0; i<e.options.Count; i++)
            {
                if (e.options[i] != null)
                {
                    retText += GetEventLocOptionDesc(e.options[i], e.subEvents, level + 1, e.action, e.actionParam);
                }
            }
            return retText;
        }

        /// <summary>
        /// Option texts are looked up under the option's text key with the suffixes _options and
        /// _reward. Any parse or index error in the parameters propagates out of this method.
        /// </summary>
        private string GetEventLocOptionDesc(MapEventOption opt, List<string> subevents, int level, List<string> acts, List<string> actsParams)
        {
            string retText = string.Empty;
            for (int i = 0; i < level; i++)
            {
                retText += "  ";
            }
            retText += "-> " + Garvador.System.LocKit.Get(opt.text + "_options").text + "[" + Garvador.System.LocKit.Get(opt.text + "_reward").text + "]";
            if (opt.action == "openSub")
            {
                retText += "\n" + GetEventLocDesc(subevents[int.Parse(opt.actionParam)], level + 1);
            }
            else if (opt.action == "chooseOne")
            {
                retText += "chooseOne";
                // The parameter holds pairs of subevent index and percent. For example "0/70.2/30"
                // splits into 0, 70, 2 and 30, which prints subevent 0 at 70% and then subevent 2
                // at 30%.
                var parParams = opt.actionParam.Split('.', '/');
                for (int i = 0; i < parParams.Length; i += 2)
                {
                    retText += "\n" + parParams[i + 1] + "%\n" + GetEventLocDesc(subevents[int.Parse(parParams[i])], level + 1);
                }
            }
            else if (opt.action == "startBattle")
            {
                // The battle outcome comes from the event's own action list and not from the
                // option. The battleResult action's parameter has the form win/lose, where both
                // parts are indices into subevents.
                var indexAct = acts.FindIndex(tr => tr == "battleResult");
                var battParams = actsParams[indexAct].Split('/');
                retText += "startBattle: \n" + "Win:\n" + GetEventLocDesc(subevents[int.Parse(battParams[0])], level + 1) + "Loose:\n" + GetEventLocDesc(subevents[int.Parse(battParams[1])], level + 1) + "\n";
            }
            retText += "\n";
            return retText;
        }

        /// <summary>
        /// Has the same traversal as EventLocDump but prints action names and parameters instead of
        /// localized text. It uses the shared visited list without clearing it first.
        /// </summary>
        private void EventsDump()
        {
            var list = Configs.ListEvents().Where(wv => wv.status != MapEventConfig.MapEventStatus.NotMain).ToList();
            string fileText = string.Empty;
            foreach (var l in list)
            {
                fileText += GetEventDesc(l.sid, 0);
                fileText += "\n*-------------------------------------------------*\n";
            }

            File.WriteAllText("eventsDump.txt", fileText);
        }

        private string GetEventDesc(string eventSid, int level)
        {
            if (eventsSidChecked.Contains(eventSid))
            {
                return string.Empty;
            }
            eventsSidChecked.Add(eventSid);
            if (level >= 100)
                throw new global::System.Exception();

            var e = Configs.MapEvent(eventSid);
            var retText = string.Empty;
            for (int i = 0; i < level; i++)
            {
                retText += "  ";
            }

            if (e == null)
            {
                return retText + @" -> NULL EVENT!" + "\n";
            }

            // The bracket holds the event's own actions, and any subevents they open are printed
            // inside it.
            retText += "-> " + e.sid + "[" + GetEventActionDesc(e.action, e.actionParam, level, e.subEvents) + "]\n";
            for (int i = 0; i < e.options.Count; i++)
            {
                if (e.options[i] != null)
                {
                    retText += GetEventOptionDesc(e.options[i], e.subEvents, level + 1, e.action, e.actionParam);
                }
            }
            return retText;
        }

        /// <summary>
        /// Formats one option with its action, any condition and its subevents. In the openSub and
        /// chooseOne branches, parse and index failures are caught and logged, so output up to the
        /// failure is kept and the dump continues.
        /// </summary>
        private string GetEventOptionDesc(MapEventOption opt, List<string> subevents, int level, List<string> acts, List<string> actsParams)
        {
            string retText = string.Empty;
            for (int i = 0; i < level; i++)
            {
                retText += "  ";
            }
            retText += "->";

            if (opt.action == "openSub")
            {
                retText += "openSub";
                if (!ArrayUtils.IsNullOrEmpty(opt.condition))
                {
                    retText += " IF " + opt.condition + " " + opt.conditionParam;
                }
                try
                {
                    retText += "\n" + GetEventDesc(subevents[int.Parse(opt.actionParam)], level + 1);
                }
                catch
                {
                    Debug.Log("Problem with: " + string.Concat(subevents) + " index: " + opt.actionParam);
                }
            }
            else if (opt.action == "chooseOne")
            {

                retText += "chooseOne";
                if (!ArrayUtils.IsNullOrEmpty(opt.condition))
                {
                    retText += " IF " + opt.condition + " " + opt.conditionParam;
                }
                try
                {
                    var parParams = opt.actionParam.Split('.', '/');
                    for (int i = 0; i < parParams.Length; i += 2)
                    {
                        // An odd count of pieces makes i + 1 go past the array end. The catch then
                        // logs the failure, and the pairs before it stay in the output.
                        retText += "\n" + parParams[i + 1] + "%\n" + GetEventDesc(subevents[int.Parse(parParams[i])], level + 1);
                    }
                }
                catch
                {
                    Debug.Log("fail on event: " + opt.text);
                }
            }
            else if (opt.action == "startBattle")
            {
                var indexAct = acts.FindIndex(tr => tr == "battleResult");
                var battParams = actsParams[indexAct].Split('/');
                retText += "startBattle: \n" + "Win:\n" + GetEventDesc(subevents[int.Parse(battParams[0])], level + 1) + "Loose:\n" + GetEventDesc(subevents[int.Parse(battParams[1])], level + 1) + "\n;";
            }
            else
            {
                retText += opt.action + " " + opt.actionParam;
                if (!ArrayUtils.IsNullOrEmpty(opt.condition))
                {
                    retText += " IF " + opt.condition + " " + opt.conditionParam;
                }
                retText += "; ";
            }

            retText += "\n";
            return retText;
        }

        /// <summary>
        /// Each plain action is written as "name param; ". The last two characters are then
        /// dropped, which removes the trailing "; " when the final action is a plain one. Strings
        /// of two characters or fewer are returned unchanged.
        /// </summary>
        private string GetEventActionDesc(List<string> acts, List<string> _params, int level, List<string> subevents)
        {
            string retText = string.Empty;
            for (int i = 0; i < acts.Count; i++)
            {
                if (acts[i] == "chooseOne")
                {
                    retText += "chooseOne";
                    try
                    {
                        var parParams = _params[i].Split('.', '/');
                        for (int j = 0; j < parParams.Length; j += 2)
                        {
                            retText += "\n" + parParams[j + 1] + "%\n" + GetEventDesc(subevents[int.Parse(parParams[j])], level + 1);
                        }
                    }
                    catch
                    {
                        Debug.Log("fail on event: ");
                    }
                }
                else if (acts[i] == "openSub")
                {
                    retText += "openSub";
                    try
                    {
                        retText += "\n" + GetEventDesc(subevents[int.Parse(_params[i])], level + 1);
                    }
                    catch
                    {
                        Debug.Log("Problem with: " + string.Concat(subevents) + " index: " + _params[i]);
                    }
                }
                else
                {
                    retText += acts[i] + " " + _params[i] + "; ";
                }
            }
            return retText.Length <= 2 ? retText : retText.Substring(0, retText.Length - 2);
        }

        /// <summary>
        /// Clamps the total to 0..maximum, so with 90 of 100, adding 20 gives 100 and adding -120
        /// gives 0. The game menu label is updated only when that menu exists.
        /// </summary>
        public void AddMana(int count = 20)
        {
            currentItarusMana = Mathf.Clamp(currentItarusMana + count, 0, maximumItarusMana);
            var gmui = Iratus.GameMenu.GameMenuUIController.me;
            if(gmui != null)
            {
                gmui.mana.text = currentItarusMana + "/" + maximumItarusMana; 
            }
        }

        /// <summary>
        /// The callback runs after the given number of seconds of scaled time, so a time scale of 0
        /// delays it indefinitely. The coroutine runs on Instance, so Instance must already be set.
        /// </summary>
        public static void Invoke(global::System.Action callback, float time)
        {
            Instance.StartCoroutine(InvokeCall(callback, time));
        }

        private static IEnumerator InvokeCall(global::System.Action callback, float time)
        {
            yield return new WaitForSeconds(time);
            callback();
        }

        public List<UIUnit> UnitsForBattle
        {
            get
            {
                return unitsForBattle;
            }

            // Stores a copy of the incoming list, so later changes to the caller's list do not
            // reach it. A null value throws. The getter returns the stored list itself.
            set
            {
                unitsForBattle = new List<UIUnit>(value);
            }
        }

        public List<EnemyUnit> EnemyUnitsForBattle
        {
            get
            {
                return enemyUnitsForBattle;
            }

            set
            {
                enemyUnitsForBattle = new List<EnemyUnit>(value);
            }
        }

        /// <summary>
        /// Returns null when nothing has been learned yet or the type has no entry. Otherwise it
        /// returns the stored list itself, not a copy.
        /// </summary>
        public List<string> GetLearnedSkills(string type)
        {
            return learnedSkills != null && learnedSkills.ContainsKey(type) ? learnedSkills[type] : null;
        }

        /// <summary>
        /// Builds the dictionary and the per-type list on first use. The same sid can be added
        /// twice.
        /// </summary>
        public void AddLearnedSkill(string type, string sid)
        {
            if (learnedSkills == null)
            {
                learnedSkills = new Dictionary<string, List<string>>();
            }
            if(!learnedSkills.ContainsKey(type))
            {
                learnedSkills.Add(type, new List<string>());
            }
            learnedSkills[type].Add(sid);
        }

        /// <summary>
        /// The debug hotkeys are attached only when cheats are active. They are removed when the
        /// battle scene loads and put back when it unloads. CACheatCode calls it again when the cheats turn on.
        /// </summary>
        public void Start()
        {
            if (CACheatCode.cheatActived)
            {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += TestOnLoadScene;
                UnityEngine.SceneManagement.SceneManager.sceneUnloaded += TestOnUnloadScene;
                RegisterEvents();
            }
        }

        /// <summary>
        /// Runs after a battle unloads and binds the debug keys again that TestOnLoadScene removed.
        /// </summary>
        private void TestOnUnloadScene(UnityEngine.SceneManagement.Scene arg0)
        {
            if(arg0.name == "battle")
            {
                RegisterEvents();
            }
        }

        private void RegisterEvents()
        {
            InputHandler.Instance.RegisterEvent(KeyCode.F1, OpenEncicopedy, true);
            InputHandler.Instance.RegisterEvent(KeyCode.F5, LoadBattleTest, true);
            InputHandler.Instance.RegisterEvent(KeyCode.F7, LoadDifficultyEditor, true);
            InputHandler.Instance.RegisterEvent(KeyCode.F2, LoadAnimTest, true);
            InputHandler.Instance.RegisterEvent(KeyCode.F4, LoadMapEditor, true);
            InputHandler.Instance.RegisterEvent(KeyCode.F3, LoadSquadEditor, true);
            InputHandler.Instance.RegisterEvent(KeyCode.F12, LoadEventEditor, true);
        }

        private void OpenEncicopedy()
        {
            CAUiEncyclopedia.me.Show();
        }

        private void LoadSquadEditor()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("squadEditor");
        }
        private void LoadEventEditor()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("eventsEditor");
        }

        /// <summary>
        /// Removes each debug binding that RegisterEvents adds, using the same key and handler, so
        /// the keys do nothing during battle.
        /// </summary>
        private void TestOnLoadScene(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode arg1)
        {
            if(arg0.name == "battle")
            {
                InputHandler.Instance.UnregisterEvent(KeyCode.F1, OpenEncicopedy, true, true);
                InputHandler.Instance.UnregisterEvent(KeyCode.F5, LoadBattleTest, true, true);
                InputHandler.Instance.UnregisterEvent(KeyCode.F7, LoadDifficultyEditor, true, true);
                InputHandler.Instance.UnregisterEvent(KeyCode.F2, LoadAnimTest, true, true);
                InputHandler.Instance.UnregisterEvent(KeyCode.F4, LoadMapEditor, true, true);
                InputHandler.Instance.UnregisterEvent(KeyCode.F3, LoadSquadEditor, true, true);
                InputHandler.Instance.UnregisterEvent(KeyCode.F12, LoadEventEditor, true, true);
            }
        }

        private void LoadDifficultyEditor()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("difficultyEditor");
        }

        private void LoadBattleTest()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("battleTester");
        }

        private void LoadAnimTest()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("animTester");
        }

        private void LoadMapEditor()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("mapEditor");
        }

        public void LoadPlayer(string fullPath)
        {
            GameData.Instance().savePath = fullPath + "/";
            GameData.Instance().Load();
            // A stored maximum of zero or less counts as no mana data, and both values then
            // default to 100.
            if (GameData.Instance().data.maximumManaIratus > 0)
            {
                currentItarusMana = GameData.Instance().data.manaItarus;
                maximumItarusMana = GameData.Instance().data.maximumManaIratus;
            }
            else
            {
                currentItarusMana = 100;
                maximumItarusMana = 100;
            }
        }

        public void NewPlayer(string fullPath, SaveData.GameDifficulty difficulty, SaveData.GameType gameType)
        {
            GameData.Instance().savePath = fullPath + "/";      
            // Whether the starting party is generated comes from the saved settings, not from a
            // parameter.
            GameData.Instance().InitNewPlayerSave(difficulty, gameType, SettingsData.Load().generateParty);
            currentItarusMana = 100;
            maximumItarusMana = 100;          
        }

        /// <summary>
        /// Maps indexes 0 to 5 to unit type ids, and any other index gives an empty string.
        /// </summary>
        public string GetSID(int index)
        {
            switch (index)
            {
                case 0:
                    return "dark_knight";
                case 1:
                    return "banshee";
                case 2:
                    return "skeleton";
                case 3:
                    return "lich";
                case 4:
                    return "zombie";
                case 5:
                    return "mummy";
                default:
                    return string.Empty;
            }
        }

        void LateUpdate()
        {
            SoundManager.LateProcess();
        }

        /// <summary>
        /// Sound and input are processed here every frame, so both depend on this object being
        /// alive. Keypad2 and Keypad3 change the scale by 0.05 on each frame the key is held, which
        /// makes the rate of change depend on frame rate.
        /// </summary>
        void Update()
        {
            SoundManager.Process();
            InputHandler.Instance.Tick();
            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                Time.timeScale = 1f;
                lastTimeScale = 1f;
            }
            else if (Input.GetKey(KeyCode.Keypad2))
            {
                lastTimeScale += 0.05f;
                Time.timeScale = lastTimeScale;
            }
            else if (Input.GetKey(KeyCode.Keypad3))
            {
                // The stored value can fall below zero while the applied scale stops at its last
                // non-negative value. For example, from 0.02 one more step gives -0.03,
                // Time.timeScale stays 0.02, and Keypad2 must then climb back up from -0.03.
                lastTimeScale -= 0.05f;
                if(lastTimeScale >= 0)
                {
                    Time.timeScale = lastTimeScale;
                }
            }
        }
        float lastTimeScale = 1f;

        /// <summary>
        /// Fills empty or sid-less slots of the saved roster with new vampire units, one for each
        /// element of vampires, scanning from slot 0. For example, with two vampires and slots A,
        /// empty, B, empty, empty, slots 1 and 3 are filled. The items are then appended to the
        /// saved item list and the save is written.
        /// </summary>
        public void BattleItemsDump(List<UIUnit> units, List<Item> items, int[] vampires)
        {
            UIUnit[] myUnits = GameData.Instance().data.allUnits;           
            for (int i = 0, j = 0; i < myUnits.Length && j < vampires.Length; i++)
            {
                if(myUnits[i] == null || string.IsNullOrEmpty(myUnits[i].sid))
                {
                    var u = UIUnit.CreateUnit("vampire", false, false);
                    myUnits[i] = u;
                    j++;
                }
            }

            GameData.Instance().data.allUnits = myUnits;
            var allItems = GameData.Instance().data.allItems;
            Debug.Log("push inum items to global = " + items.Count); 
            foreach(var i in items)
            {
                allItems.Add(i);
            }
           
            GameData.Instance().Save("GetBattleRewards");
        }

        /// <summary>
        /// Writes a CSV file to the data folder: a header line first, then one line for each buff
        /// config, encoded as UTF-8.
        /// </summary>
        public void BuffsDump()
        {
            string data = BuffConfig.GetDumpHeader() + "\n";
            foreach(var m in Configs.ListBuffs())
            {
                data += m.GetDump() + "\n";
            }

            File.WriteAllText(Application.dataPath + "/buffsDump.csv", data, global::System.Text.Encoding.UTF8);
            Debug.LogWarning("BuffsDump in " + Application.dataPath + "/buffsDump.csv");
        }

        /// <summary>
        /// Copies the mana pair into the save before writing it, so LoadPlayer can restore the pair
        /// next session.
        /// </summary>
        void OnApplicationQuit()
        {
            GameData.Instance().data.maximumManaIratus = maximumItarusMana;
            GameData.Instance().data.manaItarus = currentItarusMana;
            GameData.Instance().Save("ExitFromGame");
        }

        public void BattleStart()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("battle");
        }
    }
}
