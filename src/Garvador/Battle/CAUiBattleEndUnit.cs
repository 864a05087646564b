/*
 * Shows one surviving player unit on the battle-end screen as a mini portrait, with either a death
 * marker or a health overlay scaled by the unit's current health.
 */
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;

namespace Garvador.Battle {
    public class CAUiBattleEndUnit : MonoBehaviour {
        public Image icon;
        public RectTransform rtDie;
        public RectTransform rtHp;

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }

        /// <summary>
        /// Called by the splash screen, which also activates the object itself.
        /// </summary>
        public void Init(Unit _unit) {
            gameObject.SetActive(true);
            icon.sprite = Res.Instance().GetSprite("ui/Portrait_mini/mini_portrait_" + _unit.GetConfigSystem().sid);
            if (_unit.GetHp() > 0) {
                rtDie.gameObject.SetActive(false);
                rtHp.gameObject.SetActive(true);
                // The ratio is clamped to the range 0 to 1 so that overheal or bad values cannot
                // stretch the bar.
                float fRate=(float)_unit.GetHp() / (float)_unit.GetMaxHp();
                if(fRate>1){
                    fRate=1;
                }
                if(fRate<0){
                    fRate=0;
                }
                // The overlay's height is the missing share of health; for example 30 of 40 hp
                // gives fRate 0.75 and a y scale of 0.25.
                rtHp.localScale = new Vector3(1, 1-fRate, 1);
            } else {
                rtDie.gameObject.SetActive(true);
                rtHp.gameObject.SetActive(false);
            }
        }
    }
}
