/*
 * Map hover popup with text and avatar images. It only works after F11 has toggled canShow while
 * CACheatCode.cheatActived is set. Start registers the key, publishes the instance in the static
 * me and hides the object. Show skips text equal to currentText, places the popup at the mouse
 * inside parentRT using the camera named CameraMapUI, and fills avatars from the given names.
 */
using System;
using System.Collections.Generic;
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Map
{
    public class CAUiMapPopupInfo : MonoBehaviour
    {
        bool canShow = false;

        /// <summary>
        /// Assigned in Start, so other code can only reach the popup through it after this
        /// component has started.
        /// </summary>
        public static CAUiMapPopupInfo me;

        public Canvas canvas;
        public Text text;
        public string currentText = string.Empty;

        public RectTransform parentRT;

        RectTransform rectTransform;

        public Image[] avatars;

        void Start()
        {
            InputHandler.Instance.RegisterEvent(KeyCode.F11, SwitchShow, false);

            me = this;
            gameObject.SetActive(false);
            rectTransform = gameObject.GetComponent<RectTransform>();
        }

        void SwitchShow()
        {
            if (CACheatCode.cheatActived)
                canShow = !canShow;
        }

        private void _Update()
        {
            Canvas.ForceUpdateCanvases();
        }

        public void Show(string _text, List<string> texAvatars)
        {
            if (!canShow)
                return;
            if (currentText == _text)
                return;

            Vector3 vector = Input.mousePosition;
            vector.z = -10f;
            // Names beginning with elite_ lose those six characters, so elite_x loads the same
            // avatar as x. The caller's list is changed in place.
            for (int i = 0; i < texAvatars.Count; i++)
                if (texAvatars[i].StartsWith("elite_"))
                    texAvatars[i] = texAvatars[i].Substring(6);
            gameObject.SetActive(true);
            text.text = _text;
            RectTransform parent = this.parentRT;
            Camera uiCamera = Array.Find<Camera>(Camera.allCameras, (Camera c) => { return c.name == "CameraMapUI"; });
            Vector3 v3 = uiCamera.ScreenToWorldPoint(vector);
            Vector2 localPoint;
            // Converts the mouse position into parentRT's local space so that the popup's anchored
            // position follows the cursor.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, Input.mousePosition, uiCamera, out localPoint);
            rectTransform.anchoredPosition = localPoint;
            // The list must not be longer than avatars. Any avatar images past the list's count
            // are hidden.
            for (int i = 0; i < texAvatars.Count; i++)
            {
                avatars[i].sprite = Res.Instance().GetSprite("ui/MapAvatars/" + texAvatars[i]);
                avatars[i].gameObject.SetActive(true);
            }
            for (int i = texAvatars.Count; i < avatars.Length; i++)
            {
                avatars[i].gameObject.SetActive(false);
            }
            // Forces a canvas update so the new text and images are laid out immediately.
            _Update();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
