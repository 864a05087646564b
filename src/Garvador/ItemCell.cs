/*
 * A UI slot that shows one Item, can be clicked or dragged in and out, and gives a hint for its
 * item. SetTarget prepares the cell with a rarity background and inactive and active sprites, then
 * empties it. SetChoosen and SetUnchoosen fill and clear item, swap the sprites, and fire
 * onChangeState while the static needToCallOnChange is set. Dragging goes through GetItemForDrag
 * and SetItemByDrag, and a delegate can replace either one; the base versions empty the source
 * cell, and accept a dropped item when sprite names match, handing any displaced item back through
 * the ref drag object.
 */
using System;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvador
{
	public class ItemCell : AHintable, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IDragAndDropable
	{
		public void Init(Action<Item> onclick)
		{
			// Only the first call takes effect, so later calls keep the first callback. OnClick is
			// combined after it, so the caller's callback still sees the item before the cell
			// clears itself.
			if (this.onClick == null)
			{
				this.onClick = onclick;
				this.onClick = (Action<Item>)Delegate.Combine(this.onClick, new Action<Item>(this.OnClick));
			}
		}

		public virtual void OnClick(Item item)
		{
			this.SetUnchoosen();
			popupWindow.Hide();
		}

		public void SetChoosen(Sprite rare, Item item)
		{
			this.rareField.sprite = rare;
			this.rareField.enabled = true;
			this.normalItemField.enabled = true;
			// highlightedItemField keeps whatever enabled state SetUnchoosen left it in.
			this.normalItemField.sprite = this.activeSprite;
			this.highlightedItemField.sprite = this.activeSprite;
			this.item = item;
			if (ItemCell.needToCallOnChange)
			{
				this.onChangeState();
			}
		}

		public void SetUnchoosen()
		{
			this.rareField.sprite = this.defaultRare;
			// With no inactive sprite, the empty cell hides both item images; otherwise it shows
			// the inactive sprite in them.
			if (this.inactiveSprite != null)
			{
				this.normalItemField.enabled = true;
				this.highlightedItemField.enabled = true;
				this.normalItemField.sprite = this.inactiveSprite;
				this.highlightedItemField.sprite = this.inactiveSprite;
			}
			else
			{
				this.normalItemField.enabled = false;
				this.highlightedItemField.enabled = false;
			}
			this.rareField.enabled = false;
			this.item = null;
			if (ItemCell.needToCallOnChange)
			{
				this.onChangeState();
			}
		}

		public void SetTarget(Sprite rare, Sprite inactiveItem, Sprite activeItem)
		{
			base.gameObject.SetActive(true);
			this.defaultRare = rare;
			this.inactiveSprite = inactiveItem;
			this.activeSprite = activeItem;
			// blockedCell may be unassigned here; when present, the chained overlay is cleared.
			if (this.blockedCell)
			{
				this.blockedCell.enabled = false;
			}
			// Always ends empty, so a retargeted cell never keeps a previous item.
			this.SetUnchoosen();
		}

		public void SetChained()
		{
			this.blockedCell.enabled = true;
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
			this.item = null;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// A pointer-up that ends a drag does not count as a click.
			if (eventData.dragging)
			{
				return;
			}
			if (!this.dragAndDropable)
			{
				return;
			}
			if (this.item != null)
			{
				// With Init's callback set, onChangeState fires once from SetUnchoosen inside
				// OnClick and once more below.
				this.onClick(this.item);
				if (ItemCell.needToCallOnChange)
				{
					this.onChangeState();
				}
			}
		}

		public object GetItemForDrag(Image[] dragImage, bool forAnim)
		{
			if (this.overridedGetDraggableAction != null)
			{
				return this.overridedGetDraggableAction(this, dragImage, forAnim);
			}
			return this.GetItemBase(dragImage, forAnim);
		}

		public virtual object GetItemBase(Image[] dragImage, bool forAnim)
		{
			if (!this.dragAndDropable)
			{
				return null;
			}
			if (this.item == null)
			{
				return null;
			}
			// dragImage must hold at least two images: index 0 gets the rarity background and
			// index 1 gets the item sprite.
			dragImage[0].enabled = true;
			dragImage[1].enabled = true;
			dragImage[1].sprite = this.activeSprite;
			// Read before SetUnchoosen, which resets rareField to defaultRare.
			dragImage[0].sprite = this.rareField.sprite;
			Item item = this.item;
			this.SetUnchoosen();
			// For an animation the cell looks empty but keeps its item reference, so BaseSetByDrag
			// can take the same item back through its fromAnim check.
			if (forAnim)
			{
				this.item = item;
			}
			return item;
		}

		public bool SetItemByDrag(ref object dragObject, bool fromAnim)
		{
			if (dragObject is Item)
			{
				// The fill sound plays for any dropped Item, even when the drop is then refused.
				SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_slot_fill"));
				Item item = dragObject as Item;
				bool result;
				if (this.overridedSetDraggableAction != null)
				{
					// Here the override runs only after the base placement succeeds; a false from
					// the base, including a swap, skips it.
					if (this.overridedSetWithBase)
					{
						if (this.BaseSetByDrag(ref dragObject, item, fromAnim))
						{
							result = this.overridedSetDraggableAction(item, this);
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = this.overridedSetDraggableAction(item, this);
					}
				}
				else
				{
					result = this.BaseSetByDrag(ref dragObject, item, fromAnim);
				}
				return result;
			}
			return false;
		}

		public virtual bool BaseSetByDrag(ref object dragObject, Item itemCellObject, bool fromAnim)
		{
			bool accepted = false;
			Item previousItem = this.item;
			// Accepts an item whose sid is a substring of the active sprite's name, or the same
			// item returning from an animation.
			if (this.activeSprite.name.Contains(itemCellObject.sid) || (fromAnim && itemCellObject == this.item))
			{
				this.SetChoosen(SpritesLoader.LoadRareBG(itemCellObject.rare.ToString()), itemCellObject);
				accepted = true;
			}
			else if (this.inactiveSprite.name.Contains("slot"))
			{
				// A cell whose inactive sprite name contains "slot" takes any item: it retargets
				// itself to the item's inventory sprite, with rarity background "1", before
				// filling.
				this.SetTarget(SpritesLoader.LoadRareBG("1"), this.inactiveSprite, SpritesLoader.LoadInventoryElem(itemCellObject.sid));
				this.SetChoosen(SpritesLoader.LoadRareBG(itemCellObject.rare.ToString()), itemCellObject);
				accepted = true;
			}
			// If the cell already held an item, the new item stays but the old one is written into
			// dragObject and false is returned, so the caller continues with the displaced item.
			if (accepted && previousItem != null)
			{
				dragObject = previousItem;
				return false;
			}
			return accepted;
		}

		protected override string GetHintHeader()
		{
			return this.item.GetHeader();
		}

		protected override string GetHintDesc()
		{
			return this.item.GetDescrition();
		}

		public Item item { get; private set; }

		public override bool shouldHint
		{
			get
			{
				return this.item != null;
			}
		}

		public Vector2 dragWindowSize
		{
			get
			{
				return (base.transform as RectTransform).sizeDelta;
			}
		}

		/// <summary>
		/// Static, so one switch covers all cells; turning it off silences onChangeState in
		/// SetChoosen, SetUnchoosen and OnPointerUp.
		/// </summary>
		public static bool needToCallOnChange = true;

		public bool overridedSetWithBase;

		public Image rareField;

		public Image normalItemField;

		public Image highlightedItemField;

		public bool dragAndDropable = true;

		public Image blockedCell;

		protected Sprite inactiveSprite;

		protected Sprite activeSprite;

		protected Sprite defaultRare;

		private Action<Item> onClick;

		/// <summary>
		/// Starts as an empty delegate so it can be invoked without a null check.
		/// </summary>
		public Action onChangeState = delegate()
		{
		};

		/// <summary>
		/// Returns whether the drop is accepted; overridedSetWithBase decides whether the base
		/// placement runs first.
		/// </summary>
		public Func<Item, ItemCell, bool> overridedSetDraggableAction;

		public Func<ItemCell, Image[], bool, object> overridedGetDraggableAction;
	}
}
