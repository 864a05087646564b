/*
 * Shows a unit's portrait with an HP bar scaled by current over max HP. Enemies also get a sanity
 * bar, and other units get up to six rarity gem icons. Setup stores the unit, loads the sprites
 * and sets the bars once. Update then rescales the bars every frame from the stored unit, so the
 * bars only follow a unit after Setup has run.
 */
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;

namespace Garvador.Battle
{
    public class CAUiPortrait : MonoBehaviour
    {
        Unit unit;
        public Image imagePortrait;
        public RectTransform hpBar;
        public RectTransform sanityBar;
        /// <summary>
        /// Gem slots. Setup walks this array's own length, so slots beyond the unit's item array
        /// are hidden.
        /// </summary>
        public Image[] items = new Image[6];

        public void Setup(Unit _unit)
        {
            unit = _unit;
            imagePortrait.sprite = Res.Instance().GetSprite("ui/Portrait/" + _unit.GetConfigSystem().avatar);
            // Bars scale on x only. For example, hp 30 of iMaxHp 120 gives a localScale x of 0.25.
            float hpScale = (float)_unit.currentStat.hp / (float)_unit.currentStat.iMaxHp;
            hpBar.localScale = new Vector3(hpScale, 1, 1);
            if (_unit.IsEnemy())
            {
                sanityBar.gameObject.SetActive(true);
                float sanityScale = (float)_unit.currentStat.sanity / (float)_unit.currentStat.iMaxSanity;
                sanityBar.localScale = new Vector3(sanityScale, 1, 1);
                // Enemies show no gems, so every slot is hidden.
                foreach (var item in items)
                {
                    item.gameObject.SetActive(false);
                }
            }
            else
            {
                sanityBar.gameObject.SetActive(false);

                for (int i = 0; i < items.Length; i++)
                {
                    // A slot is hidden when the unit has no uiUnit, has fewer items than there are
                    // slots, or has an empty item in that position.
                    if (_unit.uiUnit == null || i >= _unit.uiUnit.items.Length || _unit.uiUnit.items[i] == null)
                    {
                        items[i].gameObject.SetActive(false);
                        continue;
                    }
                    // The sprite path ends with the item's rare value, so rare 2 loads
                    // avatar_rar_gem2.
                    string sAvatarItem = "ui/Portrait/Gems/avatar_rar_gem" + _unit.uiUnit.items[i].rare;
                    items[i].sprite = Res.Instance().GetSprite(sAvatarItem);
                    items[i].gameObject.SetActive(true);
                }

            }
        }

        void Update()
        {
            // There is nothing to track until Setup has stored a unit.
            if (unit == null)
                return;
            float hpScale = (float)unit.currentStat.hp / (float)unit.currentStat.iMaxHp;
            hpBar.localScale = new Vector3(hpScale, 1, 1);
            if (unit.IsEnemy())
            {
                float sanityScale = (float)unit.currentStat.sanity / (float)unit.currentStat.iMaxSanity;
                sanityBar.localScale = new Vector3(sanityScale, 1, 1);
            }
        }
    }
}
