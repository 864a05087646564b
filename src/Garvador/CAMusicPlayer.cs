/*
 * Music player kept alive across scenes as one instance. On each non-additive scene load it
 * switches the mixer snapshot and the music track. Play only records the wanted track and sets the
 * GoDown state. Update then starts the Fade coroutine, which fades out, loads the clip
 * asynchronously, starts it looping and fades back in to full volume. Volume settings from
 * SettingsData reach the mixer as decibels through ValueToDb.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garvador
{
    public class CAMusicPlayer : MonoBehaviour
    {
        static public CAMusicPlayer me = null;
        AudioClip clip;
        UnityEngine.Audio.AudioMixer mainMixer;
        public enum EMusic
        {
            Silence = 0,            
            Menu,
            Room,
            Battle
        }
        private enum EVolume
        {
            GoMax = 0,
            GoDown,            
            Process,            
            Max
        }

        public enum MixerVolume
        {
            Master,
            BGMusic,
            SFX
        }

        float volumeProcess = 1;
        float volumeSpeed = 2;
        EVolume eVolume = EVolume.Max;
        EMusic eMusic;
        AudioSource audioSource;

        void Start()
        {
            // Any later instance destroys itself, so the first player keeps running and keeps its
            // scene-load handlers.
            if (me)
            {
                Destroy(gameObject);
                return;
            }
            me = this;

            mainMixer = Resources.Load<UnityEngine.Audio.AudioMixer>("system/MainMixer");

            audioSource = gameObject.GetComponent<AudioSource>();
            // ChangeSnap is kept separate from ChangeTrack so DisableSwapSnap can unsubscribe it
            // alone.
            SceneManager.sceneLoaded += ChangeSnap;

            var data = SettingsData.Load();
            SetVolume(data, MixerVolume.Master);
            SetVolume(data, MixerVolume.BGMusic);
            SetVolume(data, MixerVolume.SFX);

            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += ChangeTrack;
        }

        static bool m_swapDisabled;
        /// <summary>
        /// The static flag makes repeat calls harmless. The first call needs me to be set, which
        /// Start does.
        /// </summary>
        public static void DisableSwapSnap()
        {
            if (m_swapDisabled)
                return;

            SceneManager.sceneLoaded -= me.ChangeSnap;
            m_swapDisabled = true;
        }

        private void ChangeSnap(Scene scene, LoadSceneMode mode)
        {
            // Additive loads are ignored, so a scene layered on top keeps the current snapshot.
            if (mode == LoadSceneMode.Additive)
                return;

            string snapName = string.Empty;
            switch (scene.name)
            {
                case "main":
                    snapName = "RoomSnap";
                    break;
                case "battle":
                    snapName = "BattleSnap";
                    break;
                case "LoadingMenu":
                    snapName = "MainMenuSnap";
                    break;
                // Scenes not listed here keep whatever snapshot is active.
                default:
                    return;
            }

            ChangeToSnap(snapName);
        }

        public void ChangeToSnap(string snapName, float time = 1f)
        {
            // Uses the mixer of the audio source's output group; this local hides the mainMixer
            // field.
            UnityEngine.Audio.AudioMixer mainMixer = audioSource.outputAudioMixerGroup.audioMixer;
            var snap = mainMixer.FindSnapshot(snapName);
            snap.TransitionTo(time);
        }

        void SetVolume(SettingsData data, MixerVolume type)
        {
            var volumeData = data.volumeData[type];
            // Mute sends 0, which ValueToDb turns into -144 dB.
            float value = volumeData.mute ? 0f : volumeData.volume;
            SetVolume(value, type);
        }

        void ChangeTrack(Scene arg0, LoadSceneMode arg1)
        {
            if (arg1 == LoadSceneMode.Additive)
                return;

            switch(arg0.name)
            {
                case "battle":
                    Play(EMusic.Battle);
                    break;
                case "main":
                    Play(EMusic.Room);
                    break;
                case "LoadingMenu":
                    Play(EMusic.Menu);
                    break;
            }
        }

        /// <summary>
        /// eMusic changes only once Fade starts. Calling Play twice before the next Update simply
        /// replaces musicAfter.
        /// </summary>
        public void Play(EMusic _music)
        {
            if (_music == eMusic)
                return;
            
            musicAfter = _music;
            eVolume = EVolume.GoDown;
        }
        private IEnumerator Fade(EMusic _music)
        {
            if (_music == eMusic)
                yield break;

            string prefName = string.Empty;
            switch(_music)
            {
                case EMusic.Menu:
                    prefName = "1 main menu";
                    break;
                case EMusic.Room:
                    prefName = "2 room";
                    break;
                case EMusic.Battle:
                    prefName = "3 battle";
                    break;
            }
            if (string.IsNullOrEmpty(prefName))
                yield break;

            eMusic = _music;

            var req = Resources.LoadAsync<AudioClip>("music/"+prefName);

            // The fade-out runs only when coming from GoDown. At volumeSpeed 2, going from 1 to 0
            // takes about half a second, and the value may end slightly below 0.
            if (eVolume == EVolume.GoDown)
            {
                eVolume = EVolume.Process;
                while (true)
                {
                    volumeProcess -= Time.smoothDeltaTime * volumeSpeed;
                    audioSource.volume = volumeProcess;
                    if (volumeProcess <= 0)
                        break;
                    yield return null;
                }
            }
            // Marks the fade as running, so Update starts no second coroutine and the fade-in loop
            // below keeps going.
            eVolume = EVolume.Process;
            // Waits for the asynchronous load only after the fade-out, so the old track keeps
            // fading meanwhile.
            yield return req;

            audioSource.clip = req.asset as AudioClip;
            audioSource.loop = true;
            audioSource.Play();

            // Play during the fade-in sets GoDown, which ends this loop. The next Fade then fades
            // down from the current volume instead of from 1.
            while (eVolume == EVolume.Process)
            {
                volumeProcess += Time.smoothDeltaTime * volumeSpeed;
                if (volumeProcess >= 1)
                {
                    volumeProcess = 1;
                    eVolume = EVolume.Max;
                }
                audioSource.volume = volumeProcess;
                yield return null;
            }
        }
        EMusic musicAfter;
        void Update()
        {
            switch (eVolume)
            {
                case EVolume.GoDown:
                case EVolume.GoMax:
                    StartCoroutine(Fade(musicAfter));
                    break;                  
            }
        }
        public void SetVolume(float value, MixerVolume type)
        {
            // The enum name is used as the exposed mixer parameter name: "Master", "BGMusic" or
            // "SFX".
            mainMixer.SetFloat(type.ToString(), ValueToDb(value));
        }
        /// <summary>
        /// Converts linear gain to decibels: 1 gives 0 dB, 0.5 about -6 dB and 0.1 gives -20 dB.
        /// Zero maps to -144 because Log10(0) is negative infinity.
        /// </summary>
        float ValueToDb(float value)
        {
            float result;
            if (value != 0)
                result = 20.0f * Mathf.Log10(value);
            else
                result = -144.0f;
            return result;
        }
    }
}
