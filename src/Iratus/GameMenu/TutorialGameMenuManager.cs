/*
 * Runs the tutorial inside the game menu when the saved difficulty is Tutorial. Init reads the
 * saved tutorial progress. It then either sends the player back into the first battle, shows the
 * loss screen, or locks buttons and shows highlights and hints for the current stage. It also adds
 * polling checks to a delegate that Update invokes every frame; several checks remove themselves
 * once their condition is met. A sceneLoaded handler advances and saves progress when the battle
 * scene loads, and the public static OpenAll flag ends stage two when it becomes true.
 */
using Garvador;
using static Garvador.SaveData;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    /// <summary>
    /// Controls the tutorial steps in the game menu
    /// </summary>
    public class TutorialGameMenuManager: MonoBehaviour
    {
        TutorialData tutData;
        public Button mapButton;
        public Button wardrobeGO;
        public Button alchemistTableGO;
        public Button armoryGO;
        public GameObject talantsGO;
        public GameObject iratusItemsGO;
        public GameObject craftGO;
        public Inventory inventory;
        public Transform panel;

        public GameObject talantsHighlight;
        public GameObject portalHighlight;
        public GameObject mapHighlight;
        public GameObject armoryHighlight;

        public CraftWindowController controller;
        public AlliesMenuController alliesController;

        /// <summary>
        /// Gates blueprint trimming. It is cleared after a trim and set again by
        /// CheckForBlueprintsStage's else branch.
        /// </summary>
        bool needCheck;
        /// <summary>
        /// Starts as an empty action so Update can always invoke it. Checks are attached with +=
        /// and detached with -=.
        /// </summary>
        System.Action tick = ()=> { };
        void Start()
        {
            if (GameData.Instance().data.gameDifficulty == GameDifficulty.Tutorial)
                Init();
        }
        

        public static bool OpenAll = false;
        public void Init()
        {
            GLOBAL.Invoke(() =>
            {
                SceneManager.sceneLoaded += OnLoadBattle;
            }, 0.2f);
            tutData = TutorialData.Instance();
            // At FirstBattle no menu setup happens: StartGame goes straight into the tutorial
            // battle again.
            if (tutData.data.progress == ETutorialProgress.FirstBattle)
            {
                MainMenu.MainMenuController.StartGame(GameDifficulty.Tutorial, GameType.NONE);
                return;
            }

            if(tutData.data.gameOver)
            {
                GameMenuUIController.me.OpenLooseScreen();
                return;
            }

            // Stage one: only the portal is usable. Polling waits for the first unit and trims the
            // blueprint list.
            if (tutData.data.progress <= ETutorialProgress.FirstRoom)
            {
                InstantiateHint("msg_makeUnit", null);
                SetButtonActiveState(wardrobeGO, false);
                SetButtonActiveState(alchemistTableGO, false);
                SetButtonActiveState(armoryGO, false);
                SetButtonActiveState(mapButton, false);
                portalHighlight.SetActive(true);
                tick += CheckForUnit;
                tick += CheckForBlueprintsStageOne;

                return;
            }
            tick += CheckForTalants;
            // Stage two: whether the talants message has already been shown decides if the other
            // buttons are unlocked or the talants highlight and trinket hint are shown first.
            if (tutData.data.progress <= ETutorialProgress.TwoBattle)
            {
                bool activeState = TutorialData.Instance().IsMsgShowed("msg_talants");
                SetButtonActiveState(wardrobeGO, activeState);
                SetButtonActiveState(mapButton, activeState);
                SetButtonActiveState(alchemistTableGO, activeState);
                SetButtonActiveState(armoryGO, false);
                talantsHighlight.SetActive(!activeState);
                if (!activeState)
                    InstantiateHint("msg_trinket", ()=> {
                        foreach(Transform child in panel.transform)
                        {
                            AllyPortrait portrait = child.GetComponent<AllyPortrait>();
                            if (portrait && !portrait.isEmpty)
                            {
                                portrait.OpenAllyStat();
                                inventory.OpenInventory();
                                break;
                            }
                        }
                        tick += CheckForTrinket;
                    });
                // Reset so the stage-two end check waits for a new signal.
                OpenAll = false;
                tick += CheckForBlueprintsStageTwo;
                tick += CheckForEndOfEvent;
                return;
            }
            
            if(tutData.data.progress <= ETutorialProgress.TwoRoom)
            {
                
                SetButtonActiveState(armoryGO, false);
                return;
            }
            // Stage three: the save is switched to Easy with no game type, and the end of the
            // tutorial is recorded through GlobalData.SetDataOnEndGame.
            if (tutData.data.progress <= ETutorialProgress.ThreeRoom)
            {
                InstantiateHint("msg_iratusItem", null);
                armoryHighlight.SetActive(true);
                tick += WaitForOpenArmory;
                GameData.Instance().data.gameDifficulty = GameDifficulty.Easy;
                GameData.Instance().data.gameType = GameType.NONE;
                GlobalData.SetDataOnEndGame(GameDifficulty.Tutorial);
                return;
            }
        }

        void CheckForTrinket()
        {
            // Fires while the craft window is not active in the hierarchy. The hint's close
            // callback unlocks the wardrobe and alchemist table.
            if(!craftGO.activeInHierarchy)
            {
                InstantiateHint("msg_talants", () => {
                    SetButtonActiveState(wardrobeGO, true);
                    SetButtonActiveState(alchemistTableGO, true);
                });
            }
        }

        void WaitForOpenArmory()
        {
            if(iratusItemsGO.activeInHierarchy)
            {
                tick -= WaitForOpenArmory;
                armoryHighlight.SetActive(false);
            }
        }

        void SetButtonActiveState(Button button, bool isActive)
        {
            button.interactable = isActive;
            button.GetComponent<MouseOverScript>().enabled = isActive;
        }

        void OnLoadBattle(Scene sc,LoadSceneMode loadingMode)
        {
            // Additive loads are ignored and keep the subscription. The first single-mode load
            // unsubscribes, even when it is not the battle scene.
            if (loadingMode == LoadSceneMode.Additive)
                return;
            SceneManager.sceneLoaded -= OnLoadBattle;
            if (sc.name != "battle")
                return;
            TutorialData tut = TutorialData.Instance();
            // Progress jumps to the next battle stage, so both FirstBattle and FirstRoom become
            // TwoBattle.
            switch (tut.data.progress)
            {
                case ETutorialProgress.FirstBattle:
                case ETutorialProgress.FirstRoom:
                tut.data.progress = ETutorialProgress.TwoBattle;
                break;
                case ETutorialProgress.TwoBattle:
                case ETutorialProgress.TwoRoom:
                case ETutorialProgress.ThreeRoom:
                tut.data.progress = ETutorialProgress.ThreeBattle;
                break;
            }
            // The save label uses the enum value one below the new progress.
            tut.Save($"EndStage{tut.data.progress - 1}-Tutorial");
        }
        void CheckForUnit()
        {
            // Requires a unit with sid brideOfIratus and the craft window to be closed before the
            // map hint appears.
            if(alliesController.HasUnit("brideOfIratus") && !craftGO.activeInHierarchy)
            {
                InstantiateHint("msg_map", () => {
                    SetButtonActiveState(mapButton, true);
                    
                });
                mapHighlight.SetActive(true);
                portalHighlight.SetActive(false);
                tick -= CheckForUnit;
            }
        }

        void CheckForTalants()
        {
            if(talantsGO.activeInHierarchy)
            {
                tick -= CheckForTalants;
                InstantiateHint("msg_magic", () => {
                    SetButtonActiveState(mapButton, true);
                });
                talantsHighlight.SetActive(false);
                mapHighlight.SetActive(false);
            }
        }

        void CheckForEndOfEvent()
        {
            if(OpenAll)
            {
                // Records ThreeRoom progress and stops the stage-two blueprint trimming.
                this.tutData.data.progress = ETutorialProgress.ThreeRoom;
                this.tutData.Save("EndStageTwo - Tutorial");
                tick -= CheckForBlueprintsStageTwo;
            }
        }

        void CheckForBlueprintsStageOne()
        {
            CheckForBlueprintsStage(0);
        }

        void CheckForBlueprintsStageTwo()
        {
            CheckForBlueprintsStage(1);
        }

        /// <summary>
        /// Children after index trimCount are disabled. With trimCount 0 only the first blueprint
        /// stays usable; with 1, the first two do. The trim runs when needCheck is set and the
        /// Creation group is current. needCheck is set again while the group is something else, or
        /// while the controller is active and enabled.
        /// </summary>
        void CheckForBlueprintsStage(int trimCount)
        {
            bool isActive = controller.currentGroup == CraftWindowController.Group.Creation;
            if (needCheck && isActive)
            {
                needCheck = false;
                int iterator = 0;
                foreach (Transform child in FindObjectOfType<GameMenuUIController>().blueprintsWindows.blueprintsLeftMenu)
                {
                    if (iterator > trimCount)
                    {
                        child.GetComponent<Button>().interactable = false;
                        child.GetComponent<MouseOverScript>().enabled = false;
                    }
                    iterator++;
                }

            }
            else if (!needCheck)
            {
                if (!isActive || controller.isActiveAndEnabled)
                    needCheck = true;
            }
        }

        public void InstantiateHint(string _sid, ScTutorialMessage.DOnClose onClose)
        {
            // The message is parented under this object, and onClose may be null.
            ScTutorialMessage.Open(base.transform, _sid, onClose);
        }

        void Update()
        {
            tick.Invoke();
        }
    }
}
