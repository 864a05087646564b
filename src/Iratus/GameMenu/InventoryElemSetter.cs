/*
 * One inventory slot. It shows an item's background and picture, tints them grey on request, shows
 * a new-item badge, and hands the item to drag-and-drop or to a click handler. SetElem fills the
 * slot and stores the owner's callbacks, and SetPlace empties it and drops them. Items dropped
 * onto the slot are not displayed by it; they go to the callback given to Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Garvador;
using Garvador.Battle;
using UnityEngine.EventSystems;
using UnitPerk = Garvador.Battle.UnitPerk;

namespace Iratus.GameMenu
{
    public class InventoryElemSetter : AHintable, IPointerUpHandler, IPointerDownHandler, IDragAndDropable
    {
        /// <summary>
        /// Whether the badge was last counted as new. SetNewStatus adds or removes the badge image
        /// in the parent GlowEffect only when this flag changes, so the image is listed at most
        /// once.
        /// </summary>
        private bool wasNew = false;

        private Func<Item, bool> onRightClick;
        private Func<Item, Item> onDecreaseItems;
        private Action<Item> onSetElemByDrag;

        public Image rareImage, elemImage, elemHightlight;
        public GameObject elemNew;
        public Image elemNewAdd;

        public MouseOverScript highlightEffect;

        bool _isActive = true;
        public bool isActive
        {
            get { return _isActive; }
            private set { _isActive = value; }
        }

        public Item item { get; private set; }

        public string ItemName
        {
            get { return item != null ? item.sid : "null"; }
        }

        public int GetRarityItem
        {
            get { return item != null ? item.rare : 0; }
        }

        public UnitPerk[] GetItemPerks
        {
            get { return item != null ? item.perks : null; }
        }

        public Vector2 dragWindowSize
        {
            get { return (transform as RectTransform).sizeDelta; }
        }

        public override bool shouldHint
        {
            get { return item != null; }
        }

        public void Init(Action<Item> onSetElemByDrag)
        {
            this.onSetElemByDrag = onSetElemByDrag;
        }

        public void SetElem(Sprite rare, Sprite elem, Item item, Func<Item, bool> onRightClick, Func<Item, Item> onDecreaseCount, bool needGray)
        {
            if (elem == null || item == null)
            {
                SetPlace();
                return;
            }

            // Without a rarity background, the item picture is drawn in the background image
            // itself, and elemImage keeps whatever enabled state it had.
            if (rare == null)
            {
                rareImage.sprite = elem;
            }
            else
            {
                elemImage.enabled = true;

                elemImage.sprite = elem;
                rareImage.sprite = rare;
            }
            rareImage.enabled = true;
            elemHightlight.sprite = elem;

            onDecreaseItems = onDecreaseCount;
            this.item = item;
            this.onRightClick = onRightClick;

            isActive = true;

            // needGray darkens all three images to 20% brightness.
            var color = needGray ? new Color(.2f, .2f, .2f, 1) : Color.white;
            rareImage.color = color;
            elemHightlight.color = color;
            elemImage.color = color;

            highlightEffect.active = true;

            SetNewStatus();
        }

        public void SetPlace()
        {
            rareImage.enabled = false;
            elemImage.enabled = false;

            onRightClick = null;
            onDecreaseItems = null;

            item = null;
            elemNew.SetActive(false);
            highlightEffect.active = false;
            isActive = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // rareImage is enabled only while the slot holds an item, so empty slots ignore
            // clicks.
            if (rareImage.enabled)
            {
                // && binds tighter than ||, so this matches a right click or a left double click.
                // When the handler returns true, the slot is emptied.
                if (eventData.button == PointerEventData.InputButton.Right || eventData.button == PointerEventData.InputButton.Left && eventData.clickCount == 2)
                {
                    if (item != null && onRightClick(item))
                        SetPlace();
                }
            }
        }

        void SetNewStatus()
        {
            if (item != null)
            {
                if (wasNew && !item.isNew)
                    GetComponentInParent<GlowEffect>().myImages.Remove(elemNewAdd);
                else if (!wasNew && item.isNew)
                    GetComponentInParent<GlowEffect>().myImages.Add(elemNewAdd);
                wasNew = item.isNew;
                elemNew.SetActive(item.isNew);
            }
            else
            {
                elemNew.SetActive(false);
            }
        }

        /// <summary>
        /// Copies the slot's look to the drag images, with index 0 as the background and 1 as the
        /// picture, so at least two images are needed. It then notifies the owner through
        /// onDecreaseItems, empties the slot, and returns the item captured before clearing. An
        /// empty slot returns null.
        /// </summary>
        public object GetItemForDrag(Image[] dragImage, bool forAnim)
        {
            if (item == null)
                return null;

            dragImage[0].enabled = rareImage.enabled;
            dragImage[1].enabled = elemImage.enabled;
            dragImage[1].sprite = elemImage.sprite;
            dragImage[0].sprite = rareImage.sprite;

            Item result = item;

            onDecreaseItems(item);
            SetPlace();

            return result;
        }

        public bool SetItemByDrag(ref object dragObject, bool fromAnim)
        {           
            // Any Item is accepted and forwarded, with a fill sound, to the Init callback.
            // Displaying the item is left to that callback.
            if (dragObject is Item)
            {
                SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_slot_fill"));
                
                onSetElemByDrag((Item)dragObject);
                return true;
            }

            return false; // cannot set target
        }

        protected override string GetHintHeader()
        {
            return item.GetHeader();
        }

        protected override string GetHintDesc()
        {
            // Opening the hint counts as seeing the item, so it clears the new flag and hides the
            // badge.
            item.isNew = false;
            SetNewStatus();
            return item.GetDescrition();
        }
    }
}
