/*
 * Watches keyboard input for the sequence Up, Up, Down, Down, Left, Right, Left, Right, B, A.
 * Completing it sets the static cheatActived flag, turns sounds back on and plays a voice clip.
 * After that, F10 loads the autoSaveTester scene. Progress moves at most one step per frame with a
 * fresh key press, and any wrong key sends it back to the start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garvador
{
	public class CACheatCode : MonoBehaviour
	{
        /// <summary>
        /// Static, so the flag holds for every instance and across scene loads; in this class it is
        /// only ever set to true, in CheatsActivate.
        /// </summary>
        public static bool cheatActived = false;

        enum EProgressInput
        {
            Up1,
            Up2,
            Down1,
            Down2,
            Left1,
            Right1,
            Left2,
            Right2,
            B,
            A
        }
        /// <summary>
        /// The key expected next; each state is named after the key that must be pressed to leave
        /// it.
        /// </summary>
        EProgressInput progress = EProgressInput.Up1;

        void Update()
        {
            if (cheatActived)
            {
                // This check runs before the sequence is processed, so F10 does nothing until
                // cheats have been activated.
                if (Input.GetKeyDown(KeyCode.F10))
                {
                    SceneManager.LoadScene("autoSaveTester");
                }
            }


            // Only frames with a new key press move the machine, so holding a key or a frame
            // without input leaves progress unchanged.
            if (Input.anyKeyDown)
            {
                switch (progress)
                {
                    case EProgressInput.Up1:
                        if (Input.GetKeyDown(KeyCode.UpArrow))
                            progress = EProgressInput.Up2;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.Up2:
                        if (Input.GetKeyDown(KeyCode.UpArrow))
                            progress = EProgressInput.Down1;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    // A wrong key goes back to Up1 without being counted as a first step: pressing
                    // Up three times leaves progress at Up1, because the third Up is wrong here
                    // and is discarded.
                    case EProgressInput.Down1:
                        if (Input.GetKeyDown(KeyCode.DownArrow))
                            progress = EProgressInput.Down2;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.Down2:
                        if (Input.GetKeyDown(KeyCode.DownArrow))
                            progress = EProgressInput.Left1;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.Left1:
                        if (Input.GetKeyDown(KeyCode.LeftArrow))
                            progress = EProgressInput.Right1;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.Right1:
                        if (Input.GetKeyDown(KeyCode.RightArrow))
                            progress = EProgressInput.Left2;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.Left2:
                        if (Input.GetKeyDown(KeyCode.LeftArrow))
                            progress = EProgressInput.Right2;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.Right2:
                        if (Input.GetKeyDown(KeyCode.RightArrow))
                            progress = EProgressInput.B;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.B:
                        if (Input.GetKeyDown(KeyCode.B))
                            progress = EProgressInput.A;
                        else
                            progress = EProgressInput.Up1;
                        break;
                    case EProgressInput.A:
                        if (Input.GetKeyDown(KeyCode.A))
                        {
                            // Progress is reset before activating, so the sequence can be entered
                            // again; repeating it replays the sound each time.
                            progress = EProgressInput.Up1;
                            CheatsActivate();
                        }
                        else
                            progress = EProgressInput.Up1;
                        break;
                }
            }
        }

        void CheatsActivate()
        {
            Debug.Log("Cheats Activate");
            // Sounds are forced on first, since SoundManager.Load returns null while soundsOff is
            // set.
            SoundManager.soundsOff = false;
            // GLOBAL.Instance.Start runs only on the first activation; later activations skip it.
            if (!cheatActived) { cheatActived = true; GLOBAL.Instance.Start(); }
            // Play uses the clip at once if it is already loaded, otherwise it plays when loading
            // finishes.
            Sound sound = SoundManager.Load("VOICE/IRATUS COMBAT/Critical Hit/Mwahahaha", Sound.MixerGroup.Voice);
            SoundManager.Play(transform, sound);
		}
    }
}
