/*
 * Drives one unit's entry on a battle initiative strip, linking its portrait to the live unit.
 * Init binds the unit, sets up the portrait, caches every child Image and then hands the round to
 * the base initialization. On each Process call, hovering selects the unit and routes a left click
 * to an attack and a right click to the stat window. The entry is then shaded brighter while it is
 * hovered, selected or the current unit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Garvador.System;

namespace Garvador.Battle
{
    public class CAUiInitUnit : CAUiInitObject, IPointerEnterHandler, IPointerExitHandler
    {
        public Unit	unit;
        private bool myActived;
        private bool mouseInMe;

        Image[]	images;
        CAUiPortrait portrait;

	    public CAUiInitUnit()
        {
        }

        /// <summary>
        /// Takes the child Images after portrait.Setup has run, so the list holds whatever images
        /// the portrait has in place at that point.
        /// </summary>
        public void Init(Unit _u, int _round)
        {
            type = EType.Unit;
            unit = _u;
            var image = GetComponent<Image>();

            portrait = this.gameObject.GetComponent<CAUiPortrait>();
            portrait.Setup(_u);
            image = portrait.imagePortrait;

            images = this.gameObject.GetComponentsInChildren<Image>();
			offsetX = 57.5f;

            // Calls the base Init only after type, unit and offsetX are set.
            Init(_round);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseInMe = true;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            mouseInMe = false;
        }

        public override void Process(float _dt)
        {
            // Hovering always marks the entry active; the selection and current-unit checks below
            // can only raise it further.
            myActived = mouseInMe;
            // A released unit skips all of the work below, including base.Process.
            if( unit.IsReleased() ) return;
            if ( mouseInMe == true )
            {
				TorroRen.me.SelectUnitClear();
				TorroRen.me.SelectUnit( unit );

                // The selection is cleared and then set again on every hovered frame, so the info
                // panel follows the hovered unit.
                unit.drawer.unitInfo.UpdateInfo();

                // attack
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    // The left click attacks only when the unit is flagged as a valid ability
                    // target; otherwise it plays the invalid-target effect.
                    if (unit.bAbilityTarget)
                    {
                        TorroRen.me.StartAttack(unit);
                    }
                    else
                    {
                        TorroRen.me.FxUnitInvalidTarget(unit);
                    }
                }
				// unit stats
				else if (Input.GetKeyDown(KeyCode.Mouse1))
				{
					CAUiHud.me.OpenUnitStatWindow(unit);
				}
            }
            else
            {
                TorroRen.me.selectUnitByUiIniciative = false;
            }
            
            if (!myActived && !unit.IsReleased())
            {
                if (unit.bSelected)
                {
                    myActived = true;
                }
                else if (TorroRen.me.GetCurrentUnit() == unit)
                {
                    myActived = true;
                }
            }

            // Active entries use 0.8 grey and inactive ones 0.5, which shows the highlighted unit
            // on the strip.
            if (myActived) 
            {
                color.r = color.g = color.b = 0.8f;
                SetColor(color);
            }
            else
            {
                color.r = color.g = color.b = 0.5f;
                SetColor(color);
            }

            base.Process(_dt);
        }
        protected override void SetColor(Color _color)
        {
            foreach (Image image in images)
            {
                image.color = color;
            }
            base.SetColor(_color);
        }
        /// <summary>
        /// Returns true only for a non-null, unreleased unit with more than zero HP.
        /// </summary>
        public bool IsLife()
        {
            if (unit == null) return false;
            if (unit.IsReleased()) return false;
            if (unit.GetHp() <= 0) return false;
            return true;
        }
    }
}
