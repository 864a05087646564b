/*
 * A single tooltip popup that follows the mouse and shows either a header and description or one
 * sprite. Awake stores the static me and hides the popup, and SetCanvas moves it under a given
 * canvas and camera. Each Show call sets the content and padding, places the popup at the cursor,
 * activates it and calls Update at once. While active, Update runs every frame to track the cursor
 * and rebuild the layout so the size fits the content.
 */
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;

namespace Garvador
{
    public class CAUiPopupInfo : MonoBehaviour
    {
        public static CAUiPopupInfo me;

        public Camera uCamera;
        public RectTransform canvasRT;
        public Text headerText;
        public Text descText;
        public Image image;
        public float maxX = 12;

        RectTransform rectTransform;
        UnityEngine.UI.VerticalLayoutGroup layoutGroup;

        void Awake()
        {
            // me is stored before deactivating, so static callers can reach the popup even while
            // it is hidden.
            me = this;
            gameObject.SetActive(false);

            rectTransform = gameObject.GetComponent<RectTransform>();
            layoutGroup = gameObject.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
        }

        public static void SetCanvas(Camera _camera, Transform _trCanvas)
        {
            me.uCamera = _camera;
            me.transform.parent = _trCanvas;
            me.canvasRT = _trCanvas.GetComponent<RectTransform>();
        }        

        public void Update ()
        {
            var pos = Input.mousePosition;
            // ScreenToWorldPoint needs a depth; z = 10 places the popup 10 units in front of the
            // camera.
            pos.z = 10;
            // uCamera must be assigned while the popup is active, since this line uses it without
            // a check.
            transform.position = uCamera.ScreenToWorldPoint(pos);

            // The layout is forced at once so the popup's size matches new text in the same frame.
            Canvas.ForceUpdateCanvases();
            var layout = gameObject.GetComponent<UnityEngine.UI.LayoutGroup>();
            layout.CalculateLayoutInputHorizontal();
            layout.CalculateLayoutInputVertical();
            layout.SetLayoutHorizontal();
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)layout.transform);
        }

        public void Show(string _descText, string _headerText = null)
        {
            layoutGroup.padding = new RectOffset(30, 30, 20, 20);

            // When both strings count as empty, the popup keeps its previous content and
            // visibility.
            if (ArrayUtils.IsNullOrEmpty(_headerText) && ArrayUtils.IsNullOrEmpty(_descText))
                return;

            if (!ArrayUtils.IsNullOrEmpty(_headerText))
            {                
                headerText.gameObject.SetActive(true);
                headerText.text = _headerText;
            }
            else
            {
                headerText.gameObject.SetActive(false);
            }

            if (!ArrayUtils.IsNullOrEmpty(_descText))
            {
                descText.gameObject.SetActive(true);
                descText.text = _descText;
            }
            else
            {
                descText.gameObject.SetActive(false);
            }

            // The image is optional in text mode and is hidden only if one is assigned.
            if (image)
            {
                image.gameObject.SetActive(false);
            }

            var pos = Input.mousePosition;
            pos.z = 10;

            gameObject.SetActive(true);

            if (uCamera)
            {
                pos = uCamera.ScreenToWorldPoint(pos);
            }
            rectTransform.position = pos;
            
            // Called directly so position and layout are correct on the first frame, before
            // Unity's own Update.
            Update();
        }

        public void Show(Sprite image, Vector2 size)
        {
            // No padding here, so the sprite fills the popup edge to edge.
            layoutGroup.padding = new RectOffset(0, 0, 0, 0);

            if (headerText)
            {
                headerText.gameObject.SetActive(false);
            }

            if (descText)
            {
                descText.gameObject.SetActive(false);
            }

            // Unlike the text version, this Show requires an image to be assigned.
            this.image.gameObject.SetActive(true);

            this.image.sprite = image;

            this.image.rectTransform.sizeDelta = size;

            gameObject.SetActive(true);

            var pos = Input.mousePosition;
            pos.z = 10;

            if (uCamera)
            {
                pos = uCamera.ScreenToWorldPoint(pos);
            }
            rectTransform.position = pos;
            
            Update();
        }

        public void Hide()
        {
            // Unity's overloaded null check makes Hide do nothing once the popup object has been
            // destroyed.
            if (this)
                gameObject.SetActive(false);
        }
    }
}
