/*
 * Moves a shared overlay with two images across the screen while an item is carried between
 * IDragAndDropable objects, either following the mouse in a manual drag or along an eased path in
 * a scripted animation. A manual drag runs OnBeginDrag, OnDrag and OnEndDrag from pointer events;
 * the source hands over the item through GetItemForDrag and EndDrag offers it to the target,
 * falling back to the source. nowDrag is the lock both paths check, so a running drag, animation
 * or LockCustomAnim keeps new ones from starting. A repeating poll also ends a manual drag once
 * the left button is no longer held.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Iratus.GameMenu;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Iratus.GameMenu
{
    public class DragAndDropController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; with several instances the last to wake wins.
        /// </summary>
        public static DragAndDropController Instance { get; private set; }

        public bool nowDrag { get; private set; }
        /// <summary>
        /// True only during CustomDragAnimation; OnEndDrag ignores pointer events while it is set.
        /// </summary>
        public bool nowCustomAnimDrag { get; private set; }


        private IDragAndDropable startDragObject;
        /// <summary>
        /// Item being carried, as returned by the begin callback; null means no drag holds an item.
        /// </summary>
        private object draggableObject;

        public Image bgImage;
        public Image itemImage;
        public new Camera camera;

        public float customAnimationDuration;
        public float customAnimationSpeed;


        public delegate bool OnEndDragFunc(ref object draggableObject, bool isAnim);
        /// <summary>
        /// Kept only while an animation runs and cleared at its end.
        /// </summary>
        private System.Func<Image[], bool, object> currentOnBeginDrag;

        /// <summary>
        /// Hides Component.transform with the RectTransform cast in Awake; all positioning below
        /// uses it.
        /// </summary>
        private RectTransform transform;

        void Awake()
        {
            Instance = this;

            transform = base.transform as RectTransform;

            // The images start hidden and are hidden again after every drag; begin callbacks
            // receive them to fill in.
            bgImage.enabled = false;
            itemImage.enabled = false;
        }


        public void OnBeginDrag(BaseEventData data)
        {
            // Overloads taking BaseEventData suit EventTrigger bindings; they cast to
            // PointerEventData, which gives null for non-pointer events.
            OnBeginDrag(data as PointerEventData);
        }

        public void OnDrag(BaseEventData data)
        {
            OnDrag(data as PointerEventData);
        }

        public void OnEndDrag(BaseEventData data)
        {
            OnEndDrag(data as PointerEventData);
        }

        public void StartDragAnimation(Vector2 startPos, Vector2 endPos, Vector2 windowSize, System.Func<Image[], bool, object> onBeginDrag, OnEndDragFunc onEndDrag)
        {
            var anim = CustomDragAnimation(startPos, endPos, windowSize, onBeginDrag, onEndDrag);
            StartCoroutine(anim);
        }

        public void TemporaryChangeDuration(float newDur, float longs)
        {
            float oldDur = customAnimationDuration;
            customAnimationDuration = newDur;
            // Captures the previous duration so the callback passed to GLOBAL.Invoke can put it
            // back.
            Garvador.GLOBAL.Invoke(() => { customAnimationDuration = oldDur; }, longs);
        }

        public void LockCustomAnim(float time)
        {
            // Sets the shared lock that blocks new drags and animations; the callback passed to
            // GLOBAL.Invoke clears it.
            nowDrag = true;
            Garvador.GLOBAL.Invoke(() => { nowDrag = false; }, time);
        }

        IEnumerator CustomDragAnimation(Vector2 startPos, Vector2 endPos, Vector2 windowSize, System.Func<Image[], bool, object> onBeginDrag, OnEndDragFunc onEndDrag)
        {
            if (nowDrag)
                yield break;

            // World positions are converted with Camera.main, not the camera field.
            startPos = Camera.main.WorldToScreenPoint(startPos);
            endPos = Camera.main.WorldToScreenPoint(endPos);

            // true tells the callback this is an animated drag; a null result cancels before any
            // flag is set.
            draggableObject = onBeginDrag(new Image[] { bgImage, itemImage }, true);

            if (draggableObject == null)
                yield break;

            nowDrag = true;
            // The game menu can't close while the animation runs; closing is allowed again at the
            // end.
            GameMenuUIController.me.canClose = false;
            nowCustomAnimDrag = true;
            currentOnBeginDrag = onBeginDrag;

            // Resizes this controller's rect, whereas a manual drag resizes bgImage.
            transform.sizeDelta = windowSize;

            float currentTime = 0f;
            while (currentTime < customAnimationDuration)
            {
                float t = currentTime / customAnimationDuration;
                // Smoothstep easing: t 0.25 gives 0.156 and t 0.5 gives 0.5, so the overlay starts
                // and stops slowly. With a duration of 0 or less the loop is skipped and the end
                // callback runs at once.
                transform.position = Vector3.Lerp(startPos, endPos, t * t * (3f - 2f * t));

                yield return null;
                // Time is added after the frame yield, so the first frame draws at the start
                // position.
                currentTime += Time.smoothDeltaTime;
            }

            // The callback's return value is ignored; unlike EndDrag, nothing falls back to a
            // source.
            onEndDrag(ref draggableObject, true);

            nowDrag = false;
            nowCustomAnimDrag = false;
            draggableObject = null;

            bgImage.enabled = false;
            itemImage.enabled = false;

            currentOnBeginDrag = null;
            GameMenuUIController.me.canClose = true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (nowDrag)
            {
                return;
            }

            // The first hovered object with an IDragAndDropable component becomes the source.
            var obj = eventData.hovered.Find((ev) => ev.GetComponent<IDragAndDropable>() != null);

            if (obj == null)
                return;

            startDragObject = obj.GetComponent<IDragAndDropable>();
            // false marks a manual drag; a null item cancels and clears the source.
            draggableObject = startDragObject.GetItemForDrag(new Image[] { bgImage, itemImage }, false);

            if (draggableObject == null)
            {
                startDragObject = null;
                return;
            }

            gameObject.SetActive(true);
            // The background takes the source's dragWindowSize.
            bgImage.rectTransform.sizeDelta = startDragObject.dragWindowSize;

            // Polls every 0.2 s, starting after 0.2 s; EndDrag stops it with CancelInvoke.
            InvokeRepeating("CheckForEndDrag", 0.2f, 0.2f);//check mouse up
            nowDrag = true;

        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            Vector3 pos = Input.mousePosition;
            pos.z = 0f;
            // The mouse's screen position, with z reset to 0, becomes the overlay's position.
            transform.position = pos;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Ignored during an animation, which ends through its own callback.
            if (eventData.button != PointerEventData.InputButton.Left || draggableObject == null || nowCustomAnimDrag)
                return;

            if (startDragObject == null)
            {
                return;
            }

            IDragAndDropable endObject;

            var obj = eventData.hovered.Find((ev) => ev.GetComponent<IDragAndDropable>() != null);

            if (obj == null)
                endObject = startDragObject;
            else
                endObject = obj.GetComponent<IDragAndDropable>();

            EndDrag(endObject);
        }

        private void EndDrag(IDragAndDropable endObject)
        {
            // draggableObject is passed by ref, so whatever the target leaves in it is what the
            // source gets back when the target refuses.
            if (!endObject.SetItemByDrag(ref draggableObject, false))
            {
                startDragObject.SetItemByDrag(ref draggableObject, false);
            }

            startDragObject = null;
            draggableObject = null;

            bgImage.enabled = false;
            itemImage.enabled = false;

            nowDrag = false;

            // CancelInvoke with no arguments stops every pending Invoke on this component,
            // including the CheckForEndDrag poll.
            CancelInvoke();
        }

        private void CheckForEndDrag()
        {
            Debug.Log("CheckForEndDrag");
            if (!Input.GetMouseButton(0))
            {
                // A released button ends the drag by offering the item back to the source.
                EndDrag(startDragObject);
            }
        }

    }

}
