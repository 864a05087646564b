/*
 * Runs an in-game editor for battle squads of the current difficulty. It lists the loaded battles
 * as buttons grouped by type, level and difficulty, and edits one working copy through toggles,
 * input fields and enemy dropdowns. Init reloads the difficulty's configs and rebuilds the list
 * and the dropdown options, and it must run before ChooseSquad, which reads the units index that
 * Init fills. Every widget change sets isDirty, and ShowAcception uses that flag to offer a save
 * before the working copy is replaced. OnSave writes all battles back to the difficulty's
 * mapBattles.json, and InitBattle saves and then starts a test battle with the edited enemies.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Garvador;
using static Garvador.SaveData;

public class SquadEditor : MonoBehaviour
{
    /// <summary>
    /// Chooses which difficulty's configs are loaded and which folder SaveConfig writes to; it is
    /// set only through SetDifficulty.
    /// </summary>
    GameDifficulty currentDifficulty;

    public Button buttonPrefab;
    public Transform placePrefab;
    public Text lablePrefab;
    public Transform squadList;
    public Dropdown[] dropdowns;
    [Space]
    public Toggle isBossType;
    public Toggle isEliteType;
    public Toggle isEventType;
    public Toggle isNormalType;
    [Space]
    public Toggle isBossIcon;
    public Toggle isEliteIcon;
    public Toggle isNormalIcon;
    public InputField difficulty;
    public InputField squadLevel;
    public InputField squadSid;
    public Button saveButton;

    public Button removeButton;
    public Button toBattleButton;

    public GameObject assetionWindow;
    public Button okButton;
    public Button cancelButton;
    public Button newButton;

    public Button exitButton;

    /// <summary>
    /// Maps a raw enemy sid to its option index, which is the same in every dropdown; index 0 is
    /// the empty option.
    /// </summary>
    Dictionary<string,int> units;

    /// <summary>
    /// The working copy being edited, padded to four enemy slots by ChooseSquad.
    /// </summary>
    BattleConfig currentConfig;
    /// <summary>
    /// Set by the widget and dropdown listeners, and cleared only after a load or a successful
    /// save.
    /// </summary>
    bool isDirty = false;

    void Start()
    {
        InputHandler.Instance.RegisterEvent(KeyCode.Escape, () =>
        {
            EscMenuController.MenuOpen();
        }, false);
        saveButton.onClick.AddListener(OnSave);
        removeButton.onClick.AddListener(OnRemove);
        toBattleButton.onClick.AddListener(InitBattle);
        newButton.onClick.AddListener(CreateNew);
        exitButton.onClick.AddListener(OnExit);

        // ChooseSquad sets these widgets itself, so it clears the flag afterwards.
        difficulty.onValueChanged.AddListener((string s) => { isDirty = true; });
        squadSid.onValueChanged.AddListener((string s) => { isDirty = true; });
        squadLevel.onValueChanged.AddListener((string s) => { isDirty = true; });

        isBossType.onValueChanged.AddListener((bool s) => { isDirty = true; });
        isEliteType.onValueChanged.AddListener((bool s) => { isDirty = true; });
        isEventType.onValueChanged.AddListener((bool s) => { isDirty = true; });
        isNormalType.onValueChanged.AddListener((bool s) => { isDirty = true; });

        isBossIcon.onValueChanged.AddListener((bool s) => { isDirty = true; });
        isEliteIcon.onValueChanged.AddListener((bool s) => { isDirty = true; });
        isNormalIcon.onValueChanged.AddListener((bool s) => { isDirty = true; });

        InputFieldValidator.StartValidate(squadSid);

        // At startup nothing is dirty, so difficulty 1 loads at once and Init fills the dropdowns
        // and units before CreateNew loads a blank squad.
        this.SetDifficulty(1);
        CreateNew();
    }

    public void SetDifficulty(int difficulty)
    {
        // The difficulty is switched after saving, so a pending save is written to the current
        // difficulty's file.
        ShowAcception(string.Empty, () => {
            if (isDirty)
            {
                OnSave(); 
            }
            currentDifficulty = (GameDifficulty)difficulty;
            Init();
        });
    }

    /// <summary>
    /// Loads the empty sid through the unsaved-changes check; if Configs.Battle finds no battle for
    /// it, ChooseSquad builds a blank four-slot config.
    /// </summary>
    void CreateNew()
    {
        ShowAcception(string.Empty);
    }

    void Init()
    {
        // The old entries are cleared first so the rebuild doesn't duplicate them.
        Release();
        Configs.Instance().LoadDifDependedConfigs(currentDifficulty, true);
        InitButtons();
        InitDropdowns();
    }

    void Release()
    {
        // The button prefab sits under squadList and is kept as the template; Unity defers Destroy
        // to the end of the frame, so the indexes don't shift during this loop.
        for (int i = 0; i < squadList.childCount; i++)
        {
            if (squadList.GetChild(i).gameObject != buttonPrefab.gameObject)
            {
                Destroy(squadList.GetChild(i).gameObject);
            }
        }
    }

    void InitButtons()
    {
        // The template is switched on so that its clones start active.
        buttonPrefab.gameObject.SetActive(true);
        var allBattles = Configs.ListBattles().ToList();
        var bosses = new List<BattleConfig>();
        var events = new List<BattleConfig>();
        var elits = new List<BattleConfig>();
        // Moves boss, elite and event battles into their own lists and leaves the rest in
        // allBattles. i advances only when the item stays, because RemoveAt shifts the next item
        // into slot i. For example, [Boss, Normal] removes Boss at 0, then keeps Normal at 0 and
        // stops with i at 1.
        for (int i = 0; allBattles.Count > i;)
        {
            var _battle = allBattles[i];

            if (_battle.type == BattleConfig.BattleType.Boss)
            {
                bosses.Add(_battle);
            }
            else if (_battle.type == BattleConfig.BattleType.Elite)
            {
                elits.Add(_battle);
            }
            else if (_battle.type == BattleConfig.BattleType.Event)
            {
                events.Add(_battle);
            }
            else
            {
                i++;
                continue;
            }

            allBattles.RemoveAt(i);
        }

        // The remaining battles are grouped by level and shown in ascending order, each group
        // titled "Level N".
        var normal = allBattles.GroupBy(s => s.level).ToList();
        normal.Sort((s1, s2) => s1.Key - s2.Key);

        foreach (var _group in normal)
        {
            InstantiateButtons(_group, "Level " + _group.Key);
        }

        Instantiate(lablePrefab, squadList).text = "Bosses";
        // GroupBy keeps the sorted order, so the level rows come out ascending; these sections get
        // no per-level titles and are not split by difficulty.
        bosses.Sort((s1, s2) => s1.level - s2.level);
        foreach (var _group in bosses.GroupBy(s => s.level))
        {
            InstantiateButtons(_group);
        }

        Instantiate(lablePrefab, squadList).text = "Events";
        events.Sort((s1, s2) => s1.level - s2.level);
        foreach (var _group in events.GroupBy(s => s.level))
        {
            InstantiateButtons(_group);
        }

        Instantiate(lablePrefab, squadList).text = "Elite";
        elits.Sort((s1, s2) => s1.level - s2.level);
        foreach (var _group in elits.GroupBy(s => s.level))
        {
            InstantiateButtons(_group);
        }
    }

    /// <summary>
    /// Writes a title, then one row per difficulty in ascending order, so a level that holds
    /// difficulties 2 and 1 shows the row for 1 first.
    /// </summary>
    void InstantiateButtons(IGrouping<int,BattleConfig> group, string _lable)
    {
        var title = Instantiate(lablePrefab, squadList);
        title.text = _lable;

        var difButtons = group.GroupBy(s => s.difficulty).ToList();
        difButtons.Sort((s1, s2) => s1.Key - s2.Key);
        foreach (var _dif in difButtons)
        {
            InstantiateButtons(_dif);
        }
    }
    /// <summary>
    /// One placeholder row holds a button for each battle in the group.
    /// </summary>
    void InstantiateButtons(IGrouping<int, BattleConfig> group)
    {
        var placeholder = Instantiate(placePrefab, squadList);
        foreach (var _battle in group)
        {
            InstantiateButton(placeholder, _battle.sid);
        }
    }

    void InstantiateButton(Transform parent, string confSid)
    {
        var button = Instantiate(buttonPrefab, parent);
        button.GetComponentInChildren<Text>().text = confSid;
        // Each button goes through the unsaved-changes check before it loads its sid.
        button.onClick.AddListener(() =>
        {
            ShowAcception(confSid);
        });
    }

    void InitDropdowns()
    {
        // The options are the sids of the enemy units, with an empty first option that stands for
        // a free slot.
        var options = Configs.GetUnitList().FindAll(unit => unit.enemy).Select(unit => new Dropdown.OptionData(unit.sid)).ToList();
        options.Insert(0, new Dropdown.OptionData(string.Empty));
        units = new Dictionary<string, int>();
        // Each label gets markers from the unit's balance: a green arrow if an ability has a
        // casterBack mechanic, a red one for casterForward, an orange XX for neither, and then
        // Boss and Elite tags. For example, a sid ghoul with a casterBack mechanic shows as "ghoul
        // <color=green>-></color>".
        for (int i = 0; i < options.Count; i++)
        {
            var text = options[i].text;

            var balance = Configs.UnitBalance(options[i].text);
            bool left = false;
            bool right = false;
            if (balance != null)
            {
                for (int j = 0; j < balance.abilities.Length; j++)
                {
                    if (!left)
                    {
                        if (!ArrayUtils.IsNullOrEmpty(balance.abilities[j].mechanics.FirstOrDefault(m => m.Contains("casterBack"))))
                        {
                            text += " <color=green>-></color>";
                            left = true;
                        }
                    }

                    if (!right)
                    {
                        if (!ArrayUtils.IsNullOrEmpty(balance.abilities[j].mechanics.FirstOrDefault(m => m.Contains("casterForward"))))
                        {
                            text += " <color=red><-</color>";
                            right = true;
                        }
                    }
                }

                if ((!left) && (!right))
                {
                    text += " <color=orange>XX</color>";
                }

                if (balance.boss)
                {
                    text += " <color=blue>Boss</color>";
                }
                if (balance.elite)
                {
                    text += " <color=cyan>Elite</color>";
                }
            }

            // The raw sid is indexed before the label is decorated, so ChooseSquad can look up a
            // stored sid.
            units.Add(options[i].text, i);
            options[i].text = text;
        }

        for (int i = 0; i < dropdowns.Length; i++)
        {
            // pos copies i so that each listener keeps its own slot index instead of the loop's
            // final value.
            int pos = i;
            dropdowns[i].ClearOptions();
            dropdowns[i].AddOptions(options);
            dropdowns[i].onValueChanged.AddListener((int s) => OnChangeDropdownValue(pos, dropdowns[pos].options[dropdowns[pos].value].text));
        }
    }

    void OnChangeDropdownValue(int unitPos, string sid)
    {
        // Dropdown changes made before any squad is loaded are ignored.
        if (currentConfig != null)
        {
            // Strips the markup that InitDropdowns added by cutting at the first '<' and trimming
            // trailing spaces: "ghoul <color=green>->…" gives "ghoul", and the empty option gives
            // an empty string.
            currentConfig.enemies[unitPos] = sid.Split(new [] { '<' }, 2)[0].TrimEnd();
            isDirty = true;
        }
    }

    void ChooseSquad(string sid)
    {
        // Edits go to a clone rather than to the config that Configs.Battle returned.
        currentConfig = Configs.Battle(sid);
        if (currentConfig == null)
        {
            // An unknown sid starts a blank config with four empty enemy slots.
            currentConfig = new BattleConfig()
            {
                enemies = new string[4]
            };
        }
        else
        {
            currentConfig = currentConfig.Clone();
        }

        squadSid.text = sid;
        isBossType.isOn = currentConfig.type == BattleConfig.BattleType.Boss;
        isEliteType.isOn = currentConfig.type == BattleConfig.BattleType.Elite;
        isEventType.isOn = currentConfig.type == BattleConfig.BattleType.Event;
        isNormalType.isOn = currentConfig.type == BattleConfig.BattleType.Normal;

        isBossIcon.isOn = currentConfig.icon == BattleConfig.BattleType.Boss;
        isEliteIcon.isOn = currentConfig.icon == BattleConfig.BattleType.Elite;
        isNormalIcon.isOn = currentConfig.icon == BattleConfig.BattleType.Normal;

        squadLevel.text = currentConfig.level.ToString();
        difficulty.text = currentConfig.difficulty.ToString(); 

        // Saved configs drop their empty slots, so the array is padded back to four; the loop
        // below expects at most four dropdowns.
        Array.Resize(ref currentConfig.enemies, 4);

        for (int i = 0; i < dropdowns.Length; i++)
        {
            if (!string.IsNullOrEmpty(currentConfig.enemies[i]))
            {
                // Setting value fires the dropdown listener, which writes the same sid back and
                // marks the squad dirty; an enemy sid that is missing from units throws here.
                dropdowns[i].value = units[currentConfig.enemies[i]];
            }
            else
            {
                dropdowns[i].value = 0;
            }
        }
        // This is cleared last because the widget updates above all set the flag.
        isDirty = false;
    }

    /// <summary>
    /// With no unsaved changes this switches to newSid or runs onOk at once; otherwise it shows the
    /// confirm window, where Cancel discards edits, loads newSid and runs onOk.
    /// </summary>
    void ShowAcception(string newSid, UnityAction onOk = null)
    {
        if (!isDirty)
        {
            if (onOk == null)
            {
                ChooseSquad(newSid);
            }
            else
            {
                onOk();
            }
        }
        else
        {
            assetionWindow.SetActive(true);
            // Old handlers are removed so that only this prompt's choice runs.
            okButton.onClick.RemoveAllListeners();
            cancelButton.onClick.RemoveAllListeners();
            if (onOk == null)
            {
                // Ok saves the edits, if they pass Validate, before it loads newSid.
                okButton.onClick.AddListener(() =>
                {
                    OnSave();
                    ChooseSquad(newSid);
                    assetionWindow.SetActive(false);
                });
            }
            else
            {
                okButton.onClick.AddListener(() =>
                {
                    onOk();
                    assetionWindow.SetActive(false);
                });
            }

            cancelButton.onClick.AddListener(() =>
            {
                ChooseSquad(newSid);
                if (onOk != null)
                {
                    onOk();
                }
                assetionWindow.SetActive(false);
            });
        }
    }

    void OnSave()
    {
        // The sid is copied first because Validate checks it.
        currentConfig.sid = squadSid.text;

        if (Validate())
        {
            // The type takes the first checked toggle in the order Normal, Boss, Elite and falls
            // back to Event; the icon checks Normal, then Elite, and falls back to Boss.
            currentConfig.type = isNormalType.isOn ? BattleConfig.BattleType.Normal : isBossType.isOn ? BattleConfig.BattleType.Boss : isEliteType.isOn ? BattleConfig.BattleType.Elite : BattleConfig.BattleType.Event;
            currentConfig.icon = isNormalIcon.isOn ? BattleConfig.BattleType.Normal : isEliteIcon.isOn ? BattleConfig.BattleType.Elite : BattleConfig.BattleType.Boss;
            // int.Parse throws on an empty or non-numeric level or difficulty field.
            currentConfig.level = int.Parse(squadLevel.text);
            currentConfig.difficulty = int.Parse(difficulty.text);
            var savedConfig = currentConfig.Clone();
            // The stored copy drops empty slots, while the working copy keeps four slots for the
            // dropdowns.
            savedConfig.enemies = currentConfig.enemies.Where(str => !string.IsNullOrEmpty(str)).ToArray();

            var allBattles = Configs.ListBattles();
            // A battle with the same sid is replaced, so changing the sid adds a new battle and
            // keeps the old one.
            var existBattle = allBattles.Find(c => c.sid == currentConfig.sid);

            if (existBattle != null)
            {
                allBattles.Remove(existBattle);
            }

            allBattles.Add(savedConfig);

            SaveConfig(allBattles.ToArray());

            // Rebuilds the list from the reloaded configs so that a new battle shows up.
            Init();

            isDirty = false;
        }
    }

    void SaveConfig(BattleConfig[] battles)
    {
        var json = new JsonData() { battleConfigs = battles };

        // Writes the whole battle array of the current difficulty into the folder named by the
        // difficulty's ToString.
        File.WriteAllText(Application.streamingAssetsPath + "/DB/difficulties/" + currentDifficulty.ToString() + "/mapBattles.json", JsonUtility.ToJson(json));
    }

    void OnExit()
    {
        // Ok saves and then leaves; Cancel leaves without saving.
        if (isDirty)
        {
            assetionWindow.SetActive(true);
            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() =>
            {
                OnSave();
                SceneManager.LoadScene("LoadingMenu");
            });
            cancelButton.onClick.AddListener(() =>
            {
                SceneManager.LoadScene("LoadingMenu");
            });
        }
        else
        {
            SceneManager.LoadScene("LoadingMenu");
        }
    }

    void OnRemove()
    {
        if (currentConfig != null)
        {
            var allBattles = Configs.ListBattles();
            // The file is rewritten only when a battle with this sid was found.
            if (allBattles.RemoveAll(c => c.sid == currentConfig.sid) > 0)
            {
                SaveConfig(allBattles.ToArray());
            }

            // After the list is rebuilt, a blank squad is offered; if there are unsaved edits,
            // CreateNew prompts first.
            Init();
            CreateNew();
        }
    }

    void InitBattle()
    {
        // Saving first makes the file match the test battle when Validate passes.
        OnSave();
        GameData.Instance().data.fromGLOBAL = false;
        // The test battle uses the edited enemy array, without its empty slots, even if Validate
        // failed and nothing was saved.
        GameData.Instance().data.partyUnitsEnemy = currentConfig.enemies.Where(str => !string.IsNullOrEmpty(str)).ToArray();

        // The player side is always this fixed party of four.
        GameData.Instance().data.partyUnitsPlayer = new string[] {
            "banshee",
            "vampire",
            "skeleton",
            "zombie"
        };

        SceneManager.LoadScene("battle");
    }

    bool Validate()
    {
        // A squad can be saved only with a loaded config, a non-empty sid and at least one
        // non-empty enemy slot.
        return currentConfig != null && currentConfig.enemies != null && !string.IsNullOrEmpty(currentConfig.sid) && currentConfig.enemies.Any(unit => !string.IsNullOrEmpty(unit));
    }
}
