/*
 * Plays a video from StreamingAssets/Video with audio routed to the AudioSource on the same
 * object, and raises onStopPlayback when it ends. When needCheck is set, a coroutine polls each
 * frame for a skip input, and the same event fires early. The file name depends on the current
 * language, so the Russian subtitled file is used when one is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Garvador
{
    [RequireComponent(typeof(VideoPlayer))]
    public class CAVideoPlayback : MonoBehaviour
    {
        public bool playOnAwake, needCheck;
        public VideoPlayer player;

        public UnityEngine.Events.UnityEvent onStopPlayback;
        
        public string defaultFileName;
        public string ruSubFileName;
        private bool everPlaying;

        void Start()
        {
            if (playOnAwake)
                Play();
        }

        public void Play()
        {
            player.url = $"file:///{Application.streamingAssetsPath}/Video/" + GetFileName();
            player.audioOutputMode = VideoAudioOutputMode.AudioSource;
            // Needs an AudioSource on this GameObject. Track 0 is sent through it.
            player.SetTargetAudioSource(0, GetComponent<AudioSource>());
            player.Play();
            // These handlers are added on each Play call and never removed.
            player.loopPointReached += s => onStopPlayback.Invoke();
            if (needCheck)
            {
                StartCoroutine(CheckForButton());
                // When the video ends without a skip, this stops the polling coroutine, so a later
                // click does not fire onStopPlayback a second time.
                player.loopPointReached += s => StopAllCoroutines();
            }
        }

        private IEnumerator CheckForButton()
        {
            while (true)
            {
                // Left mouse, Space or Return skip. onStopPlayback fires before the player is
                // stopped, then the coroutine ends.
                if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
                {
                    CancelInvoke();
                    onStopPlayback.Invoke();
                    player.Stop();
                    yield break;
                }
                
                yield return null;
            }
        }

        private string GetFileName()
        {
            // Instance() is called before currentLangue is read.
            System.LocKit.Instance();
            var language = System.LocKit.currentLangue;
            // The Russian file is used only when the language is "russian" and ruSubFileName is
            // non-empty. Otherwise defaultFileName is used.
            if (language == "russian" && !ArrayUtils.IsNullOrEmpty(ruSubFileName))
                return ruSubFileName;
            return defaultFileName;
        }

        public void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
        }
    }
}
