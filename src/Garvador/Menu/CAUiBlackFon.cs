/*
 * Fades a black overlay image in to 70% opacity and back out, and deactivates its GameObject once
 * it is fully hidden. Show and Hide only switch a four-state machine and call Process(0) to apply
 * the current alpha at once. Update then advances the fade each frame. Start stores the instance
 * in the static me and deactivates the object, so callers reach it through me, and Show
 * reactivates it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvador.Menu
{
    public class CAUiBlackFon : MonoBehaviour, IPointerClickHandler
    {
        public static CAUiBlackFon me;
        private const float constSpeed = 10.0f;//скорость появления и исчезания меню с экрана
        private const float constAlpha = .7f;//прозрачность заглушки
        /// <summary>
        /// Only the alpha of this colour is changed, so the overlay stays black.
        /// </summary>
        private Color color = new Color(0, 0, 0, 0);
        private EStatus status;
        private float process;//показывает насколько видно заглушку, 0 - прорачно 1 - полность не прозрачно.
        private Image image;

        private void Start()
        {
            me = this;
            image = GetComponent<Image>();
            gameObject.SetActive(false);
        }

        private void Update()
        {
            Process(Time.smoothDeltaTime);
        }

        /// <summary>
        /// Moves process toward 1 or 0 by constSpeed per second, so a full fade takes about 0.1 s.
        /// Alpha is process times constAlpha; for example, process 0.5 gives alpha 0.35. Hided and
        /// Showed return before the colour is touched.
        /// </summary>
        private void Process(float _dt)
        {
            switch (status)
            {
                case EStatus.Hided:
                    return;
                case EStatus.Showed:
                    return;
                case EStatus.GoShow:
                    process += _dt * constSpeed;
                    if (process >= 1)
                    {
                        status = EStatus.Showed;
                        process = 1;
                    }
                    break;
                case EStatus.GoHide:
                    process -= _dt * constSpeed;
                    if (process <= 0)
                    {
                        status = EStatus.Hided;
                        process = 0;
                        gameObject.SetActive(false);
                    }
                    break;
            }
            color.a = process * constAlpha;
            image.color = color;
        }

        public void Show()
        {
            // Activation comes before the state check because Update, and with it the fade, only
            // runs on an active object.
            gameObject.SetActive(true);
            if (status == EStatus.GoShow || status == EStatus.Showed)
                return;
            status = EStatus.GoShow;
            Process(0);
        }

        /// <summary>
        /// Hide during GoShow fades out from the current process value, not from 1.
        /// </summary>
        public void Hide()
        {
            if (status == EStatus.GoHide || status == EStatus.Hided)
                return;
            status = EStatus.GoHide;
            Process(0);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        private enum EStatus
        {
            Hided,
            GoShow,
            Showed,
            GoHide
        };
    }
}
