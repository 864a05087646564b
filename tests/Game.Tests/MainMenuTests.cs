/*
 * Tests the main menu by writing profile folders and settings to disk, starting the Player from
 * its first registered scene and pressing buttons through the Player's text commands, then
 * checking labels, button states, files, saved settings and the last requested scene. Profile only
 * writes folders, so each test calls it before OpenMenu, which builds the menu that reads them.
 * Some tests call MainMenuController methods directly to pass names or slots the buttons cannot.
 * Static singletons of the game are cleared by reflection where a test needs a value read again
 * from disk.
 */
using System.IO;
using System.Linq;
using Garvador;
using Iratus.MainMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Garvador.SaveData;

namespace Game.Tests
{
	/// <summary>The main menu and settings jobs, driven by the Player's commands on the scenes it builds.</summary>
	public class MainMenuTests : EngineTest
	{
		static void Do(string command) => Player.Program.Run(command);
		static Text Label(string path) => GameObject.Find(path).GetComponent<Text>();
		static bool Interactable(string path) => GameObject.Find(path).GetComponent<Button>().IsInteractable();
		static MainMenuController Menu => Object.FindObjectOfType<MainMenuController>();

		static void Profile(string name, GameDifficulty difficulty = GameDifficulty.Normal)
		{
			Directory.CreateDirectory(Path.Combine(profile, name));
			// The save holds only the difficulty and an empty unit array, which is enough for the
			// menu to list and load the profile.
			File.WriteAllText(Path.Combine(profile, name, "PlayerSave.svf"), JsonUtility.ToJson(new SaveData { gameDifficulty = difficulty, allUnits = new UIUnit[0] }));
			// Each call dates its folder one minute further back per folder present, counting
			// itself: Anna then Bob gives Anna now minus one minute and Bob now minus two, so
			// newest-first order matches call order.
			Directory.SetLastWriteTime(Path.Combine(profile, name), System.DateTime.Now.AddMinutes(-Directory.GetDirectories(profile).Length));
		}

		/// <summary>Starts the Player on the disclaimer and presses Play, with the given hardest difficulty finished.</summary>
		static void OpenMenu(GameDifficulty finished = GameDifficulty.NONE)
		{
			// Set before any scene loads, so the difficulty buttons built by the menu see it.
			GlobalData.Instance().data.maxFinishedDifficulty = finished;
			Player.Scenes.Register();
			SceneManager.LoadScene(Player.Scenes.First);
			// Lets the first scene run for a few frames before Play is pressed.
			EngineLoop.Frames(5);
			Do("click Play");
		}

		[Fact]
		public void EmptyProfileFolderShowsNoSavesAndLocksContinue()
		{
			OpenMenu();
			Assert.Equal("No saves", Label("ActiveProfile").text);
			Assert.False(Interactable("Continue"));
			Assert.False(Interactable("ChooseProfile"));
		}

		[Fact]
		public void FilledProfileFolderListsProfilesNewestFirst()
		{
			Profile("Anna");
			Profile("Bob");
			OpenMenu();
			Assert.Equal("Anna", Label("ActiveProfile").text);
			Do("click NewGame");
			// Two profiles fill the first two slots; the next slot offers a new game.
			Assert.Equal(new[] { "Anna", "Bob", "New game" }, new[] { "Slot0/Text", "Slot1/Text", "Slot2/Text" }.Select(p => Label(p).text));
		}

		[Fact]
		public void NewNormalGameCreatesTheNamedProfileAndRequestsMain()
		{
			OpenMenu(GameDifficulty.Tutorial);
			Do("click NewGame");
			Do("click Slot0");
			Do("click Normal/Choose");
			Assert.Equal("Game 0", GameObject.Find("NewNameDialog/Name").GetComponent<InputField>().text);
			Do("type Name Bob");
			Do("click NewNameDialog/Ok");

			Assert.True(File.Exists(Path.Combine(profile, "Bob", "PlayerSave.svf")));
			Assert.Equal(GameDifficulty.Normal, GameData.Instance().data.gameDifficulty);
			// SceneManager.requested records scene loads in order, so Last is the scene the menu
			// asked for most recently.
			Assert.Equal("main", SceneManager.requested.Last());
		}

