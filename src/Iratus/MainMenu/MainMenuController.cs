/*
 * Runs the main menu. Start loads the profiles, labels the save slots, wires the continue, new
 * game and choose profile buttons, and configures the difficulty screen. A new game goes through
 * several steps: StartChooseNewPlayerName stores the slot, CheckForNextScreen(int) picks the
 * difficulty and mode and pre-fills a name, and OnChooseName or Submit passes that name to
 * CreateSaveAndLoad. CreateSaveAndLoad frees the slot, picks a unique profile name, makes it
 * active and calls StartGame. StartGame creates the player in the profile's directory and either
 * starts the tutorial battle directly or fades into the "main" scene.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;
using Garvador;
using Garvador.System;
using static Garvador.SaveData;
using System;
using Iratus.GameMenu;
using UnityEngine.SceneManagement;
using Garvador.Battle;




namespace Iratus.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        public Button
        continueButton,

        newGameButton,
        chooseProfileButton;

        ProfilesData profiles;
        public Text activeProfileText;

        public GameObject newGameDialog;
        public GameObject newNameDialog;

        public Text[] profilesOnNewGame;
        public Button[] profileButtons;
        public Button[] deleteButtons;


        public GameObject[] checkedDifficulty;
        public Button[] difficultyButtons;
        public GameObject difficultyScreen;

        public GameObject blocker;
        public ToggleGroup modeToggles;

        /// <summary>
        /// Slot picked in the new-game dialog. It indexes profiles.data.name, which is ordered
        /// newest first, and starts at 0.
        /// </summary>
        int currentIndex;
        /// <summary>
        /// Trimmed name stored by CheckForNextScreen(InputField) and used by ChooseDifficulty.
        /// </summary>
        string name;
        GameDifficulty difficulty;
        GameType mode;

        private void Update()
        {
            // While the name dialog is open, a nonzero Submit axis confirms the name just as
            // OnChooseName does.
            if (newNameDialog.activeSelf && Input.GetAxis("Submit") != 0)
                OnChooseName(newNameDialog.GetComponentInChildren<InputField>());
        }
        public void SetButtonTriggerIn(Animator anim)
        {
            anim.SetBool("needAnimIn", true);
        }

        public void SetButtonTriggerOut(Animator anim)
        {
            anim.SetBool("needAnimIn", false);
        }

        void Start()
        {
            new LoadingMenuSounds();

            profiles = ProfilesData.Instance();
            // The instance may already exist, so this rescans to pick up profile directories
            // changed since it was created.
            profiles.Load();

            NamedProfiles();

            continueButton.onClick.AddListener(LoadGame);
            newGameButton.onClick.AddListener(NewGame);
            chooseProfileButton.onClick.AddListener(OpenProfileChooser);            

            UnitPerkGenerator.Instance();
            InputFieldValidator.StartValidate(newNameDialog.GetComponentInChildren<InputField>());
            InitDifficultyScreen();
            difficultyScreen.SetActive(false);
            // A last completed level of -1 clears that record and opens the difficulty screen at
            // once.
            if (GlobalData.Instance().GetLastComletedLevel() == -1)
            {
                GlobalData.Instance().ClearLastCompletedLevel();
                difficultyScreen.SetActive(true);
            }

        }

        private void InitDifficultyScreen()
        {
            // Example: a finished value of 0 makes one button available, 1 jumps to three, and 2
            // also gives three. Check marks show for indexes below the finished value.
            int maxLevel = (int)GlobalData.Instance().data.maxFinishedDifficulty;
            int maxAvalaibleLevel = maxLevel + 1;
            if (maxLevel == 1)
                maxAvalaibleLevel = 3;
            for (int i = 0; i < checkedDifficulty.Length; i++)
            {
                checkedDifficulty[i].SetActive(maxLevel > i);
            }

            for (int i = 0; i < difficultyButtons.Length; i++)
            {
                bool interactable = maxAvalaibleLevel > i;

                difficultyButtons[i].interactable = interactable;
                difficultyButtons[i].GetComponent<MouseOverScript>().enabled = interactable;
                // A locked button's tooltip names the localized parent object of the button before
                // it.
                difficultyButtons[i].GetComponent<CAUiPopupShowing>().desc += interactable ? string.Empty : $"\n\n<color=red>{string.Format(LocKit.Get("AttentionDifficulty_tooltip").text, LocKit.Get(difficultyButtons[i - 1].transform.parent.name))}</color>";
            }
            // Regardless of the finished level, every button from index 2 onward is then disabled
            // and given the unavailable note, so only indexes 0 and 1 can stay interactable.
            for (int i = 2; i < difficultyButtons.Length; i++)
            {
                Button button = difficultyButtons[i];
                button.interactable = false;
                button.GetComponent<MouseOverScript>().enabled = false;
                CAUiPopupShowing popup = button.GetComponent<CAUiPopupShowing>();
                popup.desc += "\n<color=red>" + LocKit.Get("unavalaibleTal_desc").text + "</color>";
            }
            modeToggles.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            ISoundGiver.me.OnDestroyLevel();
        }


        void NamedProfiles()
        {
            string activeName = profiles.GetActiveProfileName();
            // With no active profile, continue and the profile chooser are disabled. Nothing here
            // enables them again otherwise.
            if(ArrayUtils.IsNullOrEmpty(activeName))
            {
                continueButton.interactable = false;
                chooseProfileButton.interactable = false;
                activeProfileText.text = LocKit.Get("no saves").text;
            } else
            {
                activeProfileText.text = activeName;
            }
            
            // Slots are filled with profile names in list order, and the remaining slots read the
            // localized "New Game".
            for(int i = 0; i < profilesOnNewGame.Length; i++)
            {
                if(i < profiles.data.name.Count)
                {
                    profilesOnNewGame[i].text = profiles.data.name[i];
                } else
                {
                    profilesOnNewGame[i].text = LocKit.Get("New Game").text;
                }
            }
        }

        void OpenProfileChooser()
        {
            blocker.SetActive(true);
            newGameDialog.SetActive(true);
            // Only slots that hold a profile are clickable. The per-iteration copy of i gives each
            // listener its own index instead of the shared loop variable.
            for (int i = 0; i < profileButtons.Length; i++)
            {
                Button button = profileButtons[i];
                if (profiles.data.name.Count > i)
                {
                    button.interactable = true;
                    int currentIndex = i;
                    // NewGame and the chooser reuse the same slot buttons, so old listeners are
                    // cleared before adding new ones.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(()=> {
                        SetActiveProfile(currentIndex);
                    });
                    deleteButtons[i].gameObject.SetActive(true);
                } else
                {
                    button.interactable = false;
                    deleteButtons[i].gameObject.SetActive(false);
                }

            }
        }

        public void CloseWindow(GameObject window)
        {
            window.SetActive(false);
            blocker.SetActive(false);
        }




        void LoadGame()
        {
            // SaveProfile makes sure the active profile's directory exists and returns its path
            // for LoadPlayer.
            GLOBAL.Instance.LoadPlayer(profiles.SaveProfile(profiles.GetActiveProfileName()));
            FadeScreen.Fade(true, () => {
                SceneManager.LoadScene("main");
            });
        }


        void NewGame()
        {
            blocker.SetActive(true);
            // Every slot is clickable here, including occupied ones, whose profile
            // CreateSaveAndLoad later deletes. Delete buttons are hidden.
            for (int i = 0; i < profileButtons.Length; i++)
            {
                Button button = profileButtons[i];
                button.interactable = true;
                int currentIndex = i;
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(()=> {
                    StartChooseNewPlayerName(currentIndex);
                });
                deleteButtons[i].gameObject.SetActive(false);

            }
            newGameDialog.gameObject.SetActive(true);
            
        }

        public void OpenSettings()
        {
            SettingsManager.OpenSettingsMenu();
        }

        public void CheckForNextScreen(InputField newPlayerName)
        {
            name = newPlayerName.text.Trim();
            Debug.Log("Set trim \"" + name +"\"");
            difficultyScreen.SetActive(true);
        }

        public void OnChooseName(InputField nameField)
        {
            CreateSaveAndLoad(nameField.text.Trim(), difficulty, mode);
        }

        public void CheckForNextScreen(int difficulty)
        {
            this.difficulty = (GameDifficulty)difficulty;
            // The mode comes from the object name of the first active toggle, so toggle names must
            // match GameType members or Enum.Parse throws.
            this.mode = modeToggles.AnyTogglesOn() ? (GameType)Enum.Parse(typeof(GameType), modeToggles.ActiveToggles().First().name) : GameType.NONE;
            // The tutorial skips the name dialog and uses a month.day_hour.minute stamp.
            if (this.difficulty == GameDifficulty.Tutorial)
            {
                CreateSaveAndLoad("Tutorial " + GetSaveNameFromDateTime(), GameDifficulty.Tutorial, GameType.NONE);
                return;
            }
            // A mode requires a finished Hard run. Below Hard difficulty a warning is shown and
            // the mode is dropped, but setup continues.
            if (mode != GameType.NONE)
            {
                if (GlobalData.Instance().data.maxFinishedDifficulty < GameDifficulty.Hard)
                {
                    ScUiModalDialog.Init(modeToggles.transform.root).Show("NotFinishedWarning!", "Ok", string.Empty, ScUiModalDialog.Hide);
                    return;
                }
                if (this.difficulty < GameDifficulty.Hard)
                {
                    ScUiModalDialog.Init(modeToggles.transform.root).Show("NotAlowThisDifficultyWithModeWarning!", "Ok", string.Empty, ScUiModalDialog.Hide);
                    mode = GameType.NONE;
                }
            }
            newNameDialog.SetActive(true);
            difficultyScreen.SetActive(false);
            InputField nameField = newNameDialog.GetComponentInChildren<InputField>();
            string oldSaveName;
            // If the slot is occupied, its current name may be offered again; otherwise a fixed
            // string is compared.
            if (profiles.data.name.Count > currentIndex)
                oldSaveName = profiles.data.name[currentIndex];
            else
                oldSaveName = "NONAMELOL";
            int iterator = 0;
            // Offers the first "Game N" that is free or equals the slot's own name. Example: with
            // names "Game 0" and "Game 1" and slot 1 holding "Game 1", "Game 0" is skipped and
            // "Game 1" is offered.
            do
            {
                nameField.text = "Game " + iterator;
                iterator++;
            } while (profiles.data.name.Contains(nameField.text) && nameField.text != oldSaveName);
            nameField.Select();
        }


        string GetSaveNameFromDateTime()
        {
            DateTime now = System.DateTime.Now;
            return $"{now.Month}.{now.Day}_{now.Hour}.{now.Minute}";
        }

        public void CreateSaveAndLoad(string newPlayerName, GameDifficulty difficulty, GameType type)
        {
            Debug.LogWarning("Start game! difficulty: " + difficulty + ", mode: " + type + ", profile: \"" + newPlayerName + "\"");
            // An empty name falls back to "Player " plus the slot index.
            string saveName = string.IsNullOrEmpty(newPlayerName) ? ("Player " + currentIndex) : newPlayerName;
            // Deleting the slot's old profile also rescans the list and reopens the chooser, which
            // the dialog-closing steps below hide again.
            if (profiles.data.name.Count > currentIndex)
                OnDelete(profiles.data.name[currentIndex]);
            if (profiles.data.name.Contains(saveName))
            {
                if (!string.IsNullOrEmpty(newPlayerName))
                {
                    // A typed name gets "(1)" appended repeatedly: "A" becomes "A(1)", then
                    // "A(1)(1)".
                    while (profiles.data.name.Contains(saveName))
                        saveName += "(1)";
                }
                else
                {
                    // Default names try "Player 0" to "Player 4". If all are taken, the loop ends
                    // on "Player 4".
                    for (var i = 0; i < 5; i++)
                    {
                        saveName = "Player " + i;
                        if (!profiles.data.name.Contains(saveName))
                            break;
                    }
                }
            }
            // Only the name is recorded here. StartGame creates the directory through SaveProfile.
            profiles.SetActiveProfile(saveName);

            newGameDialog.SetActive(false);
            newNameDialog.SetActive(false);
            StartGame(difficulty, type);
        }

        public static void StartGame(GameDifficulty difficulty, GameType type)
        {
            if (difficulty == GameDifficulty.Hard)
            {
                var laughSound = SoundManager.Load("VOICE/IRATUS COMBAT/Critical Hit/Mwahahaha", Sound.MixerGroup.Voice);
                SoundManager.Play(null, laughSound);
            }
            // Tutorial games never take a mode, whichever caller passes one.
            if (difficulty == GameDifficulty.Tutorial)
                type = GameType.NONE;
            ProfilesData profilesData = ProfilesData.Instance();
            GLOBAL.Instance.NewPlayer(profilesData.SaveProfile(profilesData.data.activeProfile), difficulty, type);
            if (difficulty == GameDifficulty.Tutorial)
            {
                // The tutorial resets its save to FirstBattle, puts the first four unit entries
                // that have a non-empty sid into the battle party, and starts the first tutorial
                // battle without loading "main". allUnits must have at least four entries.
                GameData.Instance().data.mapIndex = -1;
                var tut = TutorialData.Instance();
                tut.data = new SaveTutorialData() { progress = ETutorialProgress.FirstBattle, showedMsg = new System.Collections.Generic.List<string>() };
                tut.Save("NewGameStarted - Tutorial");


                var units = GameData.Instance().data.allUnits;
                GLOBAL.Instance.UnitsForBattle = new System.Collections.Generic.List<UIUnit>();
                for (var i = 0; i < 4; i++)
                {
                    if (!string.IsNullOrEmpty(units[i].sid))
                        GLOBAL.Instance.UnitsForBattle.Add(units[i]);
                }
                BattleInit.Init(Configs.Battle(Configs.Instance().levelsConfig.firstTutorialBattleSid), null, "Cave_");
            }
            else
                FadeScreen.Fade(true, () => {
                    SceneManager.LoadScene("main");
                });
        }

        public void ChooseDifficulty(int diff)
        {
            // Uses the name stored by CheckForNextScreen(InputField) and the mode left by the last
            // CheckForNextScreen(int).
            CreateSaveAndLoad(name, (GameDifficulty)diff, mode);
        }

        public void StartChooseNewPlayerName(int slotIndex)
        {
            // The slot is only stored here. CreateSaveAndLoad replaces its profile later.
            currentIndex = slotIndex;
            difficultyScreen.SetActive(true);
            newGameDialog.SetActive(false);
        }

        public void SetActiveProfile(int slotNum)
        {
            // slotNum must index an existing profile. The chooser only makes such slots clickable.
            profiles.SetActiveProfile(profiles.data.name[slotNum]);
            activeProfileText.text = profiles.data.activeProfile;
            CloseWindow(newGameDialog);
        }

        public void Exit()
        {
            Application.Quit();
        }

        public void OnDelete(string name)
        {
            profiles.DeleteProfile(name);
            // Slot labels and the chooser are rebuilt because deletion rescans the profile list.
            NamedProfiles();
            OpenProfileChooser();
        }

        public void DeleteSave(int num)
        {
            // The name is read before the dialog opens, so confirming deletes that profile even if
            // the list changes in between.
            string name = profiles.data.name[num];
            ScUiModalDialog.Init(newNameDialog.transform.root).Show(LocKit.Get("delete_profile").text, LocKit.Get("Yes").text, LocKit.Get("No").text, ()=> 
            {
                OnDelete(name);
                ScUiModalDialog.Hide();
            }, ScUiModalDialog.Hide);
        }
    }

}
