/*
 * Runs the options scene, which OpenSettingsMenu loads additively. Start loads SettingsData,
 * copies it into the sliders and toggles, then wires listeners that write each change back into
 * that object and, for volumes and mutes, straight to CAMusicPlayer. Nothing reaches disk until
 * CloseOptions, bound to Escape, saves the data and unloads the scene. Language buttons only
 * record the locale and recolour their labels, with a warning dialog the first time either is
 * pressed.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Garvador;
using Garvador.System;

public class SettingsManager : MonoBehaviour {
    
    SettingsData data;

    public Scrollbar masterVolumeSlider;
    public Toggle masterMuteToggle;
    public Scrollbar bgMusicVolumeSlider;
    public Toggle bgMusicMuteToggle;
    public Scrollbar effectsMusicVolumeSlider;
    public Toggle effectsMusicMuteToggle;

    public Button ruButton;
    public Text ruButtonText;

    public Button enButton;
    public Text enButtonText;
    public Toggle initialSquad;
    public Toggle subtitles;
    public GameObject testSettings;
    CAMusicPlayer musicPlayer;
    
    
    public static void OpenSettingsMenu () {
        SceneManager.LoadScene ("options", LoadSceneMode.Additive);
    }

    void Start () {
        // The F11 binding to the test panel exists only while CACheatCode.cheatActived is set.
        if (CACheatCode.cheatActived) {
            InputHandler.Instance.RegisterEvent (KeyCode.F11, () => testSettings.SetActive (true));
        }

        var set = new SettingsSounds ();
        InputHandler.Instance.RegisterEvent (KeyCode.Escape, CloseOptions);
        musicPlayer = FindObjectOfType<CAMusicPlayer> ();
        data = SettingsData.Load ();

        // Controls are filled before any listener is added, so these assignments neither push
        // volumes to the player nor change data.
        masterVolumeSlider.value = data.volumeData[CAMusicPlayer.MixerVolume.Master].volume;
        masterMuteToggle.isOn = data.volumeData[CAMusicPlayer.MixerVolume.Master].mute;

        bgMusicVolumeSlider.value = data.volumeData[CAMusicPlayer.MixerVolume.BGMusic].volume;
        bgMusicMuteToggle.isOn = data.volumeData[CAMusicPlayer.MixerVolume.BGMusic].mute;

        effectsMusicVolumeSlider.value = data.volumeData[CAMusicPlayer.MixerVolume.SFX].volume;
        effectsMusicMuteToggle.isOn = data.volumeData[CAMusicPlayer.MixerVolume.SFX].mute;
        initialSquad.isOn = data.generateParty;
        // The saved flag is inverted: a checked toggle means subtitles on.
        subtitles.isOn = !data.switchSubtitlesOff;
        masterVolumeSlider.onValueChanged.AddListener ((value) => {
            ChangeVolumeValue (CAMusicPlayer.MixerVolume.Master, value);
        });

        bgMusicVolumeSlider.onValueChanged.AddListener ((value) => {
            ChangeVolumeValue (CAMusicPlayer.MixerVolume.BGMusic, value);
        });

        effectsMusicVolumeSlider.onValueChanged.AddListener ((value) => {
            ChangeVolumeValue (CAMusicPlayer.MixerVolume.SFX, value);
        });

        masterMuteToggle.onValueChanged.AddListener ((value) => {
            ChangeMuteValue (CAMusicPlayer.MixerVolume.Master, value);
        });

        bgMusicMuteToggle.onValueChanged.AddListener ((value) => {
            ChangeMuteValue (CAMusicPlayer.MixerVolume.BGMusic, value);
        });

        effectsMusicMuteToggle.onValueChanged.AddListener ((value) => {
            ChangeMuteValue (CAMusicPlayer.MixerVolume.SFX, value);
        });

        initialSquad.onValueChanged.AddListener ((value) => {
            data.generateParty = value;
        });

        ruButton.onClick.AddListener (() => {
            data.locale = "russian";
            SetLocaleGraphics (true);
            // Shown once per opening of the scene, since languageWarningShown starts false on each
            // new instance.
            if (!languageWarningShown) {
                ScUiModalDialog.Init(transform.parent).Show (LocKit.Get ("settingsWarning").text, LocKit.Get ("Yes").text, string.Empty, ScUiModalDialog.Hide);
                languageWarningShown = true;
            }
        });

        enButton.onClick.AddListener (() => {
            data.locale = "english";
            SetLocaleGraphics (false);
            if (!languageWarningShown) {
                ScUiModalDialog.Init(transform.parent).Show (LocKit.Get ("settingsWarning").text, LocKit.Get ("Yes").text, string.Empty, ScUiModalDialog.Hide);
                languageWarningShown = true;
            }
        });

        SetLocaleGraphics (data.locale == "russian");
    }

    bool languageWarningShown;

    private void SetLocaleGraphics (bool isRu) {
        // The selected language's label turns red, the other white.
        Color enColor = isRu ? Color.white : Color.red;
        Color ruColor = isRu ? Color.red : Color.white;
        enButtonText.color = enColor;
        ruButtonText.color = ruColor;
    }
    /// <summary>
    /// The new volume is always stored but reaches the mixer only while the channel is unmuted;
    /// ChangeMuteValue sends it when the channel is unmuted.
    /// </summary>
    public void ChangeVolumeValue (CAMusicPlayer.MixerVolume type, float value) {
        data.volumeData[type].volume = value;

        if (!data.volumeData[type].mute) {
            musicPlayer.SetVolume (value, type);
        }
    }

    public void ChangeMuteValue (CAMusicPlayer.MixerVolume type, bool value) {
        data.volumeData[type].mute = value;

        // Muting sends 0; unmuting sends the stored volume, e.g. a stored 0.7 is restored as 0.7.
        float volume = value ? 0f : data.volumeData[type].volume;
        musicPlayer.SetVolume (volume, type);
    }

    public void SetSubtitles (bool isOn) {
        data.switchSubtitlesOff = !isOn;
    }
    /// <summary>
    /// Converts decibels to linear gain, 10^(dB/20); e.g. -6.02 dB gives about 0.5.
    /// </summary>
    private float DbToValue (float dB) {
        float value = Mathf.Pow (10.0f, dB / 20.0f);
        return value;
    }

    /// <summary>
    /// Inverse of DbToValue, 20·log10(value); e.g. 0.5 gives about -6.02 dB. Zero would give
    /// negative infinity, so it maps to -144 dB.
    /// </summary>
    private float ValueToDb (float value) {
        float dB;

        if (value != 0)
            dB = 20.0f * Mathf.Log10 (value);
        else
            dB = -144f;

        return dB;
    }

    /// <summary>
    /// Saves before unloading, so changes made in the scene are written only when the menu closes
    /// through here.
    /// </summary>
    public void CloseOptions () {
        SettingsData.Save (data);
        ISoundGiver.me.OnDestroyLevel ();
        SceneManager.UnloadSceneAsync ("options");
    }

}
namespace Garvador {
    public class SettingsSounds : ISoundGiver {
        /// <summary>
        /// Registers this sound giver with ISoundGiver._me and adds the generic UI click entry.
        /// </summary>
        protected override void Init () {
            ISoundGiver._me.Push (this);
            AddEntry ("ui_button_click_generic", 0, Sound.MixerGroup.UISounds);
        }
    }
}
