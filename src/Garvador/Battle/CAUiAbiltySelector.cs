/*
 * Fades and scales an image in and out as a small state machine that advances once per frame. Show
 * and Hide only choose the target state. Process, called from Update, moves the alpha toward that
 * state, shrinks the image from 1.5x to normal size while it appears, pulses the alpha while it is
 * shown, and deactivates the object once it has faded out. Start records the image's authored
 * alpha as the full level and begins hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Battle
{
    public class CAUiAbiltySelector : MonoBehaviour
    {
        private enum EStatus
        {
            DontSet,
            Hided,
            Showed,
            GoHide,
            GoShow
        }

        [SerializeField]
        private float speedShow = 3.0f;
        [SerializeField]
        private float speedFade = 2.0f;

        private EStatus status = EStatus.DontSet;

        private Color color;
        private float fTopAlpha;

        private Image image;
        private float fCurrentAlpha;
        /// <summary>
        /// Seconds spent in Showed, used as the pulse phase; reset on each finished fade-in so the
        /// pulse starts at its centre.
        /// </summary>
        private float idleTime;

        private void Start()
        {
            image = gameObject.GetComponent<Image>();
            color = image.color;
            fTopAlpha = color.a;
            color.a = 0;
            fCurrentAlpha = 0;
            image.color = color;
            status = EStatus.Hided;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            // Repeated calls while appearing or shown are ignored, so the fade is not restarted
            // from zero.
            if (status == EStatus.Showed || status == EStatus.GoShow)
            {
                return;
            }

            gameObject.SetActive(true);
            status = EStatus.GoShow;
            fCurrentAlpha = 0;
            // A zero step writes alpha 0 and the 1.5x starting scale at once, before the first
            // frame renders.
            Process(0.0f);
        }

        public void Hide()
        {
            // Hiding can interrupt a fade-in or the pulse; the fade-out continues from the current
            // alpha.
            if (status == EStatus.Hided || status == EStatus.GoHide)
            {
                return;
            }
            status = EStatus.GoHide;
        }

        void Process(float _dt)
        {
            switch (status)
            {
                case EStatus.GoShow:
                    fCurrentAlpha += speedShow * _dt;
                    if (fCurrentAlpha >= fTopAlpha)
                    {
                        fCurrentAlpha = fTopAlpha;
                        status = EStatus.Showed;
                        idleTime = 0.0f;
                        transform.localScale = Vector3.one;
                    }
                    else
                    {
                        // Scale falls linearly from 1.5 at alpha 0 to 1 at full alpha; with full
                        // alpha 1 and current 0.3 it is (1-0.3)*0.5+1 = 1.35.
                        var vScale = (1 - fCurrentAlpha / fTopAlpha) * 0.5f + 1;
                        transform.localScale = new Vector3(vScale, vScale, vScale);
                    }
                    color.a = fCurrentAlpha;
                    image.color = color;
                    break;
                case EStatus.GoHide:
                    fCurrentAlpha -= speedFade * _dt;
                    if (fCurrentAlpha <= 0)
                    {
                        fCurrentAlpha = fTopAlpha;
                        status = EStatus.Hided;
                        gameObject.SetActive(false);
                    }
                    color.a = fCurrentAlpha;
                    image.color = color;
                    break;
                case EStatus.Showed:
                    idleTime += _dt;
                    // Alpha swings 0.15 above and below the full level, with a period of about
                    // 1.26 seconds (2π/5).
                    fCurrentAlpha = fTopAlpha + Mathf.Sin(idleTime * 5.0f) * 0.15f;
                    color.a = fCurrentAlpha;
                    image.color = color;
                    break;
                default:
                    break;
            }
        }
        void Update()
        {
            // smoothDeltaTime averages recent frame times, so one long frame does not make the
            // fade jump.
            Process(Time.smoothDeltaTime);
        }
    }
}
