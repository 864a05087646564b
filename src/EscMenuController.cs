/*
 * Runs the pause menu, which is loaded as an additive scene over the current one. MenuOpen records
 * the active scene's name, plays an opening sound and loads the menu; the menu's Start marks it
 * open and binds Escape to Resume. Resume unloads the menu, which runs OnDestroy. MainMenu and
 * Exit ask for confirmation only when the recorded scene is the battle scene.
 */
using Garvador;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Iratus.GameMenu;

public class EscMenuController : MonoBehaviour
{
    public static bool b_menuOpen { get; private set; }
    private static string activeSceneName;

    public static void MenuOpen()
    {
        // Read before the additive load, because MainMenu and Exit later compare it with the
        // battle scene name.
        activeSceneName = SceneManager.GetActiveScene().name;

        SoundSet ss2 = SoundManager.LoadSet("UI/ui_bring_up_menu", priority: 0, groupID: "menu", mixerGroup: Sound.MixerGroup.OtherSounds);
        SoundManager.Play(null, ss2.GetNext());

        SceneManager.LoadSceneAsync("EscMenu", LoadSceneMode.Additive);
    }

    void Start()
    {
        new SettingsSounds();

        InputHandler.Instance.RegisterEvent(KeyCode.Escape, Resume, false);
        b_menuOpen = true;
    }

    void OnDestroy()
    {
        // Pops the top of ISoundGiver's shared stack. This balances the giver built in Start only
        // if that giver pushes itself in Init, and Stack.Pop throws on an empty stack.
        ISoundGiver.me.OnDestroyLevel();

        b_menuOpen = false;
    }

    public void Resume()
    {
        SceneManager.UnloadSceneAsync("EscMenu");
    }

    public void Restart()
    {
        ScUiModalDialog.Init(transform.root).Show("Are you really want to restart game?", "OK", "Cancel", () => { GLOBAL.Instance.StartCoroutine(OnRestart()); }, ScUiModalDialog.Hide);
    }

    IEnumerator OnRestart()
    {
        // Waits for the main scene to finish unloading, then builds a fresh save from the current
        // difficulty, game type and squad option before main is loaded again.
        yield return SceneManager.UnloadSceneAsync("main");

        GameData gameData = GameData.Instance();
        gameData.InitNewPlayerSave(gameData.data.gameDifficulty, gameData.data.gameType, gameData.data.startWithSquad);

        SceneManager.LoadScene("main");
    }

    public void MainMenu()
    {
        if (activeSceneName == "battle")
        {
            ScUiModalDialog.Init(transform.root).Show(Garvador.System.LocKit.Get("exitWhenBattle").text, Garvador.System.LocKit.Get("Yes").text, Garvador.System.LocKit.Get("No").text,
                () =>
                {
                    FadeScreen.Fade(true, () => SceneManager.LoadScene("LoadingMenu"));
                },
                ScUiModalDialog.Hide);
        }
        else
        {
            FadeScreen.Fade(true, () => SceneManager.LoadScene("LoadingMenu"));
        }
    }

    public void OpenSettings()
    {
        SettingsManager.OpenSettingsMenu();
    }

    public void Exit()
    {
        if (activeSceneName == "battle")
        {
            ScUiModalDialog.Init(transform.root).Show(Garvador.System.LocKit.Get("exitWhenBattle").text, Garvador.System.LocKit.Get("Yes").text, Garvador.System.LocKit.Get("No").text, OnExit, ScUiModalDialog.Hide);
        }
        else
        {
            OnExit();
        }
    } 
    void OnExit()
    {
        Application.Quit();
    }
}
