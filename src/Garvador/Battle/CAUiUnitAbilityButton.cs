/*
 * Drives one ability button in the battle HUD. Setup caches the ability's localized name and
 * description, its icon, and a text diagram of the positions it can be used from and the positions
 * it hits. A click asks TorroRen.me whether the ability at iAbility has any target; it then either
 * activates the ability or prints a notice over the current unit. SetEnable swaps the icon
 * material and blocks clicks, SetActiveUnitAbility marks the selected button, and pointer enter
 * and exit show and hide the shared ability popups.
 */
using Garvador.System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvador.Battle
{

    public class CAUiUnitAbilityButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public CAUiAbiltySelector fonActive;
        public Image imageIcon;
        public Button button;
        /// <summary>
        /// Index of this button's ability in the unit's ability list. It is passed to TorroRen for
        /// the target check and activation, and compared in SetActiveUnitAbility.
        /// </summary>
        public int iAbility;

        public bool myAbilityActive = false;

        Color colorNormal;
        Color colorHighlighted;


        public Material matEnable;
        public Material matDisnable;
        string sName;
        string sDesc;
        string sTargets;
        int abilityLevel;
        UnitAbility ability;
        Unit unit;

        private bool bEnabled = true;

        /// <summary>
        /// colorHighlighted receives the button's normal color and colorNormal its highlighted
        /// color. SetActiveUnitAbility then applies them as the normal color of unselected and
        /// selected buttons respectively.
        /// </summary>
        void Start()
        {
            colorHighlighted = button.colors.normalColor;
            colorNormal = button.colors.highlightedColor;
        }

        public void Setup(Unit _unit, UnitAbility _ability)
        {
            unit = _unit;
            ability = _ability;
            // upgrade is zero-based, so upgrade 0 gives abilityLevel 1.
            abilityLevel = _ability.upgrade + 1;

            // Empty keys are kept empty instead of being looked up in LocKit.
            if (string.Empty == _ability.configSystem.name)
                sName = string.Empty;
            else
                sName = LocKit.Get(_ability.configSystem.name).text;
            if (string.Empty == _ability.configSystem.desc)
                sDesc = string.Empty;
            else
                sDesc = LocKit.Get(_ability.configSystem.desc).text;
            // Without an icon name, the image keeps whatever sprite it already has.
            if (string.Empty != _ability.configSystem.icon && _ability.configSystem.icon != null)
            {
                imageIcon.sprite = Res.Instance().GetSprite("icons/unitAbilities/" + _ability.configSystem.icon);
            }

            // Builds a string such as "[_OO_]   [X___]". The first group covers the from positions
            // 3 down to 0 and marks each listed one with O; for example, from {1,2} gives
            // "[_OO_]". The second group covers target positions 0 to 3 and marks each with X.
            sTargets = "[";
            for (int i = 0; i < 4; i++)
            {
                int iFind = global::System.Array.IndexOf(_ability.configBalance.from, 3 - i);
                // IndexOf returns -1 when the position is absent, so this range check decides
                // between O and _.
                if (iFind >= 0 && iFind < _ability.configBalance.from.Length)
                    sTargets += "O";
                else
                    sTargets += "_";
            }

            // An ability whose targetSide is self gets only the first group, for example "[O___]".
            if (_ability.configBalance.targetSide != "self")
            {
                sTargets += "]   [";
                for (int i = 0; i < 4; i++)
                {
                    int iFind = global::System.Array.IndexOf(_ability.configBalance.targets, i);
                    if (iFind >= 0 && iFind < _ability.configBalance.targets.Length)
                        sTargets += "X";
                    else
                        sTargets += "_";
                }
            }
            sTargets += "]";
        }

        public void OnBtnSkill()
        {
            // A disabled button ignores clicks entirely, including the sound.
            if (!bEnabled)
                return;
            SoundManager.PlaySet(transform, TorroRen.me.battleSounds.fight_skill_chose_player);
            if (TorroRen.me.IsHaveTargetForAbility(iAbility))
            {
                TorroRen.me.ActiveUnitAbility(iAbility, true);
            }
            else
            {
                TorroRen.me.GetCurrentUnit().drawer.PrintText("No targets for ability", UnitInfoText.EType.Damage);
            }

            // Clears the EventSystem selection so the button does not stay selected after the
            // click.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        public void SetEnable(bool _b)
        {
            // Repeated calls with the same state change nothing.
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

        public void SetActiveUnitAbility(int _i)
        {
            // Every button receives the same index, and only the one whose iAbility matches shows
            // its highlight background.
            myAbilityActive = (iAbility == _i);
            if (myAbilityActive)
                fonActive.Show();
            else
                fonActive.Hide();
            ColorBlock colors = button.colors;
            if (!myAbilityActive)
                colors.normalColor = colorHighlighted;
            else
                colors.normalColor = colorNormal;
            button.colors = colors;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The general popup is hidden first. The ability popup is then filled with the unit's
            // current stats and the ability's system and balance configs.
            CAUiPopupInfo.me.Hide();
            TorroRen.me.AbilityInfoShow(ability);
            TorroRen.me.abilityPopupInfo.Show(unit.currentStat, ability.configSystem, ability.configBalance, unit);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CAUiPopupInfo.me.Hide();
            TorroRen.me.abilityPopupInfo.Hide();
            TorroRen.me.AbilityInfoShowHide();
        }
    }

}
