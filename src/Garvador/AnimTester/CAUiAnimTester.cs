/*
 * Shows a button for every configured unit. Pressing one starts a battle where both four-slot
 * parties are filled with that unit, with animation test mode turned on. Start stores the static
 * me that the buttons call back through, so it must run before any click. The chosen setup is
 * written into GameData, saved under "TestBattleStart", and the battle scene is loaded.
 */
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Garvador.AnimTester
{
    public class CAUiAnimTester : MonoBehaviour
    {
        public static CAUiAnimTester me;

        public Transform uTransformContent;

        void Start()
        {
            me = this;            
            Configs.Instance();
            var list = Configs.GetUnitList();
            for (int i = 0; i < list.Count; i++)
            {
                var go = Res.Instance().InstPref("dev/battleTester/animButton");
                var ui = go.GetComponent<CAUiAnimTesterButton>();
                ui.Init(list[i]);
                // With worldPositionStays set to true, parenting keeps the world scale, so the
                // local scale is reset to one afterwards.
                go.transform.SetParent(uTransformContent, true);
                go.transform.localScale = Vector3.one;
            }
        }

        public void OnClickUnit(UnitCSystem _unit)
        {
            var data = GameData.Instance();
            string[] player = new string[4];
            string[] enemy = new string[4];
            for (int i = 0; i < player.Length; i++)
            {
                player[i] = _unit.sid;
                enemy[i] = _unit.sid;
            }   
                        
            data.data.partyUnitsPlayer = player;
            data.data.partyUnitsEnemy = enemy;
            // Misses are turned off and the damage multiplier is kept at 1, so animations play on
            // every hit without altered numbers.
            data.data.cheatNoMiss = true;
            data.data.showDebugInfo = false;
            data.data.cheatMoreCrit = false;
            data.data.cheatDmgMultipler = 1f;
            data.data.fromGLOBAL = false;
            
            data.Save("TestBattleStart");
            SceneManager.LoadScene("battle");
        }
    }

    public class CAUiAnimTesterButton :MonoBehaviour
    {
        public Text text;
        UnitCSystem unit;
        public void Init(UnitCSystem _unit)
        {
            unit = _unit;
            text.text = _unit.sid;
        }
        public void OnButton()
        {
            // The flag is set before OnClickUnit, so it is already in place when the battle scene
            // loads.
            GLOBAL.Instance.animationTestMode = true;
            CAUiAnimTester.me.OnClickUnit(unit);
        }
    }
}
