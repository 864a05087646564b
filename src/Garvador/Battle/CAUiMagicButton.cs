/*
 * Shows one spell slot on the battle HUD: its icon, whether the player can afford it, whether it
 * is the selected slot, and a hover tooltip. Setup stores the slot index and looks up the spell
 * config. Start must run first, because it caches the button's colours that SetActiveUnitMagic
 * swaps between. A click is ignored while the slot is disabled; otherwise it starts casting by
 * index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Garvador.System;

namespace Garvador.Battle
{
    public class CAUiMagicButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public CAUiAbiltySelector fonActive;
        public Image imageIcon;
        public Button button;
        private int iAbility;
        public bool myAbilityActive;

        private Color  colorNormal;
        private Color  colorHighlighted;

        public Material matEnable;
        public Material matDisnable;

        RectTransform rectTransform;
        private MagicConfig magicConfig;
        private bool bEnabled = true;

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            // Each field holds the other colour's starting value: colorHighlighted keeps the
            // original normal colour and colorNormal keeps the original highlighted colour.
            colorHighlighted = button.colors.normalColor;
            colorNormal = button.colors.highlightedColor;
        }

        /// <summary>
        /// When no config matches the id, the icon stays unchanged and the cost checks fall back to
        /// disabled.
        /// </summary>
        public void Setup(string _sidMagic, int _index)
        {
            iAbility = _index;
            magicConfig = Configs.Magic(_sidMagic);
            if (magicConfig != null)
            {
                SetImage("icons/spells/" + magicConfig.icon);
            }
        }
        public void SetImage(string _nameImage)
        {
            imageIcon.sprite = Res.Instance().GetSprite(_nameImage);
        }

        public void OnBtnSkill()
        {
            if (!bEnabled) return;
            SoundManager.PlaySet( transform, TorroRen.me.battleSounds.fight_skill_chose_player);
            TorroRen.me.StartCastMagic(iAbility);

			// get rid of action done with keyboard
			EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// The local bEnabled hides the field, so the field changes only through SetEnable. The
        /// modifiers apply in order. For a cost of 10, magicCostMore makes 12, magicCostMegaMore
        /// makes 120000, and the talent halves that to 60000. Integer division truncates, so 25
        /// halves to 12.
        /// </summary>
        public void SetEnableByPlayerMana()
        {
            bool bEnabled;
            if (magicConfig == null)
            {
                SetEnable(false);
                return;
            }
            int fMagicCost = magicConfig.cost;
            GameData data = GameData.Instance();
            if (data.IsBuffHave("magicCostMore"))
            {
                fMagicCost = Mathf.RoundToInt(fMagicCost * 1.2f);
            }
            if (data.IsBuffHave("magicCostMegaMore"))
            {
                fMagicCost = Mathf.RoundToInt(fMagicCost * 10000);
            }
            if (data.IsTalantOpen("arcanaAntediluvia"))
            {
                fMagicCost = fMagicCost / 2;
            }
            bEnabled = (TorroRen.me.mana >= fMagicCost);
            SetEnable(bEnabled);
        }
        /// <summary>
        /// Returns early when the state is unchanged. Because the field starts true, a first call
        /// with true leaves the icon's starting material in place.
        /// </summary>
        public void SetEnable(bool _b)
        {
            if (_b == bEnabled) return;
            bEnabled = _b;
            if (_b)
            {
                imageIcon.material = matEnable;
            }
            else
            {
                imageIcon.material = matDisnable;
            }
        }
        public void SetActiveUnitMagic( int _i)
        {
            myAbilityActive = (iAbility == _i);
            if (myAbilityActive)
            {
                fonActive.Show();
            }
            else
            {
                fonActive.Hide();
            }
            // The selected slot gets the button's original highlighted colour as its normal tint,
            // and every other slot gets the original normal colour back.
            var color = button.colors;
            if (!myAbilityActive)
            {
                color.normalColor = colorHighlighted;
            }
            else
            {
                color.normalColor = colorNormal;
            }
            button.colors = color;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (magicConfig == null) return;
            // The tooltip cost applies only the talent halving, not the buff multipliers used in
            // SetEnableByPlayerMana.
            int fMagicCost = magicConfig.cost;
            if (GameData.Instance().IsTalantOpen("arcanaAntediluvia"))
            {
                fMagicCost = fMagicCost / 2;
            }
            CAUiPopupInfo.me.Show("<b><size=18>" + LocKit.Get(magicConfig.name).text + "</size></b>\n" + fMagicCost + " mana\n\n<i>" + LocKit.Get(magicConfig.desc).text + "</i>");
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            CAUiPopupInfo.me.Hide();
        }
    }
}
