/*
 * Edits the drop and resurrection settings of one game difficulty through UI sliders and writes
 * them back as JSON. InitSliders ties every slider to a field of the shared DropConfig, so moving
 * a slider updates the config at once and marks the editor dirty. Init and InitFloorDependedPart
 * push stored values into the sliders with ForceSetValue, which runs those same listeners. Floor
 * sliders read and write the chanceByLevel entry picked by floorNumber, while the rest edit
 * config-wide fields. Switching difficulty goes through TrySave so unsaved edits can be written
 * before the config is replaced, and SaveConfig serialises the whole config to that difficulty's
 * drop.json.
 */
using Garvador;
using static Garvador.SaveData;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

public class DifficultyEditor : MonoBehaviour
{
    /// <summary>
    /// Floor-dependent slider: its value lives in config.chanceByLevel[floorNumber] and is reloaded
    /// whenever the floor changes.
    /// </summary>
    public Slider dropChance;
    public Slider itemDropChance;
    /// <summary>
    /// The four quality sliders share a fixed budget: a change to uncommon, rare or legendary is
    /// taken from or given back to common, so the sum of the four stored chances stays the same
    /// whenever a change is accepted.
    /// </summary>
    public Slider common;
    public Slider uncommon;
    public Slider rare;
    public Slider legendary;

    public Slider dropChanceSpec;
    public Slider minRareSpec;
    public Slider maxRareSpec;

    /// <summary>
    /// Config-wide sliders, not tied to any floor; Init loads them once per difficulty.
    /// </summary>
    public Slider dropChanceVampire;
    public Slider banTrash;
    public Slider banOp;
    public Slider greenMax;
    public Slider blueMax;


    public Slider manaRessurection;
    /// <summary>
    /// Shown as a percentage: Init loads the stored fraction times 100 and the listener stores the
    /// slider value divided by 100.
    /// </summary>
    public Slider hpRessurection;
    public Slider magicFindInc;
    public Slider philacterryRessurection;

    public Slider bossInc;
    /// <summary>
    /// Parallel to texts: sliders[i] shows its value in texts[i], so texts needs at least as many
    /// entries.
    /// </summary>
    public Slider[] sliders;
    public Text[] texts;
    public Toggle diff;
    public Toggle floors;

    /// <summary>
    /// SaveConfig uses this value's enum name as the folder to write into.
    /// </summary>
    private GameDifficulty currentDifficulty;

    private DropConfig config;
    /// <summary>
    /// Index into config.chanceByLevel used by every floor listener; it must be a valid index
    /// before any floor slider changes.
    /// </summary>
    private int floorNumber;
    /// <summary>
    /// Set by any slider change, including the ones ForceSetValue causes; Init and
    /// InitFloorDependedPart reset or restore it so only user edits count.
    /// </summary>
    private bool isDirty;

