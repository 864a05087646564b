/*
 * Shows the panel and, over two frames, disables its button under a Loading caption with a click
 * sound, then restores it with the Play caption; the button handler loads LoadingMenu.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace Garvador
{
public class CAUiDisclaimerPanel : MonoBehaviour 
{
    public Button button;
    public Text text;

    static bool played;

    IEnumerator OnLoad()
    {
        yield return null;

        played = true;
        button.interactable = false;
        text.text = Garvador.System.LocKit.Get("Loading").text;

        SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_button_click_generic"));

        yield return null;

        button.interactable = true;
        text.text = Garvador.System.LocKit.Get("Play").text;
    }

    public void Init()
	{
        // StartCoroutine needs an active object, so the panel is activated first.
        gameObject.SetActive(true);

        StartCoroutine(OnLoad());
	}

    void Update()
	{

	}
	
	public void OnBtnPlay()
	{
		SceneManager.LoadScene("LoadingMenu");
	}
}
}
