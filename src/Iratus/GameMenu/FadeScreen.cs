/*
 * A full-screen black overlay that fades in or out over half a second and then calls a callback.
 * StartFade sets the direction and resets the timer. Update moves the alpha each frame and, once
 * the timer runs out, fires the callback on the following frame. The static Fade goes through the
 * last started instance.
 */
using System;
using Garvador;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    public class FadeScreen : MonoBehaviour
    {
        private int fadeType;

        public bool FadeOutOnAwake = true;
        public Image fadeImage;
        private float timeLeft;
        private float processTime = 0.5f;
        private Action onEndFade;

        public static FadeScreen me;

        void Start()
        {
            me = this;
            // The opening fade from black hides the overlay when it ends. It is queued through
            // GLOBAL.Invoke with 0.2f.
            GLOBAL.Invoke(() =>
            {
                StartFade(false, () => { gameObject.SetActive(false); });
            }, 0.2f);
        }

        void FadeOnStart()
        {
            StartFade(false, () => { gameObject.SetActive(false); });
        }

        public static void Fade(bool needFadeIn, Action onEndFade)
        {
            if(me)
                me.StartFade(needFadeIn, onEndFade);
            else
            {
                // With no instance, the callback runs immediately.
                onEndFade();
            }
        }

        public void StartFade(bool needFadeIn, Action onEndFade)
        {
            gameObject.SetActive(true);

            timeLeft = processTime;
            this.onEndFade = onEndFade;

            // fadeType 1 fades in from clear black, and -1 fades out from opaque black.
            if (needFadeIn)
            {
                fadeType = 1;
                Color c = Color.black;
                c.a = 0;
                fadeImage.color = c;
            }
            else
            {
                fadeType = -1;
                fadeImage.color = Color.black;
            }

        }

        void Update()
        {
            // While idle, onEndFade runs once and is then cleared, unless the callback starts a new
            // fade that sets its own callback.
            if (fadeType == 0)
            {
                if (onEndFade != null)
                {
                    Action callback = onEndFade;
                    onEndFade = null;
                    callback();
                }

                return;
            }

            timeLeft -= Time.smoothDeltaTime;
            Color c = Color.black;
            // With 0.2 s left of 0.5, progress is 0.4, so a fade-out shows alpha 0.4 and a fade-in
            // shows 0.6. Lerp clamps its result, so a timer that overshoots past zero keeps alpha
            // between 0 and 1.
            float progress = timeLeft / processTime;

            if (fadeType == 1)
                progress = 1 - progress;

            c.a = Mathf.Lerp(0, 1, progress);

            fadeImage.color = c;

            if (timeLeft <= 0)
            {
                fadeType = 0;

            }
        }
    }
}