    public void InitSliders()
    {
        for (int i = 0; i < sliders.Length; i++)
        {
            // t is declared inside the loop, so each closure keeps its own label instead of
            // sharing the loop variable i.
            Text t = texts[i];
            sliders[i].onValueChanged.AddListener((fl) =>
            {
                SetValue(t, fl);
            });
        }

        // The rarity sliders get two listeners each: this one runs first and reads the old stored
        // chance, then the one added below writes the slider's value, the old one when it was sent back.
        uncommon.onValueChanged.AddListener((fl) =>
        {
            SetRarityValue(config.chanceByLevel[floorNumber].chanceQuality[1],(int)fl,uncommon,1);
        });

        rare.onValueChanged.AddListener((fl) =>
        {
            SetRarityValue(config.chanceByLevel[floorNumber].chanceQuality[2], (int)fl, rare, 2);
        });

        legendary.onValueChanged.AddListener((fl) =>
        {
            SetRarityValue(config.chanceByLevel[floorNumber].chanceQuality[3], (int)fl, legendary, 3);
        });

        dropChance.onValueChanged.AddListener((fl) =>
        {
            // Each listener stores the value in config immediately; the int casts truncate, so
            // 37.9 is stored as 37.
            SetValue((_fl) => config.chanceByLevel[floorNumber].chanceDrop = (int)_fl, fl);
        });

        common.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].chanceQuality[0] = (int)_fl, fl);
        });

        uncommon.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].chanceQuality[1] = (int)_fl, uncommon.value);
        });

        rare.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].chanceQuality[2] = (int)_fl, rare.value);
        });

        legendary.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].chanceQuality[3] = (int)_fl, legendary.value);
        });

        dropChanceSpec.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].chanceDropSpecial = (int)_fl, fl);
        });

        minRareSpec.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].minSpecItemRare = (int)_fl, fl);
        });
        maxRareSpec.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].maxSpecItemRare = (int)_fl, fl);
        });

        itemDropChance.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.chanceByLevel[floorNumber].itemDropChance = (int)_fl, fl);
        });

        //-----------------Vampire

        dropChanceVampire.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.vampireChance = (int)_fl, fl);
        });

        banTrash.onValueChanged.AddListener((fl) =>
        {
            // banTrash, banOp, greenMax and blueMax keep the slider's float value without
            // truncation.
            SetValue((_fl) => config.banTrash = _fl, fl);
        });

        banOp.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.banOp = _fl, fl);
        });

        greenMax.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.greenMax = _fl, fl);
        });

        blueMax.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.blueMax = _fl, fl);
        });

        manaRessurection.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.manaRessurection = (int)_fl, fl);
        });

        hpRessurection.onValueChanged.AddListener((fl) =>
        {
            // Example: slider 33.3 gives 0.333, which Round turns into 0.33.
            SetValue((_fl) => config.hpRessurection = _fl, Round(fl / 100f));
        });

        bossInc.onValueChanged.AddListener((fl) =>
        {
            SetValue((_fl) => config.incrementByBoss = (int)_fl, fl);
        });
    }

    public void SetValue(Text text, float slider)
    {
        isDirty = true;
        // The label shows one decimal place, so 12 appears as 12.0.
        text.text = slider.ToString("0.0");
    }

    void Start()
    {
        // Escape opens the EscMenu scene additively, on top of this editor.
        InputHandler.Instance.RegisterEvent(KeyCode.Escape, () => { SceneManager.LoadSceneAsync("EscMenu", LoadSceneMode.Additive); });
        // Listeners are attached before any value is pushed into the sliders, so later loads
        // update the labels and the config through them.
        InitSliders();

        diff.isOn = true;

        // Forces an immediate layout pass on the children at these hierarchy positions; reordering
        // the children would point these calls at other objects.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetChild(2).GetChild(1) as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetChild(3) as RectTransform);
    }

    private void RebuildLayout(GameObject obj)
    {
        // Deactivating and reactivating the object makes Unity run its OnDisable and OnEnable
        // again.
        obj.SetActive(false);
        obj.SetActive(true);
    }

    public void SetDifficulty(int diff)
    {
        // The new difficulty is loaded only after the save prompt is answered, and a save writes
        // under the previous currentDifficulty because InitDifficulty runs afterwards.
        TrySave(() =>
          {
              InitDifficulty(diff);
          });
    }

    private void InitDifficulty(int diff)
    {
        currentDifficulty = (GameDifficulty)diff;
        // Init reads the freshly loaded Configs.Instance().dropConfig, so this load must come
        // first.
        Configs.Instance().LoadDifDependedConfigs(currentDifficulty,false);
        Init();
    }

    public void SetFloorNumber(int floor)
    {
        // Changing floors needs no save prompt: config holds every floor, so edits to the previous
        // floor stay in memory until saved.
        floorNumber = floor;

        InitFloorDependedPart();
    }

    public void InitFloorDependedPart()
    {
        // ForceSetValue fires the listeners, which mark the editor dirty; saving and restoring the
        // flag keeps a floor switch from counting as an edit.
        bool tempDirty = isDirty;
        DropChance dc = config.chanceByLevel[floorNumber];

        ForceSetValue(dropChance, dc.chanceDrop);
        ForceSetValue(common, dc.chanceQuality[0]);
        // For the rarity sliders the dip to the minimum and back passes the same delta through
        // common twice in opposite directions, so the stored chances end as they started.
        ForceSetValue(uncommon, dc.chanceQuality[1]);
        ForceSetValue(rare, dc.chanceQuality[2]);
        ForceSetValue(legendary, dc.chanceQuality[3]);
        ForceSetValue(dropChanceSpec, dc.chanceDropSpecial);
        ForceSetValue(minRareSpec, dc.minSpecItemRare);
        ForceSetValue(maxRareSpec, dc.maxSpecItemRare);
        ForceSetValue(itemDropChance, dc.itemDropChance);

        isDirty = tempDirty;

    }

    private void TrySave(System.Action nexAction)
    {
        // Without unsaved changes the next action runs at once; otherwise it waits for the dialog,
        // where Yes saves first and No goes on without saving.
        if (isDirty)
        {
            ScUiModalDialog.Init(transform).Show("Do you want to save config first?", "Yes", "No", () =>
            {
                SaveConfig();
                nexAction.Invoke();
            }, () =>
            {
                nexAction.Invoke();
            });
        }
        else
        {
            nexAction.Invoke();
        }
    }

    public void Init()
    {
        // Must run after the difficulty's configs are loaded; every slider listener writes into
        // this config.
        config = Configs.Instance().dropConfig;

        ForceSetValue(dropChanceVampire, config.vampireChance);
        ForceSetValue(banTrash, config.banTrash);
        ForceSetValue(banOp, config.banOp);
        ForceSetValue(greenMax, config.greenMax);
        ForceSetValue(blueMax, config.blueMax);
        ForceSetValue(manaRessurection, config.manaRessurection);
        // Example: a stored 0.35 appears on the slider as 35.
        ForceSetValue(hpRessurection, config.hpRessurection * 100);
        ForceSetValue(bossInc, config.incrementByBoss);

        // Only when the floors toggle is already on is the floor part loaded here; the other
        // branch just switches the toggle on, so any loading then comes from handlers on that
        // toggle.
        if (!floors.isOn)
        {
            floors.isOn = true;
        }
        else
        {
            InitFloorDependedPart();
        }

        // Cleared last because the ForceSetValue calls above mark the editor dirty.
        isDirty = false;
    }

    public float Round(float num)
    {
        // Rounds to two decimals by formatting and parsing back; both steps use the current
        // culture, so they agree on the decimal separator.
        return float.Parse(num.ToString("0.00"));
    }

    public void ForceSetValue(Slider slider, float value)
    {
        // Slider raises onValueChanged only when its value changes; the detour through -10000,
        // clamped to the slider's minimum, makes the real assignment fire the listeners even when
        // it repeats the current value, unless that value is the minimum itself.
        slider.value = -10000f;
        slider.value = value;
    }

    public void SetRarityValue(int oldValue, int newValue, Slider slider, int rarity)
    {
        // Example: common 70, uncommon stored 20, slider moved to 25 gives a delta of 5 and common
        // 65; the common listener stores 65 and the second uncommon listener stores 25. With
        // common at 3 the same move gives -2, so the slider goes back to 20.
        int delt = newValue - oldValue;

        int commonAfter = config.chanceByLevel[floorNumber].chanceQuality[0] - delt;
        if (commonAfter < 0 || commonAfter > 100)
        {
            // Setting the slider back re-enters the listeners with the old value, a delta of 0, so
            // common keeps its value and the second listener stores the old chance again.
            slider.value = oldValue;
        }
        else
        {
            common.value = commonAfter;
        }
    }

    public void SetValue(System.Action<float> setValueAction, float value)
    {
        setValueAction(value);
    }
    

    public void SaveConfig()
    {
        isDirty = false;
        // Overwrites DB/difficulties/<difficulty name>/drop.json under streamingAssetsPath with
        // the config wrapped in JsonData's dropConfig field; the enum prints as its name, so each
        // difficulty has its own folder.
        File.WriteAllText(Application.streamingAssetsPath + "/DB/difficulties/" + currentDifficulty + "/drop.json", JsonUtility.ToJson(new JsonData() { dropConfig = config }));
    }
}