		[Fact]
		public void TutorialMakesItsSaveAndRequestsTheFirstTutorialBattle()
		{
			OpenMenu();
			Do("click NewGame");
			Do("click Slot0");
			Do("click Tutorial/Choose");

			var folder = Directory.GetDirectories(profile).Single();
			Assert.StartsWith("Tutorial ", Path.GetFileName(folder));
			Assert.True(File.Exists(Path.Combine(folder, "TutorialSave.svf")));
			Assert.Equal(new[] { "skeleton", "skeleton", "zombie" }, GLOBAL.Instance.UnitsForBattle.Select(u => u.sid));
			Assert.Equal("battle", SceneManager.requested.Last());
		}

		[Fact]
		public void ContinueLoadsTheActiveProfile()
		{
			Profile("Anna", GameDifficulty.Hard);
			OpenMenu();
			Do("click Continue");
			Assert.Equal(GameDifficulty.Hard, GameData.Instance().data.gameDifficulty);
			// The save path is the profile folder with a trailing slash.
			Assert.Equal(Path.Combine(profile, "Anna") + "/", GameData.Instance().savePath);
			Assert.Equal("main", SceneManager.requested.Last());
		}

		[Fact]
		public void ChoosingAProfileMakesItActive()
		{
			Profile("Anna");
			Profile("Bob");
			OpenMenu();
			Do("click ChooseProfile");
			Do("click Slot1");
			Assert.Equal("Bob", Label("ActiveProfile").text);
			Assert.Equal("Bob", ProfilesData.Instance().GetActiveProfileName());
		}

		[Fact]
		public void DeletingASaveAsksFirstAndDeletesOnYes()
		{
			Profile("Anna");
			OpenMenu();
			Do("click ChooseProfile");
			Do("click Delete0");
			// No closes the dialog and leaves the folder; the same button then asks again.
			Do("click modalDialog(Clone)/No");
			Assert.True(Directory.Exists(Path.Combine(profile, "Anna")));
			Do("click Delete0");
			Assert.Equal("Delete this profile?", Label("modalDialog(Clone)/Text").text);
			Do("click modalDialog(Clone)/Yes");
			Assert.False(Directory.Exists(Path.Combine(profile, "Anna")));
			// With its only profile deleted, the menu falls back to the empty label.
			Assert.Equal("No saves", Label("ActiveProfile").text);
		}

		[Fact]
		public void SettingsAreSavedOnCloseAndShownOnTheNextOpening()
		{
			OpenMenu();
			Do("click Settings");
			Do("set MasterVolume 0.25");
			Do("click MusicMute");
			Do("click StartingParty");
			Do("click Subtitles");
			Do("click Russian");
			// Choosing a language opens a dialog, and Yes confirms it.
			Do("click modalDialog(Clone)/Yes");
			Do("click Options/Close");
			Assert.Null(GameObject.Find("Options"));

			var saved = SettingsData.Load();
			// Reading the file back shows that the values were written when the window closed, not
			// only held in memory.
			Assert.Equal((0.25f, true, true, true, "russian"), (saved.volumeData[CAMusicPlayer.MixerVolume.Master].volume,
				saved.volumeData[CAMusicPlayer.MixerVolume.BGMusic].mute, saved.generateParty, saved.switchSubtitlesOff, saved.locale));
			Do("click Settings");
			Assert.Equal(0.25f, GameObject.Find("MasterVolume").GetComponent<Scrollbar>().value);
			Assert.True(GameObject.Find("MusicMute").GetComponent<Toggle>().isOn);
			// The toggle is off while the saved flag is true, so the toggle and the flag are
			// opposites.
			Assert.False(GameObject.Find("Subtitles").GetComponent<Toggle>().isOn);
		}

		[Fact]
		public void ExitEndsThePlayer()
		{
			OpenMenu();
			Do("click Exit");
			Assert.True(Application.isQuitting);
		}

