/*
 * A map marker made of up to three sprites that shows a hint on hover and fades in a highlight
 * copy of the second sprite. Update drives the fade every frame from the needToShow flag, which
 * both the mouse and pointer enter/exit callbacks set. A pointer press invokes onClick. Drag and
 * drop is handed off to the delegates given to InitDragDelegates. Without those delegates, the
 * marker gives no item for dragging and accepts no drop.
 */
using Iratus;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garvador.Map
{
    public class SpecialEventElement : AHintable, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler, IDragAndDropable
    {
        public delegate object OnGetDragDelegate(Image[] images, bool forAnim = false);
        public delegate bool OnSetDragDelegate(ref object dragObject, bool fromAnim = false);

        public SpriteRenderer BGPlace;
        public SpriteRenderer firstImgPlace;
        public SpriteRenderer secImgPlace;
        public SpriteRenderer highlitedPlace;
        private string header;
        private string description;
        /// <summary>
        /// This starts as true so the first Update fades the highlight out even if the pointer has
        /// never entered.
        /// </summary>
        private bool needToCheck = true;
        public UnityEvent onClick;

        public override bool shouldHint
        {
            get { return true; }
        }
        private bool needToShow;
        
        public bool needToDrag;
        public OnGetDragDelegate onGetDrag;
        public OnSetDragDelegate onSetDrag;
        
		private float speed = 3f;
        private Vector2 size;

        public void Init(Sprite background, Sprite firstImg, Sprite secImg, string hintHeader, string hintDescription)
        {
            gameObject.SetActive(true);
            BGPlace.sprite = background;
            BGPlace.enabled = background != null;

            firstImgPlace.sprite = firstImg;
            firstImgPlace.enabled = firstImg != null;

            secImgPlace.sprite = secImg;
            secImgPlace.enabled = secImg != null;
            
            // The highlight reuses the second image, so no highlight is shown when that image is
            // missing.
            highlitedPlace.sprite = secImg;
            highlitedPlace.enabled = secImg != null;


            // Without a second image, size keeps whatever value an earlier Init left. That value
            // is what dragWindowSize then reports.
            if (secImg)
            {
                size = secImg.rect.size;
            }

            header = hintHeader;
            description = hintDescription;
        }
        

        protected override string GetHintDesc()
        {
            return description;
        }

        protected override string GetHintHeader()
        {
            return header;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onClick.Invoke();
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            needToShow = true;
        }
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            needToShow = true;
        }

        public override void OnMouseExit()
        {
            base.OnMouseExit();
            needToShow = false;
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            needToShow = false;
        }

        private void Update()
        {
            if (needToShow)
            {
                needToCheck = true;
                highlitedPlace.enabled = true;
                // Alpha rises by speed times the frame time until it reaches 0.6. At speed 3 and
                // 60 frames per second, each frame adds 0.05, so it takes about 12 frames. The
                // check comes before the add, so the last step can go slightly over 0.6.
                if (highlitedPlace.color.a < 0.6f)
                {
                    highlitedPlace.color += new Color(0, 0, 0, Time.deltaTime * speed);
                }
            }
            else if(needToCheck)
            {
                // Once alpha reaches zero, the renderer is switched off and needToCheck stops
                // further fading until the next hover.
                highlitedPlace.color -= new Color(0, 0, 0, Time.deltaTime * speed);
                if (highlitedPlace.color.a <= 0)
                {
                    highlitedPlace.enabled = false;
                    needToCheck = false;
                }
            }
        }
        public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public object GetItemForDrag(UnityEngine.UI.Image[] dragImage, bool forAnim = false)
        {
            // The needToDrag flag gates only giving out an item. SetItemByDrag below depends only
            // on whether its delegate is set.
            if (needToDrag && onGetDrag != null)
            {
                return onGetDrag(dragImage, forAnim);
            }
            else
            {
                return null;
            }
        }

        public bool SetItemByDrag(ref object dragObject, bool fromAnim = false)
        {
            if (onSetDrag != null)
            {
                return onSetDrag(ref dragObject, fromAnim);
            }
            else
            {
                return false;
            }
        }

        public void InitDragDelegates(OnGetDragDelegate onGet, OnSetDragDelegate onSet)
        {
            onGetDrag = onGet;
            onSetDrag = onSet;
        }

        public Vector2 dragWindowSize { get { return size; } }
    }
}
