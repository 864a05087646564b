/*
 * Battle setup screen. It reloads the last parties and cheat settings from GameData, lists every
 * unit with buttons to add it to either party, and shows each party member as a row with a delete
 * button. Arena buttons, unit rows and party rows all call back through the static
 * CAUIBattleTester.me set in Start. OnButtonPlay turns both parties into sid arrays, copies the
 * cheat controls into GameData, saves under "TestBattleStart" and loads the battle scene.
 */
using Garvador.System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Garvador.BattleTester
{
    public class CAUIArenaButton : MonoBehaviour
    {
        public string arena;
        public Text text;
        public void SetArenaName(string _s)
        {
            arena = _s;
            text.text = _s;
        }
        public void OnBtn()
        {
            // Depends on CAUIBattleTester.Start having set me before any arena button is pressed.
            CAUIBattleTester.me.SelectArena(arena);
        }
    }

    public class CAUIBattleTester : MonoBehaviour
    {
        public static CAUIBattleTester me;
        public GameObject goListUnits;
        public GameObject goListPlayerUnits;
        public GameObject goListEnemyUnits;
        public GameObject goListArenas;
        public Text textArenaName;
        public Toggle toggleCheatNoMiss;
        public Toggle toggleCheatShowDebugInfo;
        public Toggle toggleCheatMoreCrit;
        public InputField textCheatDmgMultipler;
        /// <summary>
        /// Holds references to unit configs. The same unit may appear more than once, and Remove
        /// deletes only the first matching entry.
        /// </summary>
        List<UnitCSystem> partyPlayer = new List<UnitCSystem>();
        List<UnitCSystem> partyEnemy = new List<UnitCSystem>();
        string[] listArenas = new string[]
        {
            "Mine"
            ,"Cave_default"
            ,"Prison_default"
            ,"Lab"
            ,"Mine3"
            ,"Prison2"
        };
        void Start()
        {
            me = this;
            var data = GameData.Instance();
            // Saved sids that Configs.UnitSystem resolves to null are dropped, so the reloaded
            // party can be shorter than the saved one.
            for (int i = 0; i < data.data.partyUnitsPlayer.Length; i++)
            {
                var u = Configs.UnitSystem(data.data.partyUnitsPlayer[i]);
                if (u != null)
                    partyPlayer.Add(u);
            }
            for (int i = 0; i < data.data.partyUnitsEnemy.Length; i++)
            {
                var u = Configs.UnitSystem(data.data.partyUnitsEnemy[i]);
                if (u != null)
                    partyEnemy.Add(u);
            }
            // Must run after both party lists are filled, because it builds the party rows from
            // them.
            SetupUnitList();
            
            for (int i = 0; i < listArenas.Length; i++)
            {
                var go = Res.Instance().InstPref("dev/battleTester/btnArenaSelect");
                go.GetComponent<CAUIArenaButton>().SetArenaName(listArenas[i]);
                go.transform.SetParent(goListArenas.transform, true);
                go.transform.localScale = Vector3.one;
            }

            toggleCheatNoMiss.isOn = data.data.cheatNoMiss;
            toggleCheatShowDebugInfo.isOn = data.data.showDebugInfo;
            toggleCheatMoreCrit.isOn = data.data.cheatMoreCrit;
            // The multiplier is shown as text here and parsed back in OnButtonPlay.
            textCheatDmgMultipler.text = ""+ data.data.cheatDmgMultipler;

            // Shows the saved arena and writes the same value back into GameData.
            SelectArena(data.data.arena);
        }
        public void SelectArena(string _name)
        {            
            textArenaName.text = "Arena: " + _name;            
            var data = GameData.Instance();
            data.data.arena = _name;
        }
        /// <summary>
        /// Adds to the list and also creates the visible row, unlike the delete methods, which
        /// leave row removal to CAUIUnitInParty.
        /// </summary>
        public void AddToPlayerParty(UnitCSystem _unit)
        {
            partyPlayer.Add(_unit);
            var go = Res.Instance().InstPref("dev/battleTester/elUnitInParty");
            go.GetComponent<CAUIUnitInParty>().Init(_unit, false);
            go.transform.SetParent(goListPlayerUnits.transform, true);
            go.transform.localScale = Vector3.one;
        }
        public void AddToEnemyParty(UnitCSystem _unit)
        {
            partyEnemy.Add(_unit);
            var go = Res.Instance().InstPref("dev/battleTester/elUnitInParty");
            go.GetComponent<CAUIUnitInParty>().Init(_unit, true);
            go.transform.SetParent(goListEnemyUnits.transform, true);
            go.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// Removes only the list entry. The row destroys itself in CAUIUnitInParty.OnBtnDel.
        /// </summary>
        public void DelPlayerPartyUnit(UnitCSystem _unit)
        {
            partyPlayer.Remove(_unit);
        }
        public void DelEnemyPartyUnit(UnitCSystem _unit)
        {
            partyEnemy.Remove(_unit);
        }
        void SetupUnitList()
        {
            Configs.Instance();
            var unitList = Configs.GetUnitList();
            for (int i = 0; i < unitList.Count; i++)
            {
                var go = Res.Instance().InstPref("dev/battleTester/elUnitInList");
                var ui = go.GetComponent<CAUIUnitInList>();
                ui.Init(unitList[i]);
                go.transform.SetParent(goListUnits.transform, true);
                go.transform.localScale = Vector3.one;
            }
            for (int i = 0; i < partyPlayer.Count; i++)
            {
                var go = Res.Instance().InstPref("dev/battleTester/elUnitInParty");
                var ui = go.GetComponent<CAUIUnitInParty>();
                ui.Init(partyPlayer[i], false);
                go.transform.SetParent(goListPlayerUnits.transform, true);
                go.transform.localScale = Vector3.one;
            }
            for (int i = 0; i < partyEnemy.Count; i++)
            {
                var go = Res.Instance().InstPref("dev/battleTester/elUnitInParty");
                var ui = go.GetComponent<CAUIUnitInParty>();
                ui.Init(partyEnemy[i], true);
                go.transform.SetParent(goListEnemyUnits.transform, true);
                go.transform.localScale = Vector3.one;
            }
        }
        public void OnButtonPlay()
        {
            var data = GameData.Instance();
            string[] player = new string[partyPlayer.Count];
            string[] enemy = new string[partyEnemy.Count];
            // Party order in the UI lists is kept in the saved sid arrays.
            for (int i = 0; i < player.Length; i++)
            {                
                player[i] = partyPlayer[i].sid;
            }
            for (int i = 0; i < enemy.Length; i++)
            {
                enemy[i] = partyEnemy[i].sid;
            }
            data.data.partyUnitsPlayer = player;
            data.data.partyUnitsEnemy = enemy;
            data.data.cheatNoMiss = toggleCheatNoMiss.isOn;
            data.data.showDebugInfo = toggleCheatShowDebugInfo.isOn;
            data.data.cheatMoreCrit = toggleCheatMoreCrit.isOn;
            // Empty or non-numeric text makes float.Parse throw, and nothing is saved or loaded
            // because Save comes after this line.
            data.data.cheatDmgMultipler = float.Parse(textCheatDmgMultipler.text);
            data.data.fromGLOBAL = false;
            data.Save("TestBattleStart");
            SceneManager.LoadScene("battle");
        }        
    }

    public class CAUIUnitInList : MonoBehaviour
    {
        public Text textName;
        public UnitCSystem config;
        public void Init(UnitCSystem _unitConfig)
        {
            config = _unitConfig;
            textName.text = _unitConfig.sid;
        }
        public void OnBtnToPlayer()
        {
            CAUIBattleTester.me.AddToPlayerParty(config);
        }
        public void OnBtnToEnemy()
        {
            CAUIBattleTester.me.AddToEnemyParty(config);
        }
    }

    public class CAUIUnitInParty:MonoBehaviour
    {
        public Text textName;
        public UnitCSystem config;
        public bool enemyParty;
        public void Init(UnitCSystem _unitConfig, bool _enemy)
        {
            config = _unitConfig;
            enemyParty = _enemy;
            textName.text = config.sid;
        }
        /// <summary>
        /// The enemyParty flag given to Init picks which list loses one matching entry before the
        /// row is destroyed.
        /// </summary>
        public void OnBtnDel()
        {
            if (enemyParty)
                CAUIBattleTester.me.DelEnemyPartyUnit(config);
            else
                CAUIBattleTester.me.DelPlayerPartyUnit(config);
            Destroy(gameObject);
        }
    }
}
