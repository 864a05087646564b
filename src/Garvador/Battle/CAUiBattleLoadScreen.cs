/*
 * Covers the battle scene with a black image when it starts and fades it out. It waits one
 * real-time second, then clears TorroRen.me.waitLoading, then fades the alpha from 1 to 0 and
 * deactivates itself. Unscaled time is used for the wait so that a paused or scaled timescale does
 * not stall it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Battle {
    public class CAUiBattleLoadScreen : MonoBehaviour {
        private enum EProcess {
            StartWait,
            ProcessUnfade,
            GamePlay,
        }

        public Image image;
        EProcess eProcess;
        float timeStart;

        // Use this for initialization
        void Start() {
            // Unscaled time, so the one-second wait still elapses when Time.timeScale is 0.
            timeStart = Time.unscaledTime;

        }

        float unfadeProcess=1;

        // Update is called once per frame
        void Update() {
            switch (eProcess) {
                case EProcess.StartWait:
                    if (Time.unscaledTime - timeStart > 1) {
                        eProcess = EProcess.ProcessUnfade;
                        // Loading is marked as finished at the same moment the fade begins.
                        TorroRen.me.waitLoading = false;
                    }
                    break;
                case EProcess.ProcessUnfade:
                    // Alpha drops at 2 per second, so the fade from 1 to 0 lasts about half a
                    // second.
                    unfadeProcess -= Time.smoothDeltaTime * 2;
                    if (unfadeProcess <= 0) {
                        unfadeProcess = 0;
                        gameObject.SetActive(false);
                        eProcess = EProcess.GamePlay;
                    }
                    image.color = new Color(0,0,0, unfadeProcess);
                    break;
            }
        }
    }
}
