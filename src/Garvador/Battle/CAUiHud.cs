/*
 * Drives the battle heads-up display: one panel shows the unit whose turn it is, the other the
 * selected target, each with stat texts and a grid of buff icons, plus ability buttons, magic
 * buttons, a mana bar and a mega-resource counter. Start stores the instance in the static me
 * field, numbers the ability buttons by child order and creates the unit-stat window, and Setup
 * then fills the first magic tab. SetupUnit and SetupTargetUnit remember their units so
 * UpdateUnitInfo can redraw both panels later. Magic, mana, surrender and item prompts read from
 * or call into TorroRen.me, so it must exist before those methods run. Process is not a Unity
 * message, so an outside caller must run it each frame; it animates the mana display toward the
 * value last set by UpdateManaBar.
 */
using Iratus.GameMenu;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Battle
{
	public class CAUiHud : MonoBehaviour
	{
		/// <summary>
		/// Set to this instance in Start and stays null until then.
		/// </summary>
		public static CAUiHud me;
		public GameObject skillBtnContainer;
		public CAUiPortrait portraitUnit;
		public CAUiPortrait portraitTarget;
		public Text heroName;
		public Text heroInitiative;
		public Text heroAttack;
		public Text heroDread;
		public Text heroAccuracy;
		public Text heroLuck;
		public Text heroArmor;
		public Text heroDodge;
		public Text heroWard;
		public Text heroHp;

		public Text targetName;
		public Text targetInitiative;
		public Text targetAttack;
		public Text targetDread;
		public Text targetAccuracy;
		public Text targetLuck;
		public Text targetArmor;
		public Text targetDodge;
		public Text targetWard;
		public GameObject goTargetImgSanity;
		public GameObject goTargetImgDread;
		public Text targetEscape;
		public GameObject goEscape;
		public Text targetEnrage;
		public GameObject goEnrage;
		public Text targetHp;
		public Text targetSanity;
		public Text textMana;
		public Image imageMana;
		public Image imageManaLine;
		public Text textMegaResource;
		public Image imageMegaResource;

		/// <summary>
		/// Filled in Start from skillBtnContainer's children; button i stands for ability slot i,
		/// so SetupUnit expects at least as many buttons as the unit's config has abilities.
		/// </summary>
		CAUiUnitAbilityButton[] abilitiesButtons;
		public CAUiMagicButton[] magicButtons;

		/// <summary>
		/// Remembered by SetupTargetUnit so UpdateUnitInfo can redraw the target panel; may be null
		/// when nothing is targeted.
		/// </summary>
		private Unit targetUnit = null;

		public GameObject goDebugLog;
		public ReadyUnitStatWindow unitStatWindow;
		public UnitAppearScript unitAppearScript;
		public Button[] btnMagicsTabs;
		public Transform trBuffGridTarget;
		public Transform trBuffGridHero;
		public GameObject btnSurrender;
		/// <summary>
		/// Icons now shown for the target and for the active unit; one entry per distinct buff
		/// icon, and one entry can stand for several buffs.
		/// </summary>
		List<CAUiBuffIconInHud> listTargetBuffs = new List<CAUiBuffIconInHud>();
		List<CAUiBuffIconInHud> listHeroBuffs = new List<CAUiBuffIconInHud>();

		CAUiEncyclopedia encyclopedia;

		// Start is called before the first frame update
		void Start()
		{
            // The surrender button stays hidden only in the tutorial difficulty.
            btnSurrender.SetActive(GameData.Instance().data.gameDifficulty != SaveData.GameDifficulty.Tutorial);
			me = this;
			// The index follows the order GetComponentsInChildren returns, which is the hierarchy
			// order under the container.
			abilitiesButtons = skillBtnContainer.GetComponentsInChildren<CAUiUnitAbilityButton>();
			for ( int i=0; i< abilitiesButtons.Length; ++i )
			{
				abilitiesButtons[i].iAbility = i;
			}

			InstatiateUnitStatsWindow();
		}

		public void Setup()
		{
			SelectMagicsTab(0);
		}

		/// <summary>
		/// Linear search that matches on the config icon, so two different buffs sharing an icon
		/// resolve to the same HUD entry; returns null when nothing matches.
		/// </summary>
		CAUiBuffIconInHud GetBuffByIcon(List<CAUiBuffIconInHud> listTB, UnitBuff _buff)
		{
			foreach(CAUiBuffIconInHud t in listTB)
			{
				if ( t.buff.config.icon == _buff.config.icon)
				{
					return t;
				}
			}

			return null;
		}

		//Update BuffsIcons
		void SetupBuffs(List<CAUiBuffIconInHud> listTB, Unit unit, Transform _rt)
		{
			//Clear
			for ( int i=0; i<listTB.Count; ++i)
			{
				Destroy(listTB[i]);
			}
			listTB.Clear();
			// The first buff with a given icon creates a new icon under _rt, and later buffs with
			// the same icon are added to that icon's listBuffs. Example: three buffs where two
			// share an icon give two icons, one of them listing two buffs.
			foreach(UnitBuff b in unit.buffs )
			{
				CAUiBuffIconInHud h = GetBuffByIcon(listTB, b);
				if ( null == h )
				{
					GameObject go = Garvador.System.Res.Instance().InstPref("ui/buffIconInHud");
					h = go.GetComponent<CAUiBuffIconInHud>();
					h.Setup(b);

					// SetParent keeps the world transform by default, so scale, rotation and
					// position are reset afterwards to take the grid's local space.
					go.transform.SetParent(_rt);
					go.transform.localScale = Vector3.one;
					go.transform.localEulerAngles = Vector3.zero;
					go.transform.localPosition = Vector3.zero;
					listTB.Add(h);
				}else{
					h.listBuffs.Add(b);
				}
			}
		}


		/// <summary>
		/// Destroys the previous target's icons first, then either blanks the panel for a null unit
		/// or fills every stat from the unit's current stats.
		/// </summary>
		public void SetupTargetUnit(Unit unit)
		{
			targetUnit = unit;
			//Clear
			for ( int i=0; i<listTargetBuffs.Count; ++i)
			{
				Destroy(listTargetBuffs[i].gameObject);
			}

			listTargetBuffs.Clear();

			if ( null == unit)
			{
				portraitTarget.gameObject.SetActive(false);
				targetName.text = string.Empty;
				targetInitiative.text = string.Empty;
				targetAttack.text = string.Empty;
				targetDread.text = string.Empty;
				targetAccuracy.text = string.Empty;
				targetLuck.text = string.Empty;
				targetArmor.text = string.Empty;
				targetDodge.text = string.Empty;
				targetWard.text = string.Empty;
				targetHp.gameObject.SetActive(false);
				targetSanity.gameObject.SetActive(false);
				goEscape.SetActive(false);
				goEnrage.SetActive(false);
				return;
			}

			portraitTarget.gameObject.SetActive(true);
			portraitTarget.Setup( unit );
			// A negative x scale mirrors enemy portraits horizontally.
			if ( unit.IsEnemy() )
			{
				portraitTarget.imagePortrait.transform.localScale = new Vector3(-1,1,1);
			} else {
				portraitTarget.imagePortrait.transform.localScale = new Vector3(1,1,1);
			}

			int damMin, damMax, dreadMin, dreadMax;
			unit.currentStat.GetRealDamage(out damMin, out damMax, out dreadMin, out dreadMax);
			// The name comes from the localized config sid, and a non-empty uiUnit.Name replaces
			// it.
			targetName.text = Garvador.System.LocKit.Get( unit.GetConfigBalance().sid ).text;
			if ( unit.uiUnit != null && unit.uiUnit.Name != null && unit.uiUnit.Name != string.Empty )
			{
				targetName.text = unit.uiUnit.Name;
			}
			// Shows base initiative with iniciativeD3 as a rich-text colored suffix, e.g. 5 and 2
			// give "5 +2".
			targetInitiative.text = string.Empty + unit.currentStat.initiative + "<color=#4FEE56FF> +" +
				unit.iniciativeD3 + "</color>";
			targetAttack.text = string.Empty + damMin + "-" + damMax;

			targetHp.gameObject.SetActive(true);
			targetHp.text = string.Empty + unit.GetHp() + " / " + unit.GetMaxHp();

			// For enemies the dread slot shows the sanity stat with the sanity icon and a sanity
			// bar; other units show their dread range with the dread icon instead.
			if ( unit.IsEnemy() )
			{
				targetDread.text = string.Empty + unit.currentStat.sanity;
				goTargetImgSanity.SetActive(true);
				goTargetImgDread.SetActive(false);
				targetSanity.gameObject.SetActive(true);
				targetSanity.text = string.Empty + unit.GetSanity() + " / " + unit.GetMaxSanity();

				// Elite ("elit") or boss configs show GetEscapeChance as an enrage percentage,
				// while others show it as an escape percentage; both are capped at 100, so 130
				// shows as "100%".
				if( unit.GetConfigSystem().quality == "elit" || unit.GetConfigBalance().boss )
				{
					goEnrage.SetActive(true);
					goEscape.SetActive(false);
					int enragePercent = unit.GetEscapeChance(false);
					if ( enragePercent > 100 ) { enragePercent = 100; }
					targetEnrage.text = string.Empty + enragePercent + "%";
				}else{
					goEnrage.SetActive(false);
					goEscape.SetActive(true);
					int escapePercent = unit.GetEscapeChance(false);
					if ( escapePercent > 100 ) { escapePercent = 100; }
					targetEscape.text = string.Empty + escapePercent + "%";
				}
			} else {
				goEscape.SetActive(false);
				targetSanity.gameObject.SetActive(false);
				targetDread.text = string.Empty + dreadMin + "-" + dreadMax;
				goTargetImgSanity.SetActive(false);
				goTargetImgDread.SetActive(true);
			}

			targetAccuracy.text = string.Empty + unit.currentStat.accuracy + "%";
			targetLuck.text = string.Empty + unit.currentStat.luck + "";
			targetArmor.text = string.Empty + unit.currentStat.armor;
			targetDodge.text = string.Empty + unit.currentStat.dodge;
			targetWard.text = string.Empty + unit.currentStat.ward;

			SetupBuffs(listTargetBuffs, unit, trBuffGridTarget);
		}

		/// <summary>
		/// Redraws both panels with the units last passed in, for example after stats or buffs
		/// change.
		/// </summary>
		public void UpdateUnitInfo()
		{
			SetupUnit(activeUnit);
			SetupTargetUnit(targetUnit);
		}

		public Unit GetActiveUnit()
		{
			return activeUnit;
		}

		/// <summary>
		/// Clears the hero buff icons and hides every ability button, then shows one button per
		/// non-hidden ability; a null unit only hides the hp text before returning.
		/// </summary>
		public void SetupUnit(Unit unit)
		{
			//Clear
			for ( int i=0; i<listHeroBuffs.Count; ++i)
			{
				Destroy(listHeroBuffs[i].gameObject);
			}
			listHeroBuffs.Clear();

			activeUnit = unit;
			for ( int i=0; i<abilitiesButtons.Length; ++i)
			{
				abilitiesButtons[i].gameObject.SetActive(false);
			}

			if (null == unit)
			{
				//Setup empty
				heroHp.gameObject.SetActive(false);
				return;
			}
			heroHp.text = string.Empty + unit.GetHp() + " / " + unit.GetMaxHp();
			UnitCSystem sys = unit.GetConfigSystem();
			UnitCBalance bal = unit.GetConfigBalance();
			// Button i is paired with sys.abilities[i] and unit.abilities[i], so both arrays must
			// be in the same order and fit within abilitiesButtons.
			for ( int i=0; i<sys.abilities.Length; ++i)
			{
				CAUiUnitAbilityButton btn = abilitiesButtons[i];
				UnitCSystemAbility ua = sys.abilities[i];
				if ( ua.hiden )
				{
					btn.gameObject.SetActive(false);
				}
				else
				{
					btn.Setup(unit, unit.abilities[i]);
					btn.gameObject.SetActive(true);
					// A button can be visible but disabled when IsAbilityEnabled returns false.
					bool bEnabled = unit.IsAbilityEnabled(unit.abilities[i]);
					btn.SetEnable(bEnabled);
				}
			}

			// On an enemy turn the skill container and hp are hidden and the stats are blanked;
			// only the portrait is set, and no buff icons are drawn.
			if ( unit.IsEnemy() )
			{
				heroHp.gameObject.SetActive(false);
				skillBtnContainer.SetActive(false);
				portraitUnit.Setup( unit );
				heroName.text = string.Empty;
				heroInitiative.text = string.Empty;
				heroAttack.text = string.Empty;
				heroDread.text = string.Empty;
				heroAccuracy.text = string.Empty;
				heroLuck.text = string.Empty;
				heroArmor.text = string.Empty;
				heroDodge.text = string.Empty;
				heroWard.text = string.Empty;
			} else {
                heroHp.gameObject.SetActive(true);
				skillBtnContainer.SetActive(true);
				portraitUnit.Setup(unit);
				heroName.text = Garvador.System.LocKit.Get(bal.sid).text;
				if (unit.uiUnit != null && unit.uiUnit.Name != null && unit.uiUnit.Name != string.Empty)
				{
					heroName.text = unit.uiUnit.Name;
				}
				heroInitiative.text = string.Empty + unit.currentStat.initiative + "<color=#4FEE56FF> +" +
					unit.iniciativeD3 + "</color>";
				int damMin, damMax, dreadMin, dreadMax;
				unit.currentStat.GetRealDamage(out damMin, out damMax, out dreadMin, out dreadMax);
				heroAttack.text = string.Empty + damMin + "-" + damMax;
				heroDread.text = string.Empty + dreadMin + "-" + dreadMax;
				heroAccuracy.text = string.Empty + unit.currentStat.accuracy + "%";
				heroLuck.text = string.Empty + unit.currentStat.luck;
				heroArmor.text = string.Empty + unit.currentStat.armor;
				heroDodge.text = string.Empty + unit.currentStat.dodge;
				heroWard.text = string.Empty + unit.currentStat.ward;

				SetupBuffs(listHeroBuffs, unit, trBuffGridHero);
			}
		}

		/// <summary>
		/// Every button gets the same id and decides for itself whether it is the highlighted one;
		/// DeselectButtons passes -1 to clear all of them.
		/// </summary>
		public void SetActiveAbility( int _idSkill)
		{
			for ( int i=0; i<abilitiesButtons.Length; ++i)
			{
				abilitiesButtons[i].SetActiveUnitAbility(_idSkill);
			}
		}

		public void DeselectButtons()
		{
			SetActiveAbility(-1);
			SetActiveMagic(-1);
		}

		/// <summary>
		/// Once magicOnThisTurn is set, every magic button is disabled; otherwise each button
		/// decides from the player's mana.
		/// </summary>
		public void UpdateMagic()
		{
			TorroRen gm = TorroRen.me;
			if (gm.magicOnThisTurn)
			{
				for ( int i=0; i<magicButtons.Length; ++i)
				{
					magicButtons[i].SetEnable( false );
				}
			}else{
				for ( int i=0; i<magicButtons.Length; ++i)
				{
					magicButtons[i].SetEnableByPlayerMana();
				}
			}
		}

		public void SetActiveMagic(int _i)
		{
			for ( int i=0; i<magicButtons.Length; ++i)
			{
				magicButtons[i].SetActiveUnitMagic(_i);
			}
		}

		/// <summary>
		/// Only sets the target value; Process moves the displayed value toward it over the
		/// following frames.
		/// </summary>
		public void UpdateManaBar()
		{
			needMana = TorroRen.me.mana;
		}

		/// <summary>
		/// Mana units per second that the displayed value moves.
		/// </summary>
		float manaSpeed = 33f;

		/// <summary>
		/// Updates the mega-resource text and fill on every call, then moves currentMana toward
		/// needMana by manaSpeed*_dt without overshooting and redraws the bar. Example: going from
		/// 10 to 40 with _dt 0.1 gives 13.3, and later steps stop exactly at 40.
		/// </summary>
		public void Process( float _dt )
		{

			textMegaResource.text = string.Empty + GameData.Instance().data.megaResourceIratus;
			// The fill is the counter divided by 24, e.g. 12 gives 0.5.
			float f = (float)GameData.Instance().data.megaResourceIratus/24;
			if ( f < 0 ) { f = 0; }
			if ( f > 24 ) { f = 24; }
			imageMegaResource.fillAmount = f;
			// Returns early once the value is reached, so the bar color and mana text are only
			// rewritten while the value is changing.
			if ( currentMana == needMana ) { return; }
			if ( currentMana > needMana) {
				currentMana -= manaSpeed*_dt;
				if ( currentMana < needMana )
				{
					currentMana = needMana;
				}
			}

			if ( currentMana < needMana) {
				currentMana += manaSpeed*_dt;
				if ( currentMana > needMana )
				{
					currentMana = needMana;
				}
			}

			// The red channel carries current/max, e.g. 20 of 40 gives 0.5; the other channels and
			// alpha stay at zero from new Color(). The text truncates the value to an int.
			Color c = new Color();
			c.r = currentMana / (float)TorroRen.me.manaMax;
			imageMana.color = c;
			imageManaLine.color = c;
			textMana.text = string.Empty + (int)currentMana + "/" + TorroRen.me.manaMax;
		}

		/// <summary>
		/// Switching the GraphicRaycaster blocks or allows clicks on this canvas without hiding
		/// anything.
		/// </summary>
		public void EnableControl()
		{
			GetComponent<GraphicRaycaster>().enabled = true;
		}

		public void DisnableControl()
		{
			GetComponent<GraphicRaycaster>().enabled = false;
		}

		public void OpenUnitStatWindow( Unit _u )
		{
			unitStatWindow.SetUnit(_u, unitAppearScript);

		}

		/// <summary>
		/// Pages through TorroRen.me.sidsMagic in pages of magicButtons.Length. With 4 buttons and
		/// 10 spells, tab 2 shows spells 8 and 9 in buttons 0 and 1 and hides the rest. The chosen
		/// tab button becomes non-interactable and is moved to last sibling so it draws on top,
		/// then UpdateMagic refreshes the enabled states.
		/// </summary>
		public void SelectMagicsTab( int _tab)
		{
			int cntMagic = TorroRen.me.sidsMagic.Length;
			for ( int i=0; i<magicButtons.Length; ++i )
			{
				magicButtons[i].gameObject.SetActive(false);
			}
			int j = 0;
			for ( int i=_tab*magicButtons.Length; i<cntMagic; ++i )
			{
				magicButtons[j].gameObject.SetActive(true);
				// Each button receives the global spell index i, not its own index j.
				magicButtons[j].Setup(TorroRen.me.sidsMagic[i], i);
				j ++;
				if ( j == magicButtons.Length) {break;}
			}

			for ( int i=0; i<btnMagicsTabs.Length; ++i )
			{
				btnMagicsTabs[i].interactable = !(_tab == i);
				if ( i==_tab )
				{
					btnMagicsTabs[i].transform.SetAsLastSibling();
				}
			}

			UpdateMagic();
		}

		/// <summary>
		/// Instantiates the "ui/UnitDescription" prefab from Resources under the HUD and moves it
		/// so the last two children stay after it and draw over it.
		/// </summary>
		void InstatiateUnitStatsWindow()
		{
			//Префаб ReadyUnitStatWindow
			GameObject prefab = UnityEngine.Resources.Load<GameObject>("ui/UnitDescription");
			GameObject go = UnityEngine.Object.Instantiate( prefab, transform);
			go.transform.SetSiblingIndex(transform.childCount-3);

			unitStatWindow = go.GetComponentInChildren<ReadyUnitStatWindow>();
		}

		/// <summary>
		/// The yes/no dialog is created on first use and reused by both the surrender and
		/// purse-of-gold prompts.
		/// </summary>
		public void BtnSurrender()
		{
			if ( null == dialogYesNo)
			{
				dialogYesNo = ScUiModalDialog.Init(transform);
			}
			dialogYesNo.Show(Garvador.System.LocKit.Get("AreYouhureWantToSurrend").text,
				Garvador.System.LocKit.Get("Yes").text,
				Garvador.System.LocKit.Get("No").text,
				OnSurrenderYes,
				OnSurrenderNo
			);
		}


		#region ItemPurseOfGold

		/// <summary>
		/// Same shared dialog; the answers go straight to TorroRen.me's handlers.
		/// </summary>
		public void OpenIratusItemPurseOfGold()
		{
			if ( null == dialogYesNo)
			{
				dialogYesNo = ScUiModalDialog.Init(transform);
			}
			dialogYesNo.Show( Garvador.System.LocKit.Get("ItemPurseOfGoldQuestion").text,
				Garvador.System.LocKit.Get("Yes").text,
				Garvador.System.LocKit.Get("No").text,
				TorroRen.me.OnItemPurseOfGoldYes,
				TorroRen.me.OnItemPurseOfGoldNo
			);
		}
		#endregion



		ScUiModalDialog dialogYesNo;

		/// <summary>
		/// Yes hands the surrender to TorroRen.me; No only hides the dialog.
		/// </summary>
		void OnSurrenderYes()
		{
			TorroRen.me.Surrender();
		}

		void OnSurrenderNo()
		{
			ScUiModalDialog.Hide();
		}

		/// <summary>
		/// Created under TorroRen.me.uiCanvas on the first open and reused afterwards.
		/// </summary>
		public void OpenEncyclopedia()
		{
			if ( null == encyclopedia )
			{
				encyclopedia = CAUiEncyclopedia.Create( TorroRen.me.uiCanvas.transform);
			}
			encyclopedia.Show();
		}

		/// <summary>
		/// Set by SetupUnit; currentMana is the displayed value and needMana is the value it
		/// animates toward.
		/// </summary>
		Unit activeUnit;
		float currentMana;
		float needMana;
	}

}
