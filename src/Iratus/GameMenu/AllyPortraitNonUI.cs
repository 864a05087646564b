/*
 * The world-space counterpart of AllyPortrait. It uses SpriteRenderer and TextMesh instead of UI
 * images, with the same drag, drop, swap and gem display logic. It has no health bars, no squad
 * refresh and no click handling. _onSet is always called with index 0.
 */
using System;
using Garvador;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    public class AllyPortraitNonUI : MonoBehaviour, IDragAndDropable
    {

        public SpriteRenderer mainPortrait;
        public SpriteRenderer hoverPortrait;
        public TextMesh level;
        public GameObject levelGO;
        public SpriteRenderer[] parts;
        
        /// <summary>
        /// Size of the current sprite's rect in pixels.
        /// </summary>
        public Vector2 dragWindowSize => mainPortrait.sprite.rect.size;

        private UIUnit _unit;
        public UIUnit unit => _unit;
        public bool isEmpty => _unit == null;
        
        private Func<UIUnit, int, Sprite> _onSet;

        void Start()
        {
            // The level TextMesh is moved to the "fx" sorting layer with order 230.
            var renderer = level.GetComponent<Renderer>();
            renderer.sortingLayerName = "fx";
            renderer.sortingOrder = 230;
        }
        
        /// <summary>
        /// The unit is captured before SetPlace clears it, so the drag carries the unit and leaves
        /// an empty place.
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
        /// Returns true only when an empty slot is filled. On a swap, the previous unit goes back
        /// through dragObject and the call returns false.
        /// </summary>
        public bool SetItemByDrag(ref object dragObject, bool empty)
        {
            if (dragObject is UIUnit)
            {
                SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_slot_fill"));
                if (_unit == null)
                {
                    SetElem(dragObject as UIUnit);
                    return true;
                }
                var overrideUnit = _unit;
                SetElem(dragObject as UIUnit);
                dragObject = overrideUnit;
                return false;
            }
            return false;
        }

        public void Init(Func<UIUnit, int, Sprite> onSet)
        {
            _onSet = onSet;
            levelGO.SetActive(false);
        }

        public void SetElem(UIUnit unit)
        {
            // Index is always 0 here, unlike the UI version, which passes its sibling index.
            Sprite sprite = _onSet.Invoke(unit, 0);
            mainPortrait.sprite = sprite;
            hoverPortrait.sprite = sprite;
            hoverPortrait.gameObject.SetActive(true);
            
            _unit = unit;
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
            // parts needs six renderers: four item gems, then two artefact gems. items must have
            // at least four entries.
            for (var i = 0; i < 4; i++)
            {
                parts[i].gameObject.SetActive(true);
                parts[i].sprite = SpritesLoader.LoadGem(items[i].rare);
            }
            var artefacts = _unit.artefacts;
            for (int i = 0; i < 2; i++)
            {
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
            // A null unit asks _onSet for the empty-place sprite.
            Sprite sprite = _onSet.Invoke(null, 0);
            mainPortrait.sprite = sprite;
            hoverPortrait.gameObject.SetActive(false);
            _unit = null;
            for (int i = 0; i < 6; i++)
                parts[i].gameObject.SetActive(false);
            levelGO.SetActive(false);
        }

        /// <summary>
        /// Component-wise product: (2,3) and (4,5) give (8,15).
        /// </summary>
        private Vector2 ScaleVector(Vector2 f, Vector2 s)
        {
            return new Vector2
            {
                x = f.x * s.x,
                y = f.y * s.y 
            };
        }
    }
}
