/*
 * A UI slot that holds one UIUnit portrait and takes part in drag and drop. Init must run first:
 * the _onSet callback turns a unit (or null for an empty slot) plus the slot's sibling index into
 * the sprite shown. Dragging out empties the slot and hands the unit to the drag. Dropping fills
 * an empty slot or swaps with the current unit. Clicking opens the unit's stats in the craft
 * window.
 */
using System;
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    public class AllyPortrait : MonoBehaviour, IDragAndDropable, IPointerClickHandler
    {

        public Image mainPortrait;
        public Image hoverPortrait;
        public Image healthPointBlack;
        public Image healthPointRed;
        public Text level;
        public GameObject levelGO;
        public Image[] parts;
        private bool onPanel;

        /// <summary>
        /// The slot's position among its siblings, passed to _onSet so each empty place can show
        /// its own sprite.
        /// </summary>
        private int siblingIndex => transform.GetSiblingIndex();

        public Vector2 dragWindowSize => (transform as RectTransform).sizeDelta;

        private UIUnit _unit;
        public UIUnit unit => _unit;
        public bool isEmpty => _unit == null;
        
        private Func<UIUnit, int, Sprite> _onSet;

        /// <summary>
        /// The unit is captured before SetPlace clears _unit, so the drag still carries it.
        /// </summary>
        public object GetItemForDrag(Image[] dragImage, bool empty)
        {
            if (_unit == null)
                return null;
            dragImage[0].enabled = true;
            dragImage[0].sprite = mainPortrait.sprite;
            var overrideResult = _unit;
            SetPlace();
            return overrideResult;
        }

        /// <summary>
        /// Returns true when a dropped unit filled an empty slot. On a swap, the displaced unit
        /// goes back to the caller through dragObject and the result is false. Any non-UIUnit
        /// payload is refused without changes.
        /// </summary>
        public bool SetItemByDrag(ref object dragObject, bool empty)
        {
            if (dragObject is UIUnit dragUnit)
            {
                SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_slot_fill"));
                if (_unit == null)
                {
                    SetElem(dragUnit);
                    // The squad is rechecked only when an empty slot is filled, not on a swap.
                    RefreshSquads();
                    return true;
                }
                var overrideUnit = _unit;
                SetElem(dragUnit);
                dragObject = overrideUnit;
                return false;
            }
            return false;
        }

        public void Init(Func<UIUnit, int, Sprite> onSet, bool onPanel)
        {
            _onSet = onSet;
            levelGO.SetActive(false);
            this.onPanel = onPanel;
        }

        public void SetElem(UIUnit unit)
        {
            // _onSet must already be set by Init, or this throws.
            Sprite sprite = _onSet.Invoke(unit, siblingIndex);
            mainPortrait.sprite = sprite;
            hoverPortrait.sprite = sprite;
            hoverPortrait.gameObject.SetActive(true);
            healthPointBlack.enabled = true;
            healthPointRed.enabled = true;
            
            _unit = unit;
            // healthAmount is used directly as the Image fill amount, which Unity clamps to 0..1.
            healthPointRed.fillAmount = unit.healthAmount;
            UpdateGems();
            UpdateLevel();
        }

        public void UpdateLevel()
        {
            if (_unit != null)
            {
                levelGO.SetActive(true);
                level.text = _unit.GetLevel().ToString();
            }
        }
        
        public void UpdateGems()
        {
            if (_unit == null) return;
            var items = _unit.items;
            // parts must hold at least six images. Slots 0–3 show the unit's first four item gems
            // by rarity, and 4–5 show artefacts. items must have at least four entries.
            for (var i = 0; i < 4; i++)
            {
                parts[i].gameObject.SetActive(true);
                parts[i].sprite = SpritesLoader.LoadGem(items[i].rare);
            }
            var artefacts = _unit.artefacts;
            for (int i = 0; i < 2; i++)
            {
                // An artefact that is null or has an empty sid hides its gem slot.
                if (artefacts[i] == null || artefacts[i].sid.IsNullOrEmpty())
                {
                    parts[i + 4].gameObject.SetActive(false);
                }
                else
                {
                    parts[i + 4].gameObject.SetActive(true);
                    parts[i + 4].sprite = SpritesLoader.LoadGem(artefacts[i].rare);
                }
            }
            UpdateLevel();
        }
        
        public void SetPlace()
        {
            // A null unit asks _onSet for the empty-place sprite at this index.
            Sprite sprite = _onSet.Invoke(null, siblingIndex);
            mainPortrait.sprite = sprite;
            hoverPortrait.gameObject.SetActive(false);
            healthPointBlack.enabled = false;
            healthPointRed.enabled = false;
            _unit = null;
            for (int i = 0; i < 6; i++)
                parts[i].gameObject.SetActive(false);
            levelGO.SetActive(false);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_unit != null)
            {
                // A right click always counts. A left click counts only when it does not end a
                // drag, so dropping a portrait does not open the stats.
                if (eventData.button == PointerEventData.InputButton.Right || (eventData.button == PointerEventData.InputButton.Left && !eventData.dragging))
                {
                    // Stats open when there is no CAMapGame instance, or when it is not paused.
                    if (!CAMapGame.me || !CAMapGame.me.bPause)
                        OpenAllyStat();
                }
            }
        }

        public void OpenAllyStat()
        {
            var uiController = FindObjectOfType<GameMenuUIController>();
            // The craft window is closed first and then opened, so it reopens even if already
            // shown.
            uiController.CloseWindow(uiController.craftWindow.gameObject, false);
            uiController.OpenWindow(uiController.craftWindow.gameObject);
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_bring_up_menu"));
            uiController.blueprintsWindows.unitWindow.SetUnit(_unit, FindObjectOfType<UnitAppearScript>(), this);
        }

        public void RefreshSquads()
        {
            // Only panel slots refresh the squad, and they need an AlliesMenuController among
            // their parents.
            if (onPanel)
                GetComponentInParent<AlliesMenuController>().CheckSquad();
        }
        
    }
}