		[Fact]
		public void AnEmptyNameFallsBackToTheSlotAndATakenNameGetsASuffix()
		{
			Profile("Bob");
			OpenMenu();
			Menu.StartChooseNewPlayerName(3);
			Menu.CreateSaveAndLoad("", GameDifficulty.Normal, GameType.NONE);
			// An empty name takes the slot number: slot 3 gives "Player 3".
			Assert.True(Directory.Exists(Path.Combine(profile, "Player 3")));
			EngineLoop.Frames(2);	// the room starts before the menu is opened again

			OpenMenu();
			Menu.StartChooseNewPlayerName(4);
			Menu.CreateSaveAndLoad("Bob", GameDifficulty.Normal, GameType.NONE);
			// "Bob" already exists, so the new profile gets the first free suffix, "Bob(1)".
			Assert.True(Directory.Exists(Path.Combine(profile, "Bob(1)")));
			EngineLoop.Frames(2);

			OpenMenu();
			Menu.StartChooseNewPlayerName(0);	// the slot's own profile makes way, and no other
			Menu.CreateSaveAndLoad("Bob", GameDifficulty.Normal, GameType.NONE);
			// Sorted by name, so the check does not depend on the order the file system lists
			// folders.
			Assert.Equal(new[] { "Bob", "Bob(1)", "Player 3" }, Directory.GetDirectories(profile).Select(Path.GetFileName).Order());
		}

		[Fact]
		public void TheTutorialsEndIsKeptAcrossARestartAndOpensTheDifficultiesOnce()
		{
			GlobalData.SetDataOnEndGame(GameDifficulty.Tutorial);	// as the tutorial's last room does
			typeof(GlobalData).GetField("me", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);	// the next start reads the file

			OpenMenu(GameDifficulty.Tutorial);
			// The first opening after the tutorial's end shows the difficulty screen.
			Assert.True(Menu.difficultyScreen.activeSelf);
			SceneManager.LoadScene("LoadingMenu");
			EngineLoop.Frames(2);
			// Loading the menu scene again leaves it hidden, so the screen appears once.
			Assert.False(Menu.difficultyScreen.activeSelf);
		}

		[Theory]
		[InlineData(GameDifficulty.NONE, true, false)]
		[InlineData(GameDifficulty.Tutorial, true, true)]
		[InlineData(GameDifficulty.Hard, true, true)]
		public void DifficultiesUnlockFromTheHardestFinishedAndHardStaysLocked(GameDifficulty finished, bool tutorial, bool normal)
		{
			OpenMenu(finished);
			Do("click NewGame");
			Do("click Slot0");
			// Across all three cases Hard stays locked; Normal opens once the tutorial or anything
			// harder is finished.
			Assert.Equal((tutorial, normal, false), (Interactable("Tutorial/Choose"), Interactable("Normal/Choose"), Interactable("Hard/Choose")));
		}

		[Fact]
		public void AModeIsRefusedUntilHardIsFinishedAndDroppedBelowHard()
		{
			OpenMenu(GameDifficulty.Tutorial);
			Do("click NewGame");
			Do("click Slot0");
			// The mode toggles start hidden, so the test shows them for the click to find them.
			Menu.modeToggles.gameObject.SetActive(true);
			Do("click Modes/NoManaMode");
			Do("click Normal/Choose");
			Assert.Equal("NotFinishedWarning!", Label("modalDialog(Clone)/Text").text);
			// With only the tutorial finished, the mode blocks the difficulty and the name dialog
			// does not open.
			Assert.Null(GameObject.Find("NewNameDialog"));

			Do("click modalDialog(Clone)/Yes");
			GlobalData.Instance().data.maxFinishedDifficulty = GameDifficulty.Hard;
			Do("click Normal/Choose");
			// With Hard finished, a warning still shows, but the name dialog opens behind it.
			Assert.Equal("NotAlowThisDifficultyWithModeWarning!", Label("modalDialog(Clone)/Text").text);
			Assert.NotNull(GameObject.Find("NewNameDialog"));
		}

		[Theory]
		[InlineData("english", "New game", "Close", "Alchemy")]
		[InlineData("russian", "Новая игра", "Закрыть", "Алхимия")]
		public void TheScenesLabelsAreInTheLanguageOfTheSettings(string locale, string newGame, string close, string alchemy)
		{
			SettingsData.Save(new SettingsData { locale = locale });
			var kit = typeof(Garvador.System.LocKit).GetField("me", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			// Clearing the static instance makes the next use read the saved locale.
			kit.SetValue(null, null);	// the game reads the language once, when it starts
			// The finally clears it again so later tests do not keep this language.
			try
			{
				OpenMenu();
				Do("click Settings");
				Assert.Equal((newGame, close), (Label("NewGame/Text").text, Label("Options/Close/Text").text));
				// Builds a save and opens the room scene, so a label outside the main menu is
				// checked in the same language.
				Main.Save();
				Main.Open();
				Assert.Equal(alchemy, Label("Alchemy/Text").text);
			}
			finally { kit.SetValue(null, null); }
		}
	}
}
