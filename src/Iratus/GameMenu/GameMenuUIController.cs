/*
 * Drives the main room screen between battles: on Start it restores mana after a battle, builds
 * the hidden map for the current level, initializes allies and crafting, draws the global buff
 * icons and then checks for a win or a loss. Windows open one at a time through OpenWindow and
 * OpenMap, which record the window in openedWindow and raise a raycast blocker that also pauses
 * parallax. CloseWindow, CloseMap and the Escape handler undo this, and canClose can veto all of
 * them. Opening the map and destroying this object both save units and items to GameData. Update
 * only runs the idle timer that plays idle sounds chosen by the open window.
 */
using Garvador;
using Garvador.Map;
using Garvador.Menu;
using Garvador.System;
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace Iratus.GameMenu
{
    public class GameMenuUIController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Set in Awake so other components can reach the controller from their own Start; if
        /// several instances exist, the last one to wake is kept.
        /// </summary>
        public static GameMenuUIController me { get; private set; }

        /// <summary>
        /// When false, CloseWindow, CloseOpenedWindow, CloseMap and the Escape handler all return
        /// without doing anything.
        /// </summary>
        public bool canClose = true;

        public BlueprintsWindows blueprintsWindows;
        public AlliesMenuController alliesController;
        public CraftWindowController craftWindow;
        public DragAndDropController dragAndDrop;
        public ReadyUnitStatWindow unitInfoWindow;
        public IratusWindow iratusItemsWindow;
        public GameObject mapPrefab;
        public GameObject RaycastBlocker;

        public Transform globalBuffsParent;
        public MouseOverScript resourceCraftHighlight;

        public ScTalants talants;

        public Image wl_image;
        public Text wl_text;
        public Text mana;
        public ItemsCountSetter itemsCounters;
        public Inventory inventory;
        public Text RAMPAGETEXT111;

        /// <summary>
        /// Stays null when the saved level index is at or past the level count, so code touching it
        /// first checks it or that same index condition.
        /// </summary>
        private CAMapGame map;
        
        /// <summary>
        /// Seconds since the last window open or close; reset by CrashIdleTime and after each idle
        /// sound check fires.
        /// </summary>
        private float idleTime = 0;
        /// <summary>
        /// Threshold in seconds that idleTime must reach before an idle sound is chosen.
        /// </summary>
        public float neededIdleTime;

        /// <summary>
        /// The single window currently shown, or null while the main room is showing; Escape
        /// handling and idle sounds branch on it.
        /// </summary>
        private GameObject openedWindow;
        private ParallaxController parallax;

        private void Awake()
        {
            me = this;
        }

        private void Start()
        {
            // Constructed only for its side effects; no reference to the instance is kept.
            new ItarusRoomSounds();
            parallax = GetComponent<ParallaxController>();
            // Escape either opens the escape menu or closes the current window; see
            // ChooseWhatToClose.
            InputHandler.Instance.RegisterEvent(KeyCode.Escape, ChooseWhatToClose);

            // Allies are initialized before RessurectMana, which reads the squad through GetPack.
            alliesController.Init();

            RessurectMana();
            // The map is built before the deferred defeat check, which reads its battle count.
            CreateMap();
            craftWindow.Init(blueprintsWindows);
            SetGlobalBuffs();

            // Shows current over maximum mana, so 35 and 100 give "35/100"; it runs after
            // RessurectMana so the restored amount is included.
            mana.text = string.Format("{0}/{1}", GLOBAL.Instance.currentItarusMana, GLOBAL.Instance.maximumItarusMana);
            RAMPAGETEXT111.text = GameData.Instance().data.megaResourceIratus.ToString();

            // Invoked by name with a 0.01 second delay instead of running inside Start, so
            // renaming CheckForDefeat would stop this call from finding it.
            Invoke("CheckForDefeat", 0.01f);


        }

        /// <summary>
        /// A loss needs both an empty allies roster and an inventory that cannot craft any minion;
        /// having units or a craftable recipe skips the loss screen and falls through to the win
        /// check.
        /// </summary>
        private void CheckForDefeat()
        {
            if(!alliesController.HasUnits())
            {
                if(!CheckForAvalaibleRecipe.CanCraftAnyMinion(inventory.currentItems))
                {
                    OpenLooseScreen();
                    return;
                }
               
            }

            // The win screen appears once four or more battles have been fought on this map; past
            // the last floor no map is built and CreateMap has already shown it.
            if(map && map.GetBattlesCount() >= 4)
            {
                OpenWinScreen();
            }
            
        }

        /// <summary>
        /// Restores mana only when returning from a battle, that is when battleResultToMap is
        /// nonzero.
        /// </summary>
        private void RessurectMana()
        {
            var gd = GameData.Instance();

            if (gd.data.battleResultToMap == 0) return;

            int mana;

            // With that item owned and no unit in the current squad above zero health (FindIndex
            // returns -1), the full maximum mana is added.
            if (gd.FindIratusItem("undertakers_clothes") != null
                && alliesController.GetPack(gd.data.squad).FindIndex(u=>u.Health > 0) == -1)
            {
                mana = GLOBAL.Instance.maximumItarusMana;
            }
            else
            {
                // Otherwise the configured post-battle amount is used, plus 10 with the
                // manaAfterBattleMore buff; a configured 20 would become 30.
                mana = Configs.Instance().dropConfig.manaRessurection;

                if (gd.IsBuffHave("manaAfterBattleMore"))
                    mana += 10;
            }

            GLOBAL.Instance.AddMana(mana);
        }

        /// <summary>
        /// Builds the map from the saved level index and keeps it inactive until OpenMap; an index
        /// at or past the level count means every level is done, so the win screen is shown instead
        /// and map stays null.
        /// </summary>
        private void CreateMap()
        {
            var mapIndex = GameData.Instance().data.mapIndex;
            if (mapIndex < Configs.Instance().levelsConfig.levelData.Length)
            {
                GameObject mp = Instantiate(mapPrefab, Vector3.zero, Quaternion.identity);
                map = mp.GetComponent<CAMapGame>();
                map.Create(mapIndex, "save");
                // The map's own close button is wired to the map's CloseMap, not to this
                // controller's.
                map.CloseButton.onClick.AddListener(map.CloseMap);
                map.gameObject.SetActive(false);
            }
            else
            {
                OpenWinScreen();
            }
        }

        #region Drag n Drop UI

        /// <summary>
        /// Only left-button drags start a drag, while later drag and end events are forwarded
        /// whatever the button.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                dragAndDrop.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            dragAndDrop.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragAndDrop.OnEndDrag(eventData);
        }

        #endregion

        #region UI Window behaviour

       #region Onclick = OpenWindow

        /// <summary>
        /// Launches a hard-coded web address through Process.Start, leaving it to the operating
        /// system's default handler.
        /// </summary>
        public void OpenKS()
        {
            Process.Start("https://store.steampowered.com/app/807120/Iratus_Lord_of_the_Dead/");
        }

        /// <summary>
        /// Runs only while the map is the recorded window and closing is allowed. openedWindow is
        /// cleared before CloseWindow so that CloseWindow's own map check does not call back into
        /// this method; the defeat and win checks then rerun for the room.
        /// </summary>
        public void CloseMap()
        {
            if (map && openedWindow == map.gameObject)
            {
                if(canClose)
                {
                    alliesController.OnMapClose();
                    inventory.canOpen = true;
                    inventory.UpdateItems();
                    openedWindow = null;
                    CloseWindow(map.gameObject);

                    CheckForDefeat();

                }
            }
        }

        /// <summary>
        /// Reuses the craft window as the item panel: it hides the create button and every recipe
        /// slot, switches the inventory to its Iratus mode and retitles the window from a
        /// localization key.
        /// </summary>
        public void OpenIratusWindow()
        {
            OpenWindow(craftWindow.gameObject);
            iratusItemsWindow.gameObject.SetActive(true);

            craftWindow.createButton.gameObject.SetActive(false);
            foreach (var item in craftWindow.recipeItems)
            {
                item.Hide();
            }
            inventory.SwitchInventoryToIratus(true);

            craftWindow.windowName.text = LocKit.Get("Iratus").text;
        }

        /// <summary>
        /// forceOpen skips the check that refuses to open the map without allied units, which
        /// otherwise shows a one-button dialog and returns. Past the last level the win screen
        /// replaces the map, which also keeps the null map from being touched.
        /// </summary>
        public void OpenMap(bool forceOpen)
        {
            if (!forceOpen)
                if (!alliesController.HasUnits())
                {
                    ScUiModalDialog.Init(transform).Show(LocKit.Get("haveNoMinionsWhenMap").text, LocKit.Get("Yes").text, string.Empty, ScUiModalDialog.Hide);
                    return;
                }

            if(GameData.Instance().data.mapIndex >= Configs.Instance().levelsConfig.levelData.Length){
                OpenWinScreen();
            }else{
                SetRaycastBlocker(true);

                // Units and items are saved before the map opens.
                Save();
                CrashIdleTime();

                inventory.CloseInventory();

                map.OpenMap();

                alliesController.OpenSquadSelectors();

                openedWindow = map.gameObject;
                // The inventory is locked while the map is open and unlocked again in CloseMap.
                inventory.canOpen = false;
                inventory.CloseInventory();

            }


        }

        /// <summary>
        /// Does not close a window that is already open; it only replaces the openedWindow
        /// reference with go.
        /// </summary>
        public void OpenWindow(GameObject go)
        {
            CrashIdleTime();

            SetRaycastBlocker(true);
            go.SetActive(true);
            openedWindow = go;
        }

        #endregion

        #region Onclick = CloseWindow

        public void CloseWindow(GameObject go)
        {
            CloseWindow(go, true);
        }

        /// <summary>
        /// Hides any popup, plays the close sound, lowers the raycast blocker and deactivates go.
        /// When the recorded window is the map, CloseMap runs its cleanup, which calls back into
        /// this method once more with openedWindow already null; afterwards openedWindow is cleared
        /// and the idle timer reset.
        /// </summary>
        public void CloseWindow(GameObject go, bool needToCloseInventory)
        {
            if (!canClose)
                return;

            CAUiPopupInfo.me.Hide();

            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_popup_close"));

            SetRaycastBlocker(false);
            go.SetActive(false);

            if (needToCloseInventory)
                inventory.CloseInventory();

            if (map && openedWindow == map.gameObject)
                CloseMap();

            openedWindow = null;

            CrashIdleTime();
        }

        #endregion

        /// <summary>
        /// A paused map (bPause) cannot be closed this way; an unpaused map gets OnMapClose before
        /// the generic close.
        /// </summary>
        public void CloseOpenedWindow()
        {
            if(!canClose)
                return;

            if (openedWindow != null)
            if(map && openedWindow == map.gameObject)
            {
                    if(!map.bPause)
                    {
                        alliesController.OnMapClose();
                        CloseWindow(openedWindow);
                    }
               
                }else
                {
                    CloseWindow(openedWindow);
                }
        }

        public void PlaySound(string sid)
        {
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound(sid));
        }

        #region Exit To Main
        /// <summary>
        /// Deletes the active profile from the freshly loaded profile data, then loads the
        /// LoadingMenu scene in the fade callback.
        /// </summary>
        public void ExitToMain()
        {
            ProfilesData.Instance().Load();
            ProfilesData.Instance().DeleteProfile(ProfilesData.Instance().GetActiveProfileName());
            FadeScreen.Fade(true, () =>
            {
                SceneManager.LoadScene("LoadingMenu");
            });
        }
        #endregion

        #region Global Buffs
        /// <summary>
        /// Destroy is deferred to the end of the frame, so iterating the children while destroying
        /// them works; the old icons still sit under the parent until then.
        /// </summary>
        private void ReleaseGlobalBuffs()
        {
            foreach (Transform child in globalBuffsParent)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds the buff bar: one icon for each buff on the enemy party, then one for each buff
        /// on Iratus, using the same sid-to-icon mapping and a header key that tells the two groups
        /// apart.
        /// </summary>
        public void SetGlobalBuffs()
        {
            if (!globalBuffsParent)
                return;

            ReleaseGlobalBuffs();

            var save = GameData.Instance().data;
            // Enemy buffs are copied into a new list, while the Iratus buffs below are iterated
            // from the save's own list.
            List<BuffSave> buffs = new List<BuffSave>(save.enemiesParty_De_Buffs);

            foreach (var buff in buffs)
            {
                GameObject buffObj = Res.Instance().InstPref("ui/globalBuffGO", Vector3.zero, globalBuffsParent);
                string sprited = "ui/buffs/global/";
                // Several sids share an icon: global_plusAttack, global_plusAttack1,
                // global_plusAttack2 and global_plusNonPercentageAttack all load
                // global_plusAttack. A sid not listed leaves only the folder prefix as the sprite
                // path.
                switch (buff.sid)
                {
                    case "global_minusAttack":
                        sprited += "global_minusAttack";
                        break;
                    case "magicCostMore":
                        sprited += "global_plusManacost";
                        break;
                    case "global_plusAttack":
                        sprited += "global_plusAttack";
                        break;
                    case "global_minusHP":
                        sprited += "global_minusHP";
                        break;
                    case "magicCostMegaMore":
                        sprited += "global_noCast";
                        break;
                    case "global_minusArmor":
                        sprited += "global_minusArmor";
                        break;
                    case "global_plusDreadAttack":
                        sprited += "global_dreadAttack";
                        break;
                    case "bonesMinBlue":
                        sprited += "global_blueBones";
                        break;
                    case "manaAfterBattleMore":
                        sprited += "global_plusMana";
                        break;
                    case "global_minusHP1":
                        sprited += "global_minusHP";
                        break;
                    case "global_minusHP2":
                        sprited += "global_minusHP";
                        break;
                    case "global_plusAttack2":
                        sprited += "global_plusAttack";
                        break;
                    case "global_plusInit":
                        sprited += "global_plusInit";
                        break;
                    case "global_minusInit":
                        sprited += "global_minusInit";
                        break;
                    case "global_plusAttack1":
                        sprited += "global_plusAttack";
                        break;
                    case "global_plusNonPercentageAttack":
                        sprited += "global_plusAttack";
                        break;
                }
                
                buffObj.GetComponent<Image>().sprite = Res.Instance().GetSprite(sprited);
                CAUiPopupShowing inf = buffObj.GetComponent<CAUiPopupShowing>();
                inf.header = LocKit.Get("buffOnEnemy").text;

                // Tooltip text is the buff's localized name, a blank line, its description, then
                // the duration string with battlesLast filled into its first placeholder.
                inf.desc = LocKit.Get(buff.sid + "_name").text + "\n\n" + LocKit.Get(buff.sid + "_desc").text + "\n" + string.Format(LocKit.Get("global_buff_last").text, buff.battlesLast);
            }

            buffs = save.iratusBuffs;

            foreach (var buff in buffs)
            {
                GameObject buffObj = Res.Instance().InstPref("ui/globalBuffGO", Vector3.zero, globalBuffsParent);
                string sprited = "ui/buffs/global/";
                switch (buff.sid)
                {
                    case "global_minusAttack":
                        sprited += "global_minusAttack";
                        break;
                    case "magicCostMore":
                        sprited += "global_plusManacost";
                        break;
                    case "global_plusAttack":
                        sprited += "global_plusAttack";
                        break;
                    case "global_minusHP":
                        sprited += "global_minusHP";
                        break;
                    case "magicCostMegaMore":
                        sprited += "global_noCast";
                        break;
                    case "global_minusArmor":
                        sprited += "global_minusArmor";
                        break;
                    case "global_plusDreadAttack":
                        sprited += "global_dreadAttack";
                        break;
                    case "bonesMinBlue":
                        sprited += "global_blueBones";
                        break;
                    case "manaAfterBattleMore":
                        sprited += "global_plusMana";
                        break;
                    case "global_minusHP1":
                        sprited += "global_minusHP";
                        break;
                    case "global_minusHP2":
                        sprited += "global_minusHP";
                        break;
                    case "global_plusAttack2":
                        sprited += "global_plusAttack";
                        break;
                    case "global_plusInit":
                        sprited += "global_plusInit";
                        break;
                    case "global_minusInit":
                        sprited += "global_minusInit";
                        break;
                    case "global_plusAttack1":
                        sprited += "global_plusAttack";
                        break;
                    case "global_plusNonPercentageAttack":
                        sprited += "global_plusAttack";
                        break;
                }
                buffObj.GetComponent<Image>().sprite = Res.Instance().GetSprite(sprited);
                CAUiPopupShowing inf = buffObj.GetComponent<CAUiPopupShowing>();
                inf.header = LocKit.Get("buffOnIratus").text;

                inf.desc = LocKit.Get(buff.sid + "_name").text + "\n\n" + LocKit.Get(buff.sid + "_desc").text + "\n" + string.Format(LocKit.Get("global_buff_last").text, buff.battlesLast);
            }
        }
        #endregion

        #endregion

        #region Utils

        /// <summary>
        /// With no window open Escape opens the escape menu; otherwise it closes the current
        /// window.
        /// </summary>
        private void ChooseWhatToClose()
        {
            if(!canClose)
                return;

            if (openedWindow == null)
            {
                EscMenuController.MenuOpen();
            }
            else
            {
                CloseOpenedWindow();
            }
        }

        /// <summary>
        /// The blocker stops clicks from reaching the room behind a window, and parallax stays
        /// paused for as long as it is up.
        /// </summary>
        private void SetRaycastBlocker(bool state)
        {
            RaycastBlocker.SetActive(state);
            parallax.canCheck = !state;
        }

        private void LoadEscMenu()
        {
            SceneManager.LoadSceneAsync("EscMenu", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Copies units and inventory into GameData before writing it, so the save matches the
        /// current room.
        /// </summary>
        public void Save()
        {
            GameData gd = GameData.Instance();
            gd.data.allUnits = alliesController.GetSave();
            gd.data.allItems = inventory.GetSave();
            gd.Save("OpenMap_or_ExitFromTheRoom");
        }

        /// <summary>
        /// Returns the enemies of a random battle config as UI units; the integer Random.Range
        /// excludes its upper bound, so r runs from 1 to Count - 1.
        /// </summary>
        public List<UIUnit> GetEnemyConfig()
        {
            List<BattleConfig> battleConfigs = Configs.ListBattles();
            int r = UnityEngine.Random.Range(1, battleConfigs.Count);

            List<UIUnit> config = new List<UIUnit>();

            BattleConfig bc = battleConfigs[r];
            for (int i = 0; i < bc.enemies.Length; i++)
            {
                config.Add(new UIUnit(bc.enemies[i]));
            }

            return config;
        }

        /// <summary>
        /// Turns the resource highlight on when any talent named after a craft group, lowercased,
        /// is open, and off otherwise.
        /// </summary>
        private void CheckForActiveHighlights()
        {

            resourceCraftHighlight.enabled = false;

            GameData gd = GameData.Instance();
            foreach (string ep in Enum.GetNames(typeof(CraftWindowController.Group)))
            {
                if (gd.IsTalantOpen(ep.ToLower()))
                {
                    resourceCraftHighlight.enabled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Called every frame from Update. Once idleTime reaches neededIdleTime it resets and plays
        /// the idle sound for the recorded window: main room, skill panel, item panel, or craft
        /// window with a group chosen; any other window gets no sound but still resets the timer.
        /// </summary>
        private void CheckForIdle()
        {
            idleTime += Time.deltaTime;
            if (idleTime >= neededIdleTime)
            {
                idleTime = 0;
                SoundSet ss = null;
                if (openedWindow == null)
                {
                    ss = ISoundGiver.me.GetSound("Idling on Main Room Screen");
                }
                else if (talants.gameObject == openedWindow)
                {
                    ss = ISoundGiver.me.GetSound("Idling on the Skill Panel");
                }
                else if (iratusItemsWindow == openedWindow)
                {
                    ss = ISoundGiver.me.GetSound("Idling on the Item Panel");
                }
                else if (openedWindow == craftWindow.gameObject && craftWindow.currentGroup != CraftWindowController.Group.None)
                {
                    ss = ISoundGiver.me.GetSound("Idling on the alchemy table");
                }

                if (ss != null)
                {
                    SoundManager.PlaySet(null, ss);
                }
            }
        }

        public void CrashIdleTime()
        {
            idleTime = 0;
        }

        /// <summary>
        /// Shows the victory art with all of its child objects, makes the image non-clickable,
        /// hides the loss text and records the end of the game with the difficulty and map index.
        /// </summary>
        public void OpenWinScreen()
        {
            wl_image.sprite = Res.Instance().GetSprite("winLoose/victory_image");

            foreach (Transform go in wl_image.transform)
            {
                go.gameObject.SetActive(true);
            }

            wl_image.GetComponent<Button>().interactable = false;

            wl_text.gameObject.SetActive(false);

            wl_image.gameObject.SetActive(true);

            var gd = GlobalData.Instance();
            var d = GameData.Instance();

            GlobalData.SetDataOnEndGame(d.data.gameDifficulty, d.data.mapIndex);
        }

        /// <summary>
        /// Unlike the win screen, the image stays clickable and catches raycasts, and the end of
        /// the game is recorded with a null difficulty.
        /// </summary>
        public void OpenLooseScreen()
        {
            wl_image.GetComponent<Button>().enabled = true;
            wl_image.raycastTarget = true;

            wl_image.sprite = Res.Instance().GetSprite("winLoose/defeat_image");
            wl_text.text = LocKit.Get("loose_event").text;
            wl_image.gameObject.SetActive(true);

            GlobalData.SetDataOnEndGame(null, GameData.Instance().data.mapIndex);
        }

        #endregion

        private void Update()
        {
            CheckForIdle();
        }

        public void SetInventoryCount(Item item)
        {
            itemsCounters.SetCount();
        }

        /// <summary>
        /// Saves on teardown, so leaving the scene persists units and items even without opening
        /// the map.
        /// </summary>
        private void OnDestroy()
        {
            Save();
            ISoundGiver.me.OnDestroyLevel();
        }

        private void LoadBattleTester()
        {
            SceneManager.LoadScene("battleTester");
        }
    }
}
