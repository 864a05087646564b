/*
 * Runs one turn-based battle scene between eight places: indices 0-3 hold the player's side and
 * 4-7 the enemies. Start publishes the static me, builds both parties through InitBattle, applies
 * equipped-item and game-mode effects, and opens a start dialog whose countdown calls BeginRound.
 * BeginRound sorts living units by initiative into listTurnQueue. NextUnitTurn takes units from
 * the front of that queue, and NextUnitAction keeps the same unit acting while it has action
 * points. Each frame Update runs the handler for the current EMode: waiting for input or AI,
 * casting magic, or the attack sequence GoAttackFocus, ProcessAttack, GoPlaceFocus,
 * WaitUnitMoveInStack, PostMoveQueue. TestSessionEnd starts a short countdown, after which
 * EndBattle writes results, drops and statistics.
 */
using System;
using System.Collections.Generic;
using Garvador.System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Garvador.Battle
{
	/// <summary>
	/// Unity calls Start once and then Update every frame. Units and UI reach this object through
	/// the static me, so only one instance is expected per scene.
	/// </summary>
	public class TorroRen : MonoBehaviour
	{
		/// <summary>
		/// Signature of the four battle events; eventOnStartBattle passes null, the others pass the
		/// unit concerned.
		/// </summary>
		public delegate void DUnitEvent( Unit _unit );

		public CACamera cameraMain;

		/// <summary>
		/// Indexed by game position 0..7. GetTargetByAbility, AbilitySlotsAdd, SummonUnit and
		/// MoveUnitForwardIfCan all assume exactly eight entries in this layout.
		/// </summary>
		public CAUnitPlace[]		unitsPlaces;

		public CAUnitsSelector unitsSelector;
		public CAActiveUnitMarker unitMarker;

		public Canvas uiCanvas;
		public Transform uiConstCanvas;
		
		/// <summary>
		/// While true, Update returns at once, before any input, countdown or mode handling; this
		/// class never clears it.
		/// </summary>
		public bool waitLoading = true;
		private const float constParalaxStartTurnAngle = 8f;

		/// <summary>
		/// Assigned in Start before InitBattle, because InitBattle and DialogStart already read
		/// me.battleSounds.
		/// </summary>
		public static TorroRen me;

		public const int ilayerDefualt = 0;
		public const int ilayerFront = 8;
		public const int ilayerFinal = 9;

		public const string layerUnitDefualt = "units";
		public const string layerUnitFont = "unitsFront";
		public const string layerFxFront = "fx";
		public const string layerFxBack = "fxBack";

		/// <summary>
		/// Position sets passed to GetLifeUnitsByPos and GetUnitsByPos: all places, the player side
		/// (0-3) and the enemy side (4-7).
		/// </summary>
		public static int[] indexesPosAll = new int     []{0,1,2,3,  4,5,6,7};
		public static int[] indexesPosMonsters = new int[]{0,1,2,3              };
		public static int[] indexesPosEnemies = new int []                {4,5,6,7};

		/// <summary>
		/// Reset to 0.75 in Start and raised to 0.85 when the "maddening_amulet" item is equipped;
		/// this class only writes it.
		/// </summary>
		public float fStartSanity = 0.75f;

		public float battleTimeStart;



		/// <summary>
		/// Countdown in seconds after TestSessionEnd flags the end; Update reduces it each frame
		/// and calls EndBattle when it reaches zero.
		/// </summary>
		private float   fFinalTimeLeft = 2.25f;
		private bool    bEndFinalTime = false;

		/// <summary>
		/// Set when "fetters_of_war" is equipped. InitBattle also removes that item from the
		/// equipment, so it acts for one battle only.
		/// </summary>
		public bool escapeDontWork;

		private EMode       eMode;
		/// <summary>
		/// Wrapper over eMode; BeginRound writes eMode directly, bypassing it.
		/// </summary>
		private EMode       mode
		{
			get{return eMode;}

			set
			{
				if (eMode != value)
				{
				}
				eMode = value;
			}
		}

		/// <summary>
		/// Every unit spawned by RespUnit or UnitRespEnemyInNextFreeSlot is appended here and never
		/// removed, so loops over it skip released units and units with hp &lt;= 0.
		/// </summary>
		private List<Unit> listUnits = new List<Unit>();
		/// <summary>
		/// Rebuilt by BeginRound and consumed from index 0 by NextUnitTurn. GetTurnQueue returns
		/// the live list, not a copy.
		/// </summary>
		private List<Unit> listTurnQueue = new List<Unit>();
		public List<Unit> GetTurnQueue(){return listTurnQueue;}
		public List<Unit> GetUnitsList(){return listUnits;}
		/// <summary>
		/// Targets of the action being staged, filled by AffectUnits or SetTargets. GetTragetUnit
		/// reads element 0, so callers need at least one target.
		/// </summary>
		private List<Unit> listTargetUnits = new List<Unit>();
		/// <summary>
		/// Written through the out parameter of currentUnit.SetActiveAbility in ActiveUnitAbility.
		/// StartAttack compares it against "aoe", "withBuff", "rnd", "rnd2", "friend1enemy2" and
		/// "last2".
		/// </summary>
		public string targetType = string.Empty;
		
		/// <summary>
		/// A public list this class never fills or reads.
		/// </summary>
		public List<Unit> listDieFromFear = new List<Unit>();

		private Unit    hCurrentUnit;
		private Unit    currentUnit
		{
			get {
				return hCurrentUnit;
			}
			set
			{
				hCurrentUnit = value;
			}
		}
		private Unit    selectUnit;

		private int     iUnitActiveAbility = 0;


		/// <summary>
		/// Two staging groups: index 0 for the player side and 1 for the enemy side. AffectUnits
		/// puts the caster in its own side's group and the targets in the other.
		/// </summary>
		private UnitActionGroup[]   unitActionGroups;

		/// <summary>
		/// Durations in seconds: minimum attack animation, delay before the attack view, delay
		/// before units return to place, and the first AI think delay of an enemy turn.
		/// </summary>
		private float attackAnimationTime = 1.5f;
		private float goAttackTime = 0.2f;
		private float goPlaceTime = 0.5f;
		private float aiStepDelay = 1.5f;
		public Unit[] GetTragets(){
			return listTargetUnits.ToArray();
		}
		public Unit GetTragetUnit(){
			return listTargetUnits[0];
		}
		/// <summary>
		/// One flag per place (8 entries), set through AbilitySlotEnable together with the unit's
		/// bAbilityTarget.
		/// </summary>
		private bool[] abilitySlotsEnable = new bool[8];

		/// <summary>
		/// Units reported as moved during the last action, plus a full copy of listUnits. A unit is
		/// removed from the copy once it reacts, so each unit reacts at most once per phase.
		/// </summary>
		private List<Unit> listMovedUnit = new List<Unit>();
		private List<Unit> listPostMoveQueue = new List<Unit>();

		/// <summary>
		/// Same pair for buffs: units whose bBuffedThisTurn was set, and the queue of units that
		/// may still react to them.
		/// </summary>
		private List<Unit> listBuffedUnit = new List<Unit>();
		private List<Unit> listPostBuffedQueue = new List<Unit>();
		
		/// <summary>
		/// Current and maximum mana. ManaAdd clamps to 0..manaMax; ManaUse only floors at 0.
		/// InitBattle overwrites both when the battle comes from the global map.
		/// </summary>
		public int mana = 15;
		public int manaMax = 100;


		/// <summary>
		/// Three staging distance presets chosen by showType in AffectUnits: 0 is melee (5), 1 is
		/// range (10), 2 is "midle" (7).
		/// </summary>
		private AttackShowParam[]   attackShowParams;

		/// <summary>
		/// Magic ids in button order; StartCastMagic indexes this array. InitBattle replaces the
		/// default with the ids of the open magic talents that have a magic config.
		/// </summary>
		public string[] sidsMagic = new string[]{"wisp","bloodCurse","haste","slakeWithDarkness","sorrow"};

		/// <summary>
		/// Incremented at the start of BeginRound, so the first round is 1.
		/// </summary>
		public int iRound;

		/// <summary>
		/// Limits casting to one spell per round: set by OnCastMagic and cleared only in
		/// BeginRound, not at each unit's turn.
		/// </summary>
		public bool magicOnThisTurn = false;

		/// <summary>
		/// Move and skip abilities, built in Start from abilities 0 and 1 of the "global" unit
		/// config.
		/// </summary>
		public UnitAbility  unitAbilityMove     = null;
		public UnitAbility  unitAbilitySkip     = null;

		public bool gameEnded;

		public BattleSounds battleSounds;
		
		/// <summary>
		/// Helper objects created with the battle; phraseManager decides whether DialogStart waits
		/// before continuing.
		/// </summary>
		public BubblesManager bubblesManager = new BubblesManager();
		public PhraseManager phraseManager = new PhraseManager();
		public DropGenerator dropGenerator = new DropGenerator();

		public GameObject goCursorMagicFx;

		public CAUiAbilityPopupInfo abilityPopupInfo;

		/// <summary>
		/// critNum counts actions in which monsters scored at least one crit. critInTurnByMonsters
		/// is raised elsewhere and folded into critNum by GlobalActionsOnReturnToPlace.
		/// </summary>
		public int critNum;
		public int critInTurnByMonsters;
		/// <summary>
		/// While above zero, Update only animates drawers at 10% speed and counts this down.
		/// GlobalPause can only raise it; GlobalPauseClear zeroes it.
		/// </summary>
		private float globalPauseTime;
		/// <summary>
		/// True when the battle was not started from global data; EndBattle then skips sending the
		/// result through ALog.
		/// </summary>
		private bool debugBattle = false;

		public BattleStatistic battleStatistic = new BattleStatistic();

		/// <summary>
		/// Party ids and death counts gathered for the result report sent by EndBattle.
		/// </summary>
		private string[] startPartyPlayer;
		private string[] startPartyEnemy;
		private int statDieMonster;
		private int statDieEnemies;

		private Magic activeMagic = null;

		/// <summary>
		/// The first unit turn of the battle goes straight to WaitAction. Every later turn passes
		/// through DialogStart(StartTurn).
		/// </summary>
		private bool firstTurnInBattle = true;

		/// <summary>
		/// Unit to restore as currentUnit once the reactions that follow a spell have finished in
		/// ProcessPostMoveQueue.
		/// </summary>
		private Unit unitBeforeCastReaction;
		/// <summary>
		/// When set, Update waits until CheckAllActionComplite is true and then runs
		/// SelectAbilityTargets once.
		/// </summary>
		public bool updateSelectAbilityAfterAllAction = false;

		/// <summary>
		/// Countdowns: the pause set by NextUnitTurnAfterPause (2 s), and the AI step delay for
		/// enemies (1.5 s first, then 1 s).
		/// </summary>
		private float fPauseToNextUnitTurn = 0;
		private float fAiStepDelay = 0;

		/// <summary>
		/// dontNextUnit is one-shot: the next NextUnitTurn call clears it and returns without
		/// advancing. NextUnitTurn sets hackNextUnitContinue true just before SetMyTurn and stops
		/// after the turn sound if it is false by then, so code reached through SetMyTurn can cut
		/// the turn setup short.
		/// </summary>
		public bool  dontNextUnit = false;
		public bool  hackNextUnitContinue = false;

		/// <summary>
		/// While a tutorial message is open, Update stops before cheats, mode handling and unit
		/// processing; the close callback clears it.
		/// </summary>
		private bool bTutorialOpen = false;

		private float fTimeGoAttackFocus = 0;
		private float fTimeGoPlaceFocus = 0;

		/// <summary>
		/// Set by OnAttackStart and cleared by OnAttackComnplite; ProcessAttack waits while it is
		/// true.
		/// </summary>
		private bool bAttackAnimProcess;

		private float fTimeAttackLeft = 0f;

		/// <summary>
		/// Unit that owned the turn before the post-move reaction phase, restored when that phase
		/// ends.
		/// </summary>
		private Unit unitBeforePostMoveQueue;

		public bool postCastReaction = false;

		/// <summary>
		/// Copy of the targets passed to AffectUnits, taken before single-target redirection;
		/// IsHaveLifeHitTarget reads it.
		/// </summary>
		public List<Unit> lastAffectTargets = new List<Unit>();

		/// <summary>
		/// Dread accumulated by OnUnitKiller: +3 per enemy killed, -30 when the "taskMaster" dies,
		/// -10 per player unit death. GlobalActionsOnReturnToPlace deals it to every living enemy
		/// and then zeroes it.
		/// </summary>
		public int dreadDamageToEnemyByCrit = 0;
		private bool needAnimAttackTime = true;
		/// <summary>
		/// When true, SelectUnitByMouse reports a selection without raycasting, because the unit
		/// was picked on the initiative panel.
		/// </summary>
		public bool selectUnitByUiIniciative = false;
		/// <summary>
		/// Makes every enemy turn end at once with 0 action points. Set in animation test mode and
		/// toggled by a cheat key.
		/// </summary>
		public bool enemySkipTurnAlways = false;
		/// <summary>
		/// Time of the last "invalid target" text; FxUnitInvalidTarget shows it at most once per
		/// 0.5 s.
		/// </summary>
		private float timeLastInvalidTarget;

		/// <summary>
		/// True while ability info is pinned by the UI through AbilityInfoShow; SelectUnit and
		/// SelectUnitByMouse then leave the move info alone.
		/// </summary>
		private bool abilityInfoShowByUI = false;

		private EDialogContinue dialogContinue;
		/// <summary>
		/// What ProcessUnitDialog does when its timer ends; only StartGame and StartTurn are acted
		/// on.
		/// </summary>
		public enum EDialogContinue
		{
			DontSet = 0,
			StartGame,
			StartTurn,
			ReturnToBack,
		}

		private float fDialogTimeLeft = 0f;

		/// <summary>
		/// Example: critNum 4 gives RoundToInt(1.32) = 1, plus the base 1 = 2, plus 1 more if
		/// "spiked_rings" is equipped = 3.
		/// </summary>
		public int GetRestoreMegaResourceAfterBattle()
		{
			return Mathf.RoundToInt( critNum * 0.33f ) + 1 + ( GameData.Instance().FindIratusItem("spiked_rings") == null ? 0 : 1 );
		}

		/// <summary>
		/// The order matters: the static me and the configs and localization singletons exist
		/// before InitBattle builds units, and the move/skip abilities and staging presets exist
		/// before any turn runs.
		/// </summary>
		void Start()
		{
			battleTimeStart = Time.time;

			battleSounds = new BattleSounds();
			if( null != CAMusicPlayer.me)
			{
				CAMusicPlayer.me.Play(CAMusicPlayer.EMusic.Battle);
			}

			me = this;
			// Touching these singletons here creates them before InitBattle reads configs and
			// localized text.
			Configs.Instance();
			Garvador.System.LocKit.Instance();
			
			unitMarker.Hide();

			fStartSanity = 0.75f;

			if( GameData.Instance().FindIratusItem("maddening_amulet") != null )
				fStartSanity = 0.85f;

			UnitCSystem     move = Configs.UnitSystem("global");
			UnitCBalance    moveBalance = Configs.UnitBalance("global");
			// Move and skip use fixed indices from Unit rather than positions in a unit's own
			// ability list.
			unitAbilityMove = new UnitAbility(Unit.indexAbilityMove, move.abilities[0], moveBalance.AbilityWithUpdates[0], 0 );
			unitAbilitySkip = new UnitAbility(Unit.indexAbilitySkip, move.abilities[1], moveBalance.AbilityWithUpdates[1], 0 );

			attackShowParams = new AttackShowParam[3];

			AttackShowParam attack0 = new AttackShowParam();
			AttackShowParam attack1 = new AttackShowParam();
			AttackShowParam attack2 = new AttackShowParam();

			attackShowParams[0] = attack0;
			attackShowParams[1] = attack1;
			attackShowParams[2] = attack2;

			attack0.distFirstUnit = 5f;
			attack0.distFirstEnemy = 5f;

			attack2.distFirstUnit = 7f;
			attack2.distFirstEnemy = 7f;

			attack1.distFirstUnit = 10f;
			attack1.distFirstEnemy = 10f;

			// Both staging groups start centred at 0; AffectUnits sets fDefCenterPos before each
			// use.
			unitActionGroups = new UnitActionGroup[2];
			unitActionGroups[0] = new UnitActionGroup(0f);
			unitActionGroups[1] = new UnitActionGroup(0f);

			InitBattle();

			// Animation test mode makes enemies skip and gives every living unit three testBuff
			// and three testDebuff stacks. bBuffedThisTurn is cleared so these buffs do not
			// trigger post-move buff reactions.
			if( GLOBAL.Instance.animationTestMode )
			{
				enemySkipTurnAlways = GLOBAL.Instance.animationTestMode;

				Unit[] a = GetLifeUnitsByPos(indexesPosAll);
				foreach( Unit u in a )
				{
					for( int i=0; i<3; i++)
					{
						u.AddBuff("testBuff", u);
						u.AddBuff("testDebuff", u);
						u.bBuffedThisTurn = false;
					}
					u.drawer.buffsInfo.UpdateInfo();
				}
			}

			// Created after InitBattle; NextUnitAction and StartAttack call Hide on it.
			abilityPopupInfo = CAUiAbilityPopupInfo.Init( cameraMain.uCameraFinal, uiConstCanvas, false );
		}

		/// <summary>
		/// Builds both parties, either from the global map or from the debug party lists in the
		/// save. It then applies talents, equipped items, difficulty and game-mode effects,
		/// refreshes the HUD, and either opens the purse-of-gold offer or starts the opening
		/// dialog.
		/// </summary>
		private void InitBattle()
		{

			GameData gameData = GameData.Instance();
			// Spawns the arena prefab named by the saved arena id.
			Garvador.System.Res.Instance().InstPref("arenas/" + gameData.data.arena);
			
			if( GameData.Instance().data.fromGLOBAL )
			{
				GameStatistic.Instance().UpdateGameProgressInfo();

				List<UIUnit> player = GLOBAL.Instance.UnitsForBattle;
				startPartyPlayer = new string[player.Count];
				for( int i=0; i<player.Count; i++)
				{
					UIUnit uiUnit = player[i];

					startPartyPlayer[i] = uiUnit.sid;

					// Player units are right-aligned on places 0-3. With 3 units, 4 - 3 + i gives
					// places 1, 2 and 3, leaving place 0 empty.
					Unit u = RespUnit(4 - player.Count + i, uiUnit.sid, uiUnit );

					u.currentStat.hp = Mathf.RoundToInt( uiUnit.Health );

					// Saved buffs are reapplied with bBuffedThisTurn cleared so they do not count
					// as new buffs; CalculateStats then applies them.
					foreach( BuffSave bs in uiUnit.buffs )
					{
						u.AddBuff(bs.sid, u);
						u.bBuffedThisTurn = false;
					}
					u.CalculateStats();

					u.drawer.unitInfo.StartUpdateHp();
				}
				
				List<EnemyUnit> enemy = GLOBAL.Instance.EnemyUnitsForBattle;
				startPartyEnemy = new string[enemy.Count];
				for( int i=0; i<enemy.Count; i++)
				{
					startPartyEnemy[i] = enemy[i].sid;
					// Enemies take the first run of free places from 4 that fits their node size,
					// so a failed placement returns null and is skipped below.
					Unit u = UnitRespEnemyInNextFreeSlot(enemy[i].sid, null);

					// Enemies that already fought keep the stored hp, sanity and defensive stats
					// instead of fresh config values.
					if( enemy[i].alreadyUsed && u != null )
					{
						EnemyUnit storage = enemy[i];
						u.currentStat.hp = storage.hp;
						u.currentStat.sanity = storage.sanity;

						u.currentStat.dodge = storage.dodge;
						u.currentStat.armor = storage.armor;
						u.currentStat.accuracy = storage.accuracy;
						u.currentStat.luck = storage.luck;
						u.currentStat.ward = storage.ward;
					}

					if( u == null ) continue;
					
					// Party-wide buffs saved for the enemy side are added to every enemy that was
					// placed.
					foreach( BuffSave bs in gameData.data.enemiesParty_De_Buffs )
					{
						u.AddBuff(bs.sid, u);
						u.bBuffedThisTurn = false;
					}
					u.CalculateStats();

					// Restored hp can be 0 or less; raising it to 1 stops an enemy from entering
					// the battle already dead.
					if( u.currentStat.hp <= 0 ) u.currentStat.hp = 1;
					
					u.drawer.buffsInfo.UpdateInfo();
					u.drawer.unitInfo.StartUpdateHp();
				}

				mana = GLOBAL.Instance.currentItarusMana;

				// In NoManaMode the mana bar starts full, with a cap of 100 + 5 per talent point;
				// for example, 4 points give 120.
				if( gameData.data.gameType == SaveData.GameType.NoManaMode )
				{
					manaMax = 100 + gameData.data.talantsPoint * 5;
					mana = manaMax;
				}
			}
			else
			{
				// Debug path: no stored hp or buffs, statistics level -1, and players filled
				// right-aligned exactly as above.
				debugBattle = true;
				GameStatistic.Instance().Level = -1;
				GameStatistic.Instance().PlayMode = GameStatistic.EPlayMode.Unknown;

				for( int i=0; i<gameData.data.partyUnitsPlayer.Length; i++)
				{
					RespUnit(4 - gameData.data.partyUnitsPlayer.Length + i, gameData.data.partyUnitsPlayer[i], UIUnit.CreateUnit(gameData.data.partyUnitsPlayer[i], true) );
				}

				for( int i=0; i<gameData.data.partyUnitsEnemy.Length; i++)
				{
					UnitRespEnemyInNextFreeSlot(gameData.data.partyUnitsEnemy[i], null );
				}
			}
			
			{
				// Every living unit first moves forward into any free place ahead, then gets its
				// start-of-combat hook.
				Unit[] a = GetLifeUnitsByPos(indexesPosAll);
				foreach( Unit u in a )
				{
					u.MoveForwardIfCan();
					u.OnStartCombat();
				}
			}

			var talantsMagic = new List<string>();
			// Magic buttons follow the order of the "magic" talent tree and include only open
			// talents that have a matching magic config.
			var openTalants = Configs.TalantsByTree("magic");
			for(int i=0; i < openTalants.Length; i++)
			{
				if(GameData.Instance().IsTalantOpen(openTalants[i].sid))
				{
					talantsMagic.Add(openTalants[i].sid);
				}
			}

			var magicSids = new List<string>();
			if(talantsMagic != null)
			{
				for(int i = 0; i < talantsMagic.Count; i++)
				{
					var magicConfig = Configs.Magic(talantsMagic[i]);
					if(magicConfig != null)
					{
						magicSids.Add(magicConfig.sid);
					}
				}
			}

			sidsMagic = magicSids.ToArray();

			Debug.Log("sidsMagic.Count = "+magicSids.Count);
			
			// iratus items
			if( gameData.FindIratusItem("archmage_robes") != null )
			{
				// "archmage_robes": each living enemy loses 1 ward, never going below 0.
				Unit[] a = GetLifeUnitsByPos(indexesPosEnemies);
				foreach( Unit u in a )
				{
					u.currentStat.ward--;
					if( u.currentStat.ward < 0 ) u.currentStat.ward = 0;
				}
			}
			
			if( gameData.FindIratusItem("perfection_amulet") != null )
			{
				// "perfection_amulet" buffs only player units whose UI unit has all item and
				// artefact slots filled and a minimum rate above 1.
				Unit[] a = GetLifeUnitsByPos(indexesPosMonsters);
				foreach( Unit u in a )
				{
					if( u.uiUnit.IsFullItemsAndArtefacts() && u.uiUnit.GetMinimumRate() > 1 )
					{
						u.AddBuff("buff_item_perfection_amulet", u );
					}
				}
			}

			// "imprisoned_souls" buffs every living player unit, but only while the stored mega
			// resource is at least 13.
			if( gameData.FindIratusItem("imprisoned_souls") != null && gameData.data.megaResourceIratus >= 13 )
			{
				Unit[] a = GetLifeUnitsByPos(indexesPosMonsters);
				foreach( Unit u in a )
				{
					u.AddBuff("buff_item_imprisoned_souls", u );
				}
			}

			// Snapshot of living units after item effects, reused for the difficulty and game-mode
			// passes and the final flag reset.
			Unit[] b = GetLifeUnitsByPos(indexesPosAll);
			Debug.Log( gameData.data.gameType + " " + gameData.data.gameType );
			switch( gameData.data.gameDifficulty )
			{
				case SaveData.GameDifficulty.Tutorial:
					switch( TutorialData.Instance().data.progress )
					{
						case ETutorialProgress.FirstBattle:
							// The caster arguments are picked by creation order in listUnits,
							// where player units were appended before enemies.
							unitsPlaces[2].GetLifeUnit().AddBuff("tutorial_skeleton_01", listUnits[0] );
							unitsPlaces[3].GetLifeUnit().AddBuff("tutorial_zombie_01", listUnits[1] );
							unitsPlaces[4].GetLifeUnit().AddBuff("tutorial_miner_01", listUnits[4] );
							break;
					}

					foreach( Unit u in b ) u.CalculateStats();
					break;
				case SaveData.GameDifficulty.Hard:
					break;
				default:
					break;
			}
			
			if( gameData.data.gameType == SaveData.GameType.NoManaMode )
			{
				// In NoManaMode every player unit gets "buffPathofIre"; stats are recalculated for
				// every unit in the snapshot.
				foreach( Unit u in b )
				{
					if( u.IsEnemy() == false )
					{
						u.AddBuff("buffPathofIre", u );
					}
					u.CalculateStats();
				}
			}

			// Clears the buffed flag set by all the setup buffs so the first post-move phase does
			// not react to them.
			foreach( Unit u in b ) u.bBuffedThisTurn = false;

			CAUiHud.me.Setup();
			CAUiHud.me.UpdateManaBar();

			CAUiHud.me.SetupUnit(null);
			CAUiHud.me.SetupTargetUnit(null);

			// Starts the opening dialog unless the purse-of-gold offer opens instead; the offer's
			// answer handlers then start it.
			bool dialog = true;

			var itemFettetsWar = gameData.FindIratusItem("fetters_of_war");
			if( itemFettetsWar != null )
			{
				gameData.data.equipedItems.Remove(itemFettetsWar);
				escapeDontWork = true;
			}

			var itemPurseOfGold = gameData.FindIratusItem("purse_of_gold");
			if( itemPurseOfGold != null )
			{
				Unit[] e = GetLifeUnitsByPos(indexesPosEnemies);
				bool bEliteOrBoss = false;
				foreach( Unit u in e )
				{
					// The offer appears only when no living enemy is a boss or has "elit" quality.
					if( u.GetConfigBalance().boss || u.GetConfigSystem().quality == "elit" )
					{
						bEliteOrBoss = true;
						break;
					}
				}
				
				if( bEliteOrBoss == false )
				{
					dialog = false;
					CAUiHud.me.OpenIratusItemPurseOfGold();
				}
			}

			if( dialog )
			{
				SoundManager.PlaySet(this.transform, me.battleSounds.fight_start);
				DialogStart(EDialogContinue.StartGame);
			}
		}

		/// <summary>
		/// Accepting consumes the item, starts the opening dialog with no wait, makes every living
		/// enemy escape, and clears any global pause.
		/// </summary>
		public void OnItemPurseOfGoldYes()
		{
			GameData gameData = GameData.Instance();
			var itemPurseOfGold = gameData.FindIratusItem("purse_of_gold");
			if( itemPurseOfGold != null )
			{
				gameData.data.equipedItems.Remove(itemPurseOfGold);
			}
		
			SoundManager.PlaySet(this.transform, me.battleSounds.fight_start);
			DialogStart(EDialogContinue.StartGame, true);

			Unit[] e = GetLifeUnitsByPos(indexesPosEnemies);
			foreach( Unit u in e )
			{
				u.Escape(true);
			}
			globalPauseTime = 0f;
		}

		public void OnItemPurseOfGoldNo()
		{
			SoundManager.PlaySet(this.transform, me.battleSounds.fight_start);
			DialogStart(EDialogContinue.StartGame);
		}
		
		/// <summary>
		/// Called when the StartGame dialog timer ends: raises eventOnStartBattle with null, shows
		/// the initiative panel and starts round 1.
		/// </summary>
		private void ContinueStartBattle()
		{
			if( eventOnStartBattle != null )
				eventOnStartBattle( null );

			CAUiInitPanel.me.Show();
			BeginRound();
		}

		public event DUnitEvent eventOnStartBattle;
		public event DUnitEvent eventMagicCast;
		public event DUnitEvent eventMonsterDie;
		public event DUnitEvent eventEnemyDie;

		/// <summary>
		/// Only the player may cast, only in WaitAction and once per round. Instant spells resolve
		/// here; targeted spells mark valid targets by the config's side and switch to
		/// WaitCastMagic, where ProcessWaitCastMagic waits for the click.
		/// </summary>
		public void StartCastMagic(int _i)
		{
			if (magicOnThisTurn)
				return;
			
			if (mode != EMode.WaitAction)
				return;
			
			if( currentUnit.IsEnemy() )
				return;

			// activeMagic is replaced before the mana check, so after an "Out of mana" return it
			// still holds the rejected spell.
			activeMagic = null;
			string sid = sidsMagic[_i];
			
			Debug.Log("StartCastMagic( "+_i+"  "+sid+" )");
			
			activeMagic = new Garvador.Battle.Magic();
			activeMagic.Init(sid);
			
			if( activeMagic.GetManaCost() > Garvador.Battle.TorroRen.me.mana )
			{
				Debug.Log("Out of mana");
				return;
			}
			
			if( activeMagic.config.instance )
			{
				if( activeMagic.CastInstance() )
				{
					OnCastMagic();
				}
				return;
			}
			
			DestroyMagicFxCursor();
			goCursorMagicFx = Garvador.System.Res.Instance().InstPref("fx/Cursor_Test");
			
			// Every living unit is unmarked first; "friend" then marks places 0-3, "enemy" 4-7 and
			// "all" every place, and any other target leaves no unit marked.
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a ) u.bAbilityTarget = false;

			mode = EMode.WaitCastMagic;
			switch( activeMagic.config.target )
			{
			case "friend":
				a = GetLifeUnitsByPos(indexesPosMonsters);
				foreach( Unit u in a ) u.bAbilityTarget = true;
				break;
			case "enemy":
				a = GetLifeUnitsByPos(indexesPosEnemies);
				foreach( Unit u in a ) u.bAbilityTarget = true;
				break;
			case "all":
				a = GetLifeUnitsByPos(indexesPosAll);
				foreach( Unit u in a ) u.bAbilityTarget = true;
				break;
			default:
				break;
			}
			a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a ) u.drawer.unitInfo.UpdateInfo();

			CAUiHud.me.UpdateMagic();
			CAUiHud.me.SetActiveAbility(-1);
			CAUiHud.me.SetActiveMagic(_i);
			unitsSelector.UpdateSelector(string.Empty);
		}
		
		/// <summary>
		/// Hands the cursor effect to CAStopEmitterAndDestroy and drops the reference; a null
		/// cursor is a no-op.
		/// </summary>
		private void DestroyMagicFxCursor()
		{
			if( null == goCursorMagicFx ) return;
			
			goCursorMagicFx.AddComponent<CAStopEmitterAndDestroy>();
			goCursorMagicFx = null;
		}

		/// <summary>
		/// Runs after a spell succeeds: raises eventMagicCast with the current selection, pays the
		/// cost, applies item effects, locks magic for the round, and unless the battle has ended
		/// starts the post-cast reaction phase.
		/// </summary>
		private void OnCastMagic()
		{
			if (eventMagicCast != null)
				eventMagicCast(selectUnit);

			SoundManager.PlaySet(null, me.battleSounds.fight_spell_use);

			GameData gameData = GameData.Instance();
			// "mana_crystal" is consumed in place of the mana cost, so one spell is free and no
			// mana effect plays.
			var itemManaCrystal = gameData.FindIratusItem("mana_crystal");
			if( itemManaCrystal != null )
			{
				gameData.data.equipedItems.Remove(itemManaCrystal);
			}
			else
			{
				mana -= activeMagic.GetManaCost();
				PlayFxOnManaBar("fx/Mana_Use");
			}
			
			var itemSmokingBands = gameData.FindIratusItem("smoking_bands");
			if( itemSmokingBands != null )
			{
				Unit[] aaa = GetLifeUnitsByPos(indexesPosEnemies);
				if( aaa.Length > 0 )
				{
					// "smoking_bands": one random living enemy takes 15 dread damage per spell.
					Unit u = aaa[UnityEngine.Random.Range(0, aaa.Length)];
					u.DreadDamage(null, 15, "none", true);
				}
			}

			CAUiHud.me.UpdateManaBar();
			unitsSelector.HideSelector();
			magicOnThisTurn = true;
			
			CAUiHud.me.UpdateMagic();
			CAUiHud.me.DeselectButtons();
			
			DestroyMagicFxCursor();

			if( !TestSessionEnd() )
			{
				// The caster is stored because the reaction phase can change currentUnit.
				// StartPostCastReaction goes through WaitUnitMoveInStack and PostMoveQueue and
				// then restores it.
				unitBeforeCastReaction = currentUnit;
				StartPostCastReaction();
				updateSelectAbilityAfterAllAction = true;
			}
		}

		/// <summary>
		/// True only when every non-released unit on any place, dead ones included, has finished
		/// all drawer animations.
		/// </summary>
		private bool CheckAllActionComplite()
		{
			Unit[] a = GetUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
			{
				if( u.IsReleased() ) continue;
				if (u.drawer.AllAnimComplite() == false)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Each frame while casting: selection follows the mouse, and the cursor effect is placed
		/// 10 world units in front of the final camera. Right-click or Space cancels, a left click
		/// off any unit cancels, and a left click on a marked unit casts.
		/// </summary>
		private void ProcessWaitCastMagic()
		{
			bool bunitSelect = SelectUnitByMouse();
				
			Vector3 v = Input.mousePosition;
			v.z = 10;
			Vector3 pos = cameraMain.uCameraFinal.ScreenToWorldPoint(v);
				
			goCursorMagicFx.transform.position = pos;

			if( Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Space) )
			{
				SelectAbilityTargets();
				mode = EMode.WaitAction;
				DestroyMagicFxCursor();
			}
			else if( Input.GetKeyDown(KeyCode.Mouse0) )
			{
				// Clears the move previews before the click is handled, whichever branch follows.
				AbilityInfoShowHide();

				if( !bunitSelect )
				{
					SelectAbilityTargets();
					mode = EMode.WaitAction;
					DestroyMagicFxCursor();
				}

				else if( selectUnit != null && selectUnit.bAbilityTarget )
				{
					if( activeMagic.CastTo(selectUnit) )
						OnCastMagic();
				}
			}
		}

		/// <summary>
		/// Restores ability selection after a cancelled or finished cast: the first usable ability
		/// becomes active again and the selector shows its target type, or is hidden on an enemy
		/// turn.
		/// </summary>
		private void SelectAbilityTargets()
		{
			CAUiHud.me.SetupUnit(currentUnit);
				
			ActiveFirstAbilityToPos();
			if( currentUnit.IsEnemy() )
			{
				unitsSelector.HideSelector();
			}
			else unitsSelector.UpdateSelector(targetType);
		}

		#region EventManaUse
		public void TestManaUse()
		{
			ManaUse( 25 );
		}
		#endregion
		
		/// <summary>
		/// Soft use (_hard false) fails and leaves mana unchanged when there is too little. Hard
		/// use always pays and floors at 0; for example, mana 3 with a hard cost of 5 leaves 0.
		/// </summary>
		public bool  ManaUse( int _manaNeed, bool _hard = false )
		{
			if( false == _hard)
			{
				if( _manaNeed > mana ) return false;
			}
			mana -= _manaNeed;
			if( mana < 0 ) mana = 0;
			
			CAUiHud.me.UpdateManaBar();
			
			return true;
		}

		/// <summary>
		/// Negative input also works, as a deduction floored at 0. The "Mana_Add" effect plays
		/// either way.
		/// </summary>
		public void ManaAdd( int _manaIn )
		{
			mana += _manaIn;
			if( mana > manaMax ) mana = manaMax;
			if( mana < 0 ) mana = 0;

			PlayFxOnManaBar("fx/Mana_Add");
			
			CAUiHud.me.UpdateManaBar();
			CAUiHud.me.UpdateMagic();
		}
		
		public int GetCurrentRound()
		{
			return iRound;
		}

		/// <summary>
		/// Starts a round: WaitAction mode, round counter and magic lock reset, a log line, then
		/// the end-of-round hook on every live place object. The turn queue is rebuilt from living,
		/// non-released units sorted by initiative; an empty queue goes straight to TestSessionEnd.
		/// </summary>
		private void BeginRound()
		{
			eMode = EMode.WaitAction;

			SoundManager.PlaySet(this.transform, me.battleSounds.fight_new_round);

			iRound++;
			
			magicOnThisTurn = false;
			CAUiHud.me.UpdateMagic();
			
			string msg = string.Format( Garvador.System.LocKit.Get("roundBegin", false).text+"\n", iRound );
			CABattleLog.Print( msg );
			
			foreach( CAUnitPlace p in unitsPlaces )
				foreach( ObjectInPlace o in p.listObjectsInPlace )
				{
					// Place objects receive OnRoundEnd when the next round begins, before any
					// unit's StartNewRound.
					if( o.life ) o.OnRoundEnd();
				}
			
			currentUnit = null;
			listTurnQueue = new List<Unit>();
			for (int i = 0; i < listUnits.Count; i++)
			{
				Unit u = listUnits[i];
				if( u.IsReleased() ) continue;
				if (0 < u.GetHp())
				{
					listTurnQueue.Add(u);
					u.StartNewRound();
				}
			}
			
			listTurnQueue.Sort( Unit.CompareByInitiative );
			
			if( null != CAUiInitPanel.me )
			{
				CAUiInitPanel.me.UpdatePositionByIniciative();
			}
			
			if( listTurnQueue.Count > 0 ) NextUnitAction();
			else TestSessionEnd();
		}

		/// <summary>
		/// Counts down the 2 s set by NextUnitTurnAfterPause, then resumes through NextUnitAction.
		/// </summary>
		public void ProcessPauseAndNextUnitTurn()
		{
			fPauseToNextUnitTurn -= Time.smoothDeltaTime;
			if( fPauseToNextUnitTurn < 0 )
			{
				mode = EMode.WaitAction;
				NextUnitAction();
			}
		}

		/// <summary>
		/// Decides who acts next. The current unit continues while it is alive, has action points
		/// and has an available ability; with no available ability its points are zeroed and the
		/// check repeats. Otherwise NextUnitTurn picks the next unit. The HUD is then refreshed,
		/// and a player unit whose abilities all lack a target loses the turn.
		/// </summary>
		public void NextUnitAction()
		{
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a ) u.drawer.moveInfo.Hide();
			abilityInfoShowByUI = false;

			if( currentUnit != null )
			{
				if (currentUnit.currentStat.actionPoints <= 0 || currentUnit.currentStat.hp <= 0)
				{
					NextUnitTurn();

				}
				else if( currentUnit.IsHaveAvalableAbility() == false )
				{
					currentUnit.currentStat.actionPoints = 0;
					NextUnitAction();
					return;
				}
			}
			else
			{
				NextUnitTurn();
			}

			abilityPopupInfo.Hide();
			CAUiPopupInfo.me.Hide();

			CAUiHud.me.SetupUnit(currentUnit);

			CAUiInitPanel.me.Setup();

			unitMarker.SetUnit(currentUnit);

			bool bAbilitySetted = true;
			// Enemies keep the ability chosen in NextUnitTurn; only player units get a fresh first
			// usable ability here.
			if( false == currentUnit.IsEnemy() ) bAbilitySetted = ActiveFirstAbilityToPos();
			if( bAbilitySetted )
			{
				currentUnit.OnStartActionTurn();
			}
			else
			{
				NextUnitTurn();
			}
		}


		/// <summary>
		/// Ends the current turn's targeting and visuals, then waits 2 s in PauseAndNextUnitTurn
		/// before resuming.
		/// </summary>
		public void NextUnitTurnAfterPause()
		{
			Debug.Log("NextUnitTurnAfterPause");
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
			{
				u.bAbilityTarget = false;
				u.bSelected = false;
				u.SetMyTurn(false);
				u.drawer.unitInfo.UpdateInfo();
			}

			mode = EMode.PauseAndNextUnitTurn;
			fPauseToNextUnitTurn = 2f;
		}

		/// <summary>
		/// Advances the turn queue. It stops if the battle has ended or dontNextUnit is set, starts
		/// a new round when the queue is empty, and recurses past dead, released or ability-less
		/// player units. It hands the turn over, refills action points, chooses the first ability,
		/// and enters WaitAction directly on the first turn or through DialogStart after that.
		/// </summary>
		public void NextUnitTurn()
		{
			if( TestSessionEnd() ) return;
			
			if( dontNextUnit )
			{
				dontNextUnit = false;
				return;
			}
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			// inflictedDamageLastTurn is reset on every living unit at each handover, not only on
			// the unit whose turn ends.
			foreach( Unit u in a ) u.inflictedDamageLastTurn = 0;

			if( listTurnQueue.Count <= 0 )
			{
				BeginRound();
				return;
			}

			Unit cu = listTurnQueue[0];
			listTurnQueue.RemoveAt(0);
			
			if( cu.IsReleased() || cu.GetHp() <= 0 )
			{
				NextUnitTurn();
				return;
			}
			
			if( false == cu.IsEnemy() && cu.IsHaveAvalableAbility() == false )
			{
				NextUnitTurn();
				return;
			}

			if( currentUnit != null )
			{
				currentUnit.SetHaveTurn( false );
				
				currentUnit.SetMyTurn( false );
			}


			// Units step into free places ahead before the new unit's turn starts.
			MoveUnitForwardIfCan();

			currentUnit = cu;
			currentUnit.SetHaveTurn( false );
			
			hackNextUnitContinue = true;
		
			if( false == currentUnit.SetMyTurn( true ) )
			{
				NextUnitTurn();
				return;
			}
			
			SoundManager.PlaySet(this.transform, me.battleSounds.fight_new_turn);
			
			if( false == hackNextUnitContinue ) return;
			
			currentUnit.currentStat.actionPoints = currentUnit.currentStat.maxActionPoints;
			
			if( currentUnit.IsEnemy() )
			{
				ActiveUnitAbility(0, false );
				// The AI waits aiStepDelay (1.5 s) before its first step, and the camera tilts the
				// opposite way from player turns.
				fAiStepDelay = aiStepDelay;
				unitsSelector.HideSelector();
				cameraMain.SetParalaxAngles(0, -constParalaxStartTurnAngle, 0);
			}
			else
			{
				ActiveFirstAbilityToPos();
				cameraMain.SetParalaxAngles( 0, constParalaxStartTurnAngle, 0);
			}

			// In NoManaMode each player turn costs 5 mana even when less is left. Reaching 0 kills
			// every living player unit, and TestSessionEnd then records the loss.
			if( currentUnit.IsEnemy() == false && GameData.Instance().data.gameType == SaveData.GameType.NoManaMode )
			{
				ManaUse(5, true);
				if( mana <= 0 )
				{
					Unit[] aaa = GetLifeUnitsByPos(indexesPosMonsters);
					foreach( Unit u in aaa ) u.Die(u, Unit.EKillАFeature.None, false); 
					TestSessionEnd();
					return;
				}
			}
			
			if( true == firstTurnInBattle )
			{
				firstTurnInBattle = false;
				ContinueNextUnitTurn();
			}
			else DialogStart( EDialogContinue.StartTurn );

		}

		private void ContinueNextUnitTurn()
		{
			mode = EMode.WaitAction;
		}

		public Unit GetCurrentUnit()
		{
			return currentUnit;
		}

		/// <summary>
		/// Picks the first ability in array order that is both enabled and has at least one target,
		/// and returns false when none qualifies.
		/// </summary>
		private bool ActiveFirstAbilityToPos()
		{
			for( int i=0; i<currentUnit.abilities.Length; i++ )
			{
				UnitAbility ua = currentUnit.abilities[i];
				if( currentUnit.IsAbilityEnabled(ua) )
				if( IsHaveTargetForAbility(currentUnit, ua) )
				{
					ActiveUnitAbility(i, false);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves an ability's configured target indices (0..3) into units. Own-side indices map
		/// to place t for player casters and 4 + t for enemy casters. Opposing-side indices map to
		/// 4 + t for player casters and 3 - t for enemy casters. Units spanning several places are
		/// listed once.
		/// </summary>
		public List<Unit> GetTargetByAbility( Unit _unit, UnitAbility _ability )
		{
			List<Unit> listTargets = new List<Unit>();
			if( _ability.configBalance.targetSide == "self" )
			{
				listTargets.Add( _unit );
				return listTargets;
			}

			int[] targets = _ability.configBalance.targets;

			bool bEnemy = _unit.IsEnemy();
			int target;
			Unit tunit;

			if( "forwardAndBackward" == _ability.configBalance.targetSide )
			{
				// Only neighbours within one place of the caster count. For example, an enemy on
				// place 5 with targets 0..3 checks places 4-7 and keeps the units on 4 and 6.
				int gamePosOwner = _unit.GetPlace().gamePos;
				for( int i=0; i<targets.Length; i++ )
				{
					if( bEnemy ) target = 4 + targets[i];
					else target = targets[i];
					
					int difI = target-gamePosOwner;
					if( Mathf.Abs(difI) > 1 ) continue;

					tunit = unitsPlaces[target].GetLifeUnit();
					if( tunit == null ) continue;

					if( tunit == _unit ) continue;
					if( tunit.IsEnemy() != _unit.IsEnemy() ) continue;
					if( listTargets.Contains(tunit) ) continue;
					listTargets.Add(tunit);
				}
			}


			else if( "friendWithoutMe" == _ability.configBalance.targetSide )
			{
				for( int i=0; i<targets.Length; i++ )
				{
					if( bEnemy ) target = 4 + targets[i];
					else target = targets[i];
					
					tunit = unitsPlaces[target].GetLifeUnit();
					if( tunit == null ) continue;

					if( tunit == _unit ) continue;
					if( tunit.IsEnemy() != _unit.IsEnemy() ) continue;
					if( listTargets.Contains(tunit) ) continue;
					listTargets.Add(tunit);
				}
			}

			else if( "friend" == _ability.configBalance.targetSide )
			{
				for( int i=0; i<targets.Length; i++ )
				{
					if( bEnemy ) target = 4 + targets[i];
					else target = targets[i];
					
					tunit = unitsPlaces[target].GetLifeUnit();
					if( tunit == null ) continue;
					
					if( tunit.IsEnemy() != _unit.IsEnemy() ) continue;
					if( listTargets.Contains(tunit) ) continue;
					listTargets.Add(tunit);
				}
			}
			else
			{
				// Any other target side means the opposing side: enemy index 0 maps to place 3 and
				// player index 0 to place 4. GetUnit is filtered here by hand for release and hp.
				for( int i=0; i<targets.Length; i++ )
				{
					if( bEnemy )
					{
						target = 3 - targets[i];
					}
					else
					{
						target = 4 + targets[i];
					}
					
					tunit = unitsPlaces[target].GetUnit();
					if( tunit == null ) continue;
					if( tunit.IsReleased() ) continue;
					if( tunit.GetHp() <= 0 ) continue;
					if( listTargets.Contains(tunit) ) continue;
					
					listTargets.Add(tunit);
				}
			}
			return listTargets;
		}

		/// <summary>
		/// Kills every living player unit and lets TestSessionEnd flag the loss; it is ignored once
		/// the end is already flagged.
		/// </summary>
		public void Surrender()
		{
			if( gameEnded ) return;
			if( bEndFinalTime ) return;
			
			Unit[] a = GetLifeUnitsByPos(indexesPosMonsters);
			foreach( Unit u in a ) u.Die(null, Unit.EKillАFeature.None, true);
			TestSessionEnd();
		}


		
		/// <summary>
		/// Returns a uniformly random living unit from places 0-3, or null when none is left.
		/// </summary>
		public Unit GetRandomPlayerUnit()
		{
			Unit[] a = GetLifeUnitsByPos(indexesPosMonsters);
			if( a.Length > 0 )
				return a[UnityEngine.Random.Range(0, a.Length )];
			
			return null;
		}
		
		

		/// <summary>
		/// Counts a drop by kind (special item, then artefact, then part) and rarity 1-4; other
		/// rarity values are not counted.
		/// </summary>
		private void AddItemToStatistic( Item iDrop )
		{
			if( iDrop is IratusItem )
			{
				switch( iDrop.rare )
				{
					case 1: battleStatistic.dropIratusItem0++; break;
					case 2: battleStatistic.dropIratusItem1++; break;
					case 3: battleStatistic.dropIratusItem2++; break;
					case 4: battleStatistic.dropIratusItem3++; break;
				}
			}
			else if( iDrop.isArtefact  )
			{
				switch( iDrop.rare )
				{
					case 1: battleStatistic.dropArtefact0++; break;
					case 2: battleStatistic.dropArtefact1++; break;
					case 3: battleStatistic.dropArtefact2++; break;
					case 4: battleStatistic.dropArtefact3++; break;
				}
			}
			else
			{
				switch( iDrop.rare )
				{
					case 1: battleStatistic.dropPart0++; break;
					case 2: battleStatistic.dropPart1++; break;
					case 3: battleStatistic.dropPart2++; break;
					case 4: battleStatistic.dropPart3++; break;
				}
			}
		}

		/// <summary>
		/// Runs after the end countdown and acts only if one side has no living, non-released unit.
		/// It applies the lich revival, generates drops, sends statistics, advances or fails the
		/// tutorial, shows the end splash, and records the result on the map once.
		/// </summary>
		public void EndBattle()
		{
			int player = 0;
			int enemy = 0;
			for( int i=0; i<listUnits.Count; i++ )
			{
				Unit u = listUnits[i];
				if( u.IsReleased() ) continue;

				if( u.GetHp() <= 0 ) continue;
				if ( u.IsEnemy() )
				{
					enemy++;
				}
				else
				{
					player++;
				}
			}
			
			if( player <= 0  ||  enemy <= 0)
			{
				mode = EMode.SessionEnd;

				GameData gameData = GameData.Instance();

				// On a win with the "phylactery" talent, one randomly chosen dead player unit
				// whose balance sid is "lich" returns at full hp.
				if( player > 0 )
					if( gameData.IsTalantOpen("phylactery" ) )
					{
						List<Unit> luUnits = new List<Unit>();
						for( int i=0; i<listUnits.Count; i++ )
						{
							Unit u = listUnits[i];
							if( u.GetHp() > 0 ) continue;
							if ( u.IsEnemy() ) continue;
							if( u.uiUnit == null ) continue;

							int rnd = UnityEngine.Random.Range(0, 100);
							if( u.GetHp() <= 0 && u.GetConfigBalance().sid == "lich" )
							{
									luUnits.Add(u);
							}
						}
						if( luUnits.Count > 0 )
						{
							int rnd = UnityEngine.Random.Range(0, luUnits.Count );
							Unit dreadCrawler = luUnits[rnd];
							Debug.Log("Lich resurection");
							dreadCrawler.currentStat.hp = dreadCrawler.currentStat.iMaxHp;
						}
					}
				
				gameEnded = true;

				// Drops are generated before the statistics so that drop counts and escaped
				// enemies can be read from dropGenerator.
				dropGenerator.Generate( player > 0 );
				GameStatistic.Instance().SendMinionsStatistic(listUnits);
				GameStatistic.Instance().SendTalantsAfterBattle();

				battleStatistic.round = GLOBAL.Instance.battlesCount;
				battleStatistic.minionDie = statDieMonster;
				battleStatistic.win = player > 0;
				battleStatistic.gameTime = Time.time - battleTimeStart;

				battleStatistic.escapedEnemies = dropGenerator.NUmEscapedUnit();

				foreach( Item iDrop in dropGenerator.dropItems )
				{
					AddItemToStatistic(iDrop);
				}
				if( dropGenerator.bestItem != null )
				{
					AddItemToStatistic(dropGenerator.bestItem);
				}

				GameStatistic.Instance().SendBattleStatistic(battleStatistic);

				if( player > 0  )
				{
					if( gameData.data.gameDifficulty == SaveData.GameDifficulty.Tutorial )
					{
						SaveTutorialData std = TutorialData.Instance().data;
						// A tutorial win moves FirstBattle to FirstRoom, TwoBattle to TwoRoom and
						// ThreeBattle to FourRoom; other stages are left as they are.
						switch( std.progress )
						{
							case ETutorialProgress.FirstBattle:
								std.progress = ETutorialProgress.FirstRoom;
							break;
							case ETutorialProgress.TwoBattle:
								std.progress = ETutorialProgress.TwoRoom;
							break;
							case ETutorialProgress.ThreeBattle:
								std.progress = ETutorialProgress.FourRoom;
							break;
						}
					}
				}
				else if( gameData.data.gameDifficulty == SaveData.GameDifficulty.Tutorial )
				{
					TutorialData.Instance().data.gameOver = true;
					TutorialData.Instance().Save("EndBattle-Tutorial");
				}
				
				GameObject o = Garvador.System.Res.Instance().InstPref("ui/endBattleSplash");
				o.GetComponent<CAuiBattleEndSplash>().Init(player > 0);
				
				CAUiHud.me.DisnableControl();

				// The map result and its save are written only while it is still
				// BATTLE_RESULT_WAIT, so a repeated call cannot overwrite the first outcome.
				if( gameData.data.battleResultToMap == GameData.BATTLE_RESULT_WAIT )
				{
					if( null != CAMusicPlayer.me )
					{
						CAMusicPlayer.me.ChangeToSnap("WinSnap" , 1);
					}
					
					if( player > 0 )
					{
						gameData.data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
						Debug.Log("SAVE BATTLE_RESULT_VICTORY");
						
						SoundManager.PlaySet(this.transform, me.battleSounds.fight_win);
						SoundManager.PlaySet(this.transform, battleSounds.voiceCombat_Victory);
					}
					else 
					{
						gameData.data.battleResultToMap = GameData.BATTLE_RESULT_DEFEAT;
						Debug.Log("SAVE BATTLE_RESULT_DEFEAT");
						SoundManager.PlaySet(this.transform, me.battleSounds.fight_loose);
						SoundManager.PlaySet(this.transform, battleSounds.voiceCombat_Defeat);
					}
					gameData.Save("EndBattle");
				}
				
				if( false == debugBattle )
				{
					int res = 0;
					if( player > 0 ) res = 1;
					ALog.SendBattleResult(gameData.data.mapIndex, gameData.data.eventsPassedThisFloor, res, statDieMonster, statDieEnemies, startPartyPlayer, startPartyEnemy );
				}
			}
		}

		/// <summary>
		/// Returns true once the end is flagged. Otherwise it counts living, non-released units per
		/// side; when either side has none it enters SessionEnd and starts the final countdown, and
		/// Update calls EndBattle when that countdown ends. Callers use true to stop the turn flow.
		/// </summary>
		public bool TestSessionEnd()
		{
			if( gameEnded ) return true;
			if( bEndFinalTime ) return true;
			
			int player = 0;
			int enemy = 0;
			for( int i=0; i<listUnits.Count; i++ )
			{
				Unit u = listUnits[i];
				if( u.IsReleased() ) continue;
				if( u.GetHp() <= 0 ) continue;
				if ( u.IsEnemy() ) enemy++;
				else player++;
			}
			
			if( player <= 0  ||  enemy <= 0)
			{
				mode = EMode.SessionEnd;
				bEndFinalTime = true;

				return true;
			}
			return false;
		}

		public void ShowMsgDreadDmg()
		{
			TutorialEvent("msg_dread");
		}

		public void ShowMsgDeffence()
		{
			TutorialEvent("msg_defence");
		}

		public void ShowMsgAttackType()
		{
			TutorialEvent("msg_attackType");
		}
		
		public void ShowMsgStand()
		{
			TutorialEvent("msg_stand");
		}

		/// <summary>
		/// Only in tutorial difficulty: each message opens at most once and only if it is listed
		/// for the current tutorial stage. bTutorialOpen halts battle processing until
		/// OnCloseTutorialMsg runs.
		/// </summary>
		public void TutorialEvent( string _sid )
		{
			if( GameData.Instance().data.gameDifficulty != SaveData.GameDifficulty.Tutorial )
				return;

			TutorialData td = TutorialData.Instance();
			if( td.IsMsgShowed( _sid ) ) return;

			List<string> list = new List<string>();
			switch( td.data.progress )
			{
				case ETutorialProgress.FirstBattle:
				{
					list.Add("msg_attackType");
					list.Add("msg_dread");
					list.Add("msg_escape");
					break;
				}
				case ETutorialProgress.TwoBattle:
				{
					list.Add("msg_attackType");
					list.Add("msg_dread");
					list.Add("msg_escape");
					list.Add("msg_defence");
					list.Add("msg_stand");
					break;
				}
				case ETutorialProgress.ThreeBattle:
				{
					list.Add("msg_attackType");
					list.Add("msg_dread");
					list.Add("msg_escape");
					list.Add("msg_defence");
					list.Add("msg_stand");
					break;
				}
			}
			if( !list.Contains(_sid) ) return;

			bTutorialOpen = true;
			ScTutorialMessage.Open( CAUiHud.me.transform, _sid, new ScTutorialMessage.DOnClose(OnCloseTutorialMsg), 50, false );
		}

		private void OnCloseTutorialMsg()
		{
			bTutorialOpen = false;
			CAUiHud.me.UpdateUnitInfo();
		}

		/// <summary>
		/// Enemy summons scan places 7 down to 4 and keep the last empty one found, so the
		/// lowest-numbered free place wins; player summons end on the highest-numbered free place
		/// in 0..3. For example, with enemy places 4 and 6 empty the summon goes to 4. The place
		/// argument is used only when no empty place is found.
		/// </summary>
		public Unit SummonUnit( string _sid, bool _enemy, int place = -1)
		{
			if (_enemy)
			{
				for(int i = 7; i > 3; i--)
				{
					Unit u = unitsPlaces[i].GetLifeUnit();
					if( u == null)
					{
						place = i;
					}
				}
			}
			else
			{
				for(int i = 0; i < 4; i++)
				{
					Unit u = unitsPlaces[i].GetLifeUnit();
					if( u == null)
					{
						place = i;
					}
				}
			}
			
			if (place != -1)
			{
				Unit u = RespUnit(place , _sid, null);
				u.isSummon = true;
				u.OnStartCombat();
				return u;
			}
			
			return null;
		}

		/// <summary>
		/// Finds the first enemy place whose next nodeSize places can all take a unit. For example,
		/// with nodeSize 2 and places 6 and 7 free it uses 6; with only 7 free it returns null,
		/// because a run past place 7 ends the search.
		/// </summary>
		private Unit UnitRespEnemyInNextFreeSlot( string _unitConfigSid, UIUnit _uiUnit)
		{
			UnitCBalance unitBalanceCfg = Configs.UnitBalance(_unitConfigSid);
			for (int i = 4; i < 8; i++)
			{
				bool bIsNextIndexesIsFree = true;
				
				CAUnitPlace place = unitsPlaces[i];
				for(int nodeIndex = 0; nodeIndex < unitBalanceCfg.nodeSize; nodeIndex++)
				{
					int nextIndex = i + nodeIndex;
					if(nextIndex >= 8)
					{
						return null;
					}
					else if (!unitsPlaces[nextIndex].IsCanRespUnitHere())
					{
						bIsNextIndexesIsFree = false;
						break;
					}
				}

				if(bIsNextIndexesIsFree)
				{
					Unit u;
					u = new Unit(place.gamePos, _unitConfigSid, _uiUnit);

					listUnits.Add(u);
					return u;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Spawns on the given place when the place allows it, and returns null otherwise.
		/// </summary>
		private Unit RespUnit(int _iplace, string _unitConfigSid, UIUnit _uiUnit)
		{
			CAUnitPlace place = unitsPlaces[_iplace];
			if (place.IsCanRespUnitHere())
			{
				Unit u = new Unit(_iplace, _unitConfigSid, _uiUnit);
				listUnits.Add(u);
				return u;
			}
			
			return null;
		}

		public void ResetShaders()
		{
			foreach( Unit u in listUnits )
			{
				if( !u.IsReleased() ) u.drawer.ResetShader();
			}
		}


		/// <summary>
		/// GlobalPause keeps the longer of the current and requested pause, so a short pause never
		/// cuts a long one.
		/// </summary>
		public bool IsGlobalPause()
		{
			return globalPauseTime > 0f;
		}

		public void GlobalPauseClear()
		{
			globalPauseTime = 0f;
		}
		
		public void GlobalPause(float _time)
		{
			if( globalPauseTime < _time ) globalPauseTime = _time;
		}



		/// <summary>
		/// Frame loop, in order: loading gate, debug and menu keys, slowed drawers during a pause
		/// or ending, pause countdown, end countdown, tutorial gate, cheats, the deferred selector
		/// refresh, the handler for the current mode, the buff hover trace, then per-unit, camera,
		/// HUD and bubble updates.
		/// </summary>
		void Update()
		{
			if (waitLoading)
			{
				return;
			}
			
			if( Input.GetKeyDown( KeyCode.B ) && Input.GetKey(KeyCode.LeftAlt) )
			{
				foreach( Unit u in listUnits )
				{
					if( !u.IsReleased() ) u.drawer.ResetShader();
				}
			}

			if( Input.GetKeyDown(KeyCode.F1) )
			{
				CAUiHud.me.OpenEncyclopedia();
			}

			// While the escape menu is open nothing below runs, including countdowns.
			if( EscMenuController.b_menuOpen ) return;
			
			if( Input.GetKeyUp( KeyCode.F10 ) || Input.GetKeyUp( KeyCode.Escape ) )
			{
				EscMenuController.MenuOpen();
				return;
			}
			
			float deltaTime = Time.smoothDeltaTime;
			// During a pause or ending, drawers advance at a tenth of the frame time; for example,
			// a 0.016 s frame animates 0.0016 s.
			if( globalPauseTime > 0f || gameEnded || bEndFinalTime)
			{
				foreach( Unit u in listUnits )
				{
					if( u.IsReleased() ) continue;
					u.drawer.Process(deltaTime*0.1f);
				}
				cameraMain.Process();
				CAUiHud.me.Process(deltaTime);
			}

			if( globalPauseTime > 0f )
			{
				globalPauseTime -= Time.smoothDeltaTime;
				return;
			}
			
			
			if (gameEnded)
			{
				return;
			}
			
			if ( bEndFinalTime )
			{
				fFinalTimeLeft -= Time.smoothDeltaTime;
				if (fFinalTimeLeft <= 0)
				{
					// gameEnded is also set here so Update stops in later frames even when
					// EndBattle finds both sides still alive.
					EndBattle();
					gameEnded = true;
				}
				return;
			}


			if( bTutorialOpen ) return;

			//cheatcode section
			if( Input.GetKeyDown(KeyCode.BackQuote))
                CABattleLog.me.gameObject.SetActive(!CABattleLog.me.gameObject.activeInHierarchy);
			
			// Debug keys, active only with cheats on: F9 sets every living unit to 25% of max hp,
			// F2 toggles enemy skipping, F12 reloads the scene, F6 kills every enemy, Shift+F7
			// makes them escape, and Shift+F8 kills the player side.
			if( CACheatCode.cheatActived )
			{
				if (Input.GetKeyDown(KeyCode.F9))
				{
					Unit[] a = GetLifeUnitsByPos(indexesPosAll);
					foreach( Unit u in a )
					{
						u.currentStat.hp = Mathf.RoundToInt( u.currentStat.iMaxHp * 0.25f );
						u.drawer.unitInfo.UpdateInfo();
						u.drawer.unitInfo.StartUpdateHp();
					}
				}

				if (Input.GetKeyDown(KeyCode.F2))
					enemySkipTurnAlways = !enemySkipTurnAlways;
				
				if (Input.GetKeyDown(KeyCode.F12))
				{
					SceneManager.LoadScene("battle");
					return;
				}
				if (Input.GetKeyDown(KeyCode.F6))
				{
					Unit[] a = GetLifeUnitsByPos(indexesPosEnemies);
					foreach( Unit u in a ) u.Die(null, Unit.EKillАFeature.None, false); 
					NextUnitTurn();
				}
				
				if (Input.GetKeyDown(KeyCode.F7) && Input.GetKey(KeyCode.LeftShift ))
				{
					Unit[] a = GetLifeUnitsByPos(indexesPosEnemies);
					foreach( Unit u in a ) u.Escape(false);
					NextUnitTurn();
				}
				if (Input.GetKeyDown(KeyCode.F8) && Input.GetKey(KeyCode.LeftShift ))
				{
					Unit[] a = GetLifeUnitsByPos(indexesPosMonsters);
					foreach( Unit u in a ) u.Die(null, Unit.EKillАFeature.None, false); 
					NextUnitTurn();
				}
			}
			
			if( updateSelectAbilityAfterAllAction )
			{
				if( CheckAllActionComplite() )
				{
					updateSelectAbilityAfterAllAction = false;
					SelectAbilityTargets();
				}
			}

			// SessionEnd has no case here, so once the end is flagged no mode handler runs.
			switch (mode)
			{
			case EMode.ProcessUnitDialog: ProcessUnitDialog(); break;
			case EMode.WaitCastMagic: ProcessWaitCastMagic(); break;
			case EMode.PauseAndNextUnitTurn: ProcessPauseAndNextUnitTurn(); break;
			case EMode.PostMoveQueue: ProcessPostMoveQueue(); break;
				
			case EMode.WaitUnitMoveInStack:
				ProcessWaitUnitMoveInStack();
				break;
				
			case EMode.WaitAction:
				ProcessWaitAction();
				break;
				
			case EMode.ProcessAttack:
				ProcessAttack();
				break;
			case EMode.GoAttackFocus:
				ProcessGoAttackFocus();
				break;
				
			case EMode.GoPlaceFocus:
				ProcessGoPlaceFocus();
				break;
			}


			TraceBuffInfo();
			for (int i = 0; i < listUnits.Count; i++)
			{
				listUnits[i].Process(deltaTime);
			}

			cameraMain.Process();
			CAUiHud.me.Process(deltaTime);
			
			bubblesManager.Process();
		}

		/// <summary>
		/// Joins all perk descriptions with blank lines between them; the "first" flag becomes true
		/// after the first entry.
		/// </summary>
		private void ShowPerksInfo( Unit _unit )
		{
			string txt = string.Empty;
			bool first = false;
			foreach(UnitPerk p in _unit.listPerks )
			{
				if( first ) txt += "\n\n";
				txt += p.GenDescriotion();
				first = true;
			}
			CAUiPopupInfo.me.Show( txt, null );
		}

		/// <summary>
		/// Ignored while the pointer is over UI. A hit on the "debug" layer opens the buff summary
		/// for a buff icon or the perk popup for a perk icon; a miss hides both info popups.
		/// </summary>
		private void TraceBuffInfo()
		{
			if( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
			{
				return;
			}
			
			Ray ray = cameraMain.uCamera.ScreenPointToRay(Input.mousePosition);
			int raymask = 1 << LayerMask.NameToLayer("debug");
            
			RaycastHit2D raycastHit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, raymask);
			if ((raycastHit != null) && (raycastHit.collider != null))
			{
				bool mainTraceInfo = true;

				CAUnitBuff buff = raycastHit.collider.gameObject.GetComponent<CAUnitBuff>();
				if( null != buff )
				{
					mainTraceInfo = false;
					BuffSumViewer.Show(buff.unit, buff.listBuffs);
				}
				
				CAUnitPerkInfoIcon perkInfo = raycastHit.collider.gameObject.GetComponent<CAUnitPerkInfoIcon>();
				if( null != perkInfo )
				{
					ShowPerksInfo( perkInfo.unitInfo.GetUnit() );
					return;
				}
				else if( mainTraceInfo )
				{
					CAUiPopupInfo.me.Hide();
				}

				return;
			}
			CAUiPopupInfo.me.Hide();
			CAUiBuffInfo.me.Setup(null);
		}
		
		/// <summary>
		/// After goAttackTime (0.2 s) switches to ProcessAttack. The attack time is the longer of
		/// the unit's animation and 1.5 s, or 0.3 s for back-plane abilities.
		/// </summary>
		private void ProcessGoAttackFocus()
		{
			fTimeGoAttackFocus -= Time.smoothDeltaTime;
			if (fTimeGoAttackFocus <= 0)
			{
				mode = EMode.ProcessAttack;
				
				float af = currentUnit.GetAnimAttackTime();
				if (af > attackAnimationTime)
				{
					fTimeAttackLeft = af;
				}
				else
				{
					fTimeAttackLeft = attackAnimationTime;
				}
				
				if( needAnimAttackTime == false )
				{
					fTimeAttackLeft = 0.3f;
				}
			}
		}

		/// <summary>
		/// Places 4 and 3 are not scanned. Enemy places go 5 up to 7 and player places 2 down to 0,
		/// so each side is walked outward from the middle.
		/// </summary>
		public void MoveUnitForwardIfCan()
		{
			Unit u;
			for (int i = 5; i < 8; i++)
			{
				u = unitsPlaces[i].GetUnit();
				if (u == null) continue;
				if (u.IsReleased() || 0 >= u.GetHp()) continue;
				
				u.MoveForwardIfCan();
			}
			
			for (int i = 2; i >= 0; i--)
			{
				u = unitsPlaces[i].GetUnit();
				if (u == null) continue;
				if (u.IsReleased() || 0 >= u.GetHp()) continue;
				
				u.MoveForwardIfCan();
			}
		}

		/// <summary>
		/// After goPlaceTime (0.5 s), units step forward and get OnReturnToPlace. Units already
		/// reported as moved go straight to PostMoveQueue, keeping the first saved turn owner;
		/// otherwise the game waits for movement to finish.
		/// </summary>
		private void ProcessGoPlaceFocus()
		{
			fTimeGoPlaceFocus -= Time.smoothDeltaTime;
			if (fTimeGoPlaceFocus <= 0)
			{
				MoveUnitForwardIfCan();
				
				for (int i = 0; i < listUnits.Count; i++)
				{
					Unit u = listUnits[i];
					if( u.IsReleased() ) continue;
					if (u.GetHp() <= 0) continue;
					
					u.OnReturnToPlace();
				}
				
				if (listMovedUnit.Count > 0)
				{
					mode = EMode.PostMoveQueue;
					
					if(unitBeforePostMoveQueue == null)
					{
						unitBeforePostMoveQueue = currentUnit;

					}
				}
				else
				{
					mode = EMode.WaitUnitMoveInStack;
				}
			}
		}

		public void OnAttackStart()
		{
			bAttackAnimProcess = true;
		}

		public void OnAttackComnplite()
		{
			bAttackAnimProcess = false;
			mode = EMode.ProcessAttack;
		}

		/// <summary>
		/// Forces the attack phase on as if its animation had completed.
		/// </summary>
		public void KamicadzeHack()
		{
			OnAttackComnplite();
			mode = EMode.ProcessAttack;
		}

		/// <summary>
		/// Once the attack animation flag clears, the caster and living targets head halfway back
		/// to their places, the camera resets, and GoPlaceFocus starts.
		/// </summary>
		private void ProcessAttack()
		{
			if( !bAttackAnimProcess )
			{
				if( !currentUnit.IsReleased() )
					currentUnit.drawer.SetPlacePos(0.5f);

				for (int i = 0; i < listTargetUnits.Count; i++)
				{
					Unit u = listTargetUnits[i];
					if( !u.IsReleased() ) u.drawer.SetPlacePos( 0.5f );
				}
				
				cameraMain.SetDefValues();
				
				mode = EMode.GoPlaceFocus;
				fTimeGoPlaceFocus = goPlaceTime;
				CAUiInitPanel.me.Show();
			}
		}
		
		/// <summary>
		/// Waits until no living unit is still moving to a point, then collects the move and buff
		/// reactions.
		/// </summary>
		private void ProcessWaitUnitMoveInStack()
		{
			bool wait = false;
			
			for (int i = 0; i < listUnits.Count; i++)
			{
				Unit u = listUnits[i];
				if( u.IsReleased() ) continue;
				if (u.GetHp() <= 0) continue;
				if (u.drawer.IsMoveToPoint() == true)
				{
					wait = true;
					break;
				}
			}
			
			if (wait == false)
			{
				StartPostMoveReaction();
			}
		}
		
		/// <summary>
		/// Collects units flagged as buffed or moved since the last collection, clearing the flags
		/// so each change is reported once. It queues every unit as a possible reactor and records
		/// the turn owner to restore afterwards.
		/// </summary>
		private void StartPostMoveReaction()
		{
			listBuffedUnit.Clear();
			for (int i = 0; i < listUnits.Count; i++)
			{
				Unit u = listUnits[i];
				if( u.IsReleased() ) continue;
				if (u.GetHp() <= 0) continue;
				if (u.bBuffedThisTurn)
				{
					u.bBuffedThisTurn = false;
					listBuffedUnit.Add(u);
				}
			}
			listPostBuffedQueue = new List<Unit>(listUnits);
			
			listMovedUnit.Clear();
			for (int i = 0; i < listUnits.Count; i++)
			{
				Unit u = listUnits[i];
				if( u.IsReleased() ) continue;
				if (u.GetHp() <= 0) continue;
				if (u.bMovedInStack)
				{
					u.bMovedInStack = false;
					listMovedUnit.Add(u);
				}
			}
			listPostMoveQueue = new List<Unit>(listUnits);
			
			mode = EMode.PostMoveQueue;
			
			unitBeforePostMoveQueue = currentUnit;
		}

		/// <summary>
		/// Reuses the post-move pipeline after a spell, marked so that ProcessPostMoveQueue returns
		/// to WaitAction with the caster instead of ending the action.
		/// </summary>
		public void StartPostCastReaction()
		{
			postCastReaction = true;
			mode = EMode.WaitUnitMoveInStack;
		}
		
		/// <summary>
		/// Starts at most one reaction per frame, in priority order: counter-attack, reaction to
		/// moved units, reaction to buffed units, then moving forward. A unit that reacts leaves
		/// its queue. When nothing starts, the phase ends and restores either the caster (after a
		/// spell) or the saved turn owner.
		/// </summary>
		private void ProcessPostMoveQueue()
		{
			bool theSamePhaseAnimProcessing = false;
			
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
			{
				if( u.OnCounterAttack() )
				{
					theSamePhaseAnimProcessing = true;
					break;
				}
			}
			
			if( theSamePhaseAnimProcessing == false && listMovedUnit.Count > 0 )
			{
				for (int i = 0; i < listPostMoveQueue.Count; i++)
				{
					Unit u = listPostMoveQueue[i];
					if( u.IsReleased() ) continue;
					if (u.GetHp() <= 0) continue;
					
					if (u.OnOtherUnitsMoved(listMovedUnit))
					{
						listPostMoveQueue.RemoveAt(i);
						theSamePhaseAnimProcessing = true;
						break;
					}
				}
			}
			
			if( theSamePhaseAnimProcessing == false && listBuffedUnit.Count > 0 )
			{
				for (int i = 0; i < listPostBuffedQueue.Count; i++)
				{
					Unit u = listPostBuffedQueue[i];
					if( u.IsReleased() ) continue;
					if (u.GetHp() <= 0) continue;
					
					if (u.OnOtherUnitsBuffed(listBuffedUnit))
					{
						listPostBuffedQueue.RemoveAt(i);
						theSamePhaseAnimProcessing = true;
						break;
					}
				}
			}
			
			if( theSamePhaseAnimProcessing == false )
			{
				foreach( Unit u in a )
				{
					if (u.OnMoveForward())
					{
						theSamePhaseAnimProcessing = true;
						break;
					}
				}
			}
			
			if ( theSamePhaseAnimProcessing == false )
			{
				if (postCastReaction)
				{
					postCastReaction = false;
					mode = EMode.WaitAction;
					
					currentUnit = unitBeforeCastReaction;
					
					
					listMovedUnit.Clear();
				}
				else
				{
					currentUnit = unitBeforePostMoveQueue;
					unitBeforePostMoveQueue = null;
					GlobalActionsOnReturnToPlace();
				}
			}
		}
		
		/// <summary>
		/// Closes an action: deals accumulated crit/kill dread to every living enemy, counts one
		/// crit turn if monsters scored a crit, moves units forward, then continues with the same
		/// unit or the next one if it died.
		/// </summary>
		private void GlobalActionsOnReturnToPlace()
		{
			listMovedUnit.Clear();
			
			mode = EMode.WaitAction;
			
			if (dreadDamageToEnemyByCrit != 0)
			{
				Unit[] aCrit = GetLifeUnitsByPos(indexesPosEnemies);
				foreach( Unit u in aCrit )
				{
					u.DreadDamage(null, dreadDamageToEnemyByCrit, "none", false);
				}
				dreadDamageToEnemyByCrit = 0;
			}

			if( critInTurnByMonsters > 0 )
			{
				critNum++;
				critInTurnByMonsters = 0;
			}
			
			MoveUnitForwardIfCan();
			
			if( currentUnit == null || currentUnit.currentStat.hp <= 0  )
			{
				NextUnitTurn();
			}
			else
			{
				NextUnitAction();
			}
		}

		/// <summary>
		/// Enemy turns wait on the AI delay and call OnAiTurnStart repeatedly, once per second
		/// after the first step. Player turns read the mouse and keys only when the pointer is not
		/// over UI: Q/W/E/R pick abilities 0-3, Space ends the turn, left click attacks and right
		/// click opens the stat window.
		/// </summary>
		private void ProcessWaitAction()
		{
			if( currentUnit == null ) return;

			if (currentUnit.IsEnemy())
			{
				if( currentUnit.IsReleased() || currentUnit.GetHp() <= 0 )
				{
					NextUnitTurn();
					return;
				}
				
				SelectUnitClear();

				if (enemySkipTurnAlways)
				{
					currentUnit.currentStat.actionPoints = 0;
					NextUnitAction();
					return;
				}
				
				fAiStepDelay -= Time.smoothDeltaTime;
				if (fAiStepDelay <= 0)
				{
					currentUnit.OnAiTurnStart();
					fAiStepDelay = 1f;
				}
			}
			else
			{
				if ( CAUiHud.me.GetActiveUnit() != currentUnit)
				{
					UpdateActiveUnitInfo();
				}
				
				if( !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
				{
					SelectUnitByMouse();
					
					if (Input.GetKeyDown(KeyCode.Mouse0))
					{
						OnClickStartAttack();
					}
					else if (Input.GetKeyDown(KeyCode.Mouse1))
					{
						CAUiHud.me.OpenUnitStatWindow(selectUnit);
					}
					else if (Input.GetKeyDown(KeyCode.Q))
					{
						ActiveUnitAbility(0, true);
					}
					else if (Input.GetKeyDown(KeyCode.W))
					{
						ActiveUnitAbility(1, true);
					}
					else if (Input.GetKeyDown(KeyCode.E))
					{
						ActiveUnitAbility(2, true);
					}
					else if (Input.GetKeyDown(KeyCode.R))
					{
						ActiveUnitAbility(3, true);
					}
					else if (Input.GetKeyDown(KeyCode.Space))
					{
						currentUnit.currentStat.actionPoints = 0;
						NextUnitAction();
					}
				}
			}
		}

		/// <summary>
		/// With index -1 the affect goes to every living target; otherwise it goes only to that
		/// index, and an index past the end does nothing. The shake direction comes from comparing
		/// the first or chosen target's x with the caster's. Returns whether any Affect call
		/// reported an effect.
		/// </summary>
		public bool OnAffectToTargets( UnitAffect _affect, int indexTarget = -1 )
		{
			bool anyOneEffectDetected = false;
			if( listTargetUnits.Count == 0 )
			{
				return false;
			}

			bool cameraLeft = false;
			if( indexTarget == -1 )
			{
				if( false == listTargetUnits[0].IsReleased() && false == currentUnit.IsReleased() )
					cameraLeft = listTargetUnits[0].GetPos().x > currentUnit.GetPos().x;
				
				for (int i = 0; i < listTargetUnits.Count; i++)
				{
					if( listTargetUnits[i].IsReleased() ) continue;
					if (listTargetUnits[i].GetHp() <= 0) continue;
					
					if( listTargetUnits[i].Affect(_affect, listTargetUnits.Count > 1, true) )
					{
						anyOneEffectDetected =  true;
					}
				}
			}
			else if( indexTarget < listTargetUnits.Count )
			{
				if( false == listTargetUnits[indexTarget].IsReleased() && false == currentUnit.IsReleased() )
					cameraLeft = listTargetUnits[indexTarget].GetPos().x > currentUnit.GetPos().x;
				
				if( !listTargetUnits[indexTarget].IsReleased() && listTargetUnits[indexTarget].GetHp() > 0)
					if( listTargetUnits[indexTarget].Affect(_affect, listTargetUnits.Count > 1, true) )
					{
						anyOneEffectDetected =  true;
					}
			}

			if (_affect.cameraShake && anyOneEffectDetected)
			{
				cameraMain.BeginShake(cameraLeft);
			}
			
			return anyOneEffectDetected;
		}

		/// <summary>
		/// Stages an action. It records the targets, redirects a single target unless dontRedirect
		/// applies (the affect's flag wins when an affect is given), sets the group centres by
		/// showType, fills the caster and target groups, re-centres the scene, and starts the
		/// damage, attack and camera animations.
		/// </summary>
		public void AffectUnits( Unit _unitCaster, List<Unit> _unitTargets, UnitAffect _affect, Unit.EAffectMoment _affectMoment, string _showType = "midle", bool _afterReturnMech = true)
		{
			lastAffectTargets = new List<Unit>(_unitTargets);
			
			_unitCaster.ignorePrepOutThisTurn = true;
			_unitCaster.indexTarget = -1;
			
			for (int i = 0; i < _unitTargets.Count; i++)
			{
				_unitTargets[i].bSelected = false;
			}
			
			{
				// Redirection applies only with exactly one target; multi-target lists are used as
				// given.
				if( _unitTargets.Count == 1)
				{
					List<Unit> lu = new List<Unit>();
					if( _affect != null )
					{
						if( _affect.dontRedirect )
						{
							lu.Add(_unitTargets[0]);
						}
						else
						{
							lu.Add(_unitTargets[0].GetRedirectDamageUnit());
						}
					}
					else if( _unitCaster.activeAbility.configBalance.dontRedirect)
					{
						lu.Add(_unitTargets[0]);
					}
					else
					{
						lu.Add(_unitTargets[0].GetRedirectDamageUnit());
					}
					_unitTargets = lu;
				}
			}
			
			currentUnit = _unitCaster;
			// The player group sits on the negative side and the enemy group on the positive side;
			// "range" uses ±10, "midle" ±7, and "melee" or anything else ±5.
			if (_unitTargets.Count > 0)
			{
				switch( _showType )
				{
				case "range":
					unitActionGroups[0].fDefCenterPos = -attackShowParams[1].distFirstUnit;
					unitActionGroups[1].fDefCenterPos = attackShowParams[1].distFirstEnemy;
					break;
				case "midle":
					unitActionGroups[0].fDefCenterPos = -attackShowParams[2].distFirstUnit;
					unitActionGroups[1].fDefCenterPos = attackShowParams[2].distFirstEnemy;
					break;
				case "melee":
				default:
					unitActionGroups[0].fDefCenterPos = -attackShowParams[0].distFirstUnit;
					unitActionGroups[1].fDefCenterPos = attackShowParams[0].distFirstEnemy;
					break;
				}
			}
			else
			{
				unitActionGroups[0].fDefCenterPos = 0;
				unitActionGroups[1].fDefCenterPos = 0;
			}
			
			for (int i = 0; i < unitActionGroups.Length; i++)
			{
				unitActionGroups[i].Clear();
			}
			
			int gi = 0;
			int giEnemy = 1;
			if ( _unitCaster.IsEnemy())
			{
				gi = 1;
				giEnemy = 0;
			}
			
			unitActionGroups[gi].Add(_unitCaster);
			// Back-plane abilities skip the focus delay and the long attack wait.
			mode = EMode.GoAttackFocus;
			if ( false == _unitCaster.activeAbility.configBalance.onBackPlane )
			{
				fTimeGoAttackFocus = goAttackTime;
				needAnimAttackTime = true;
			}
			else
			{
				fTimeGoAttackFocus = 0.0f;
				needAnimAttackTime = false;
			}
			
			listTargetUnits.Clear();
			for (int iUnit = 0; iUnit < _unitTargets.Count; iUnit++)
			{
				Unit u = _unitTargets[iUnit];
				
				if (u == null)
				continue;
				
				if( u.IsReleased() ) continue;
				if (u.GetHp() <= 0)
				continue;
				
				listTargetUnits.Add(u);
				if( _unitCaster != u )
				unitActionGroups[giEnemy].Add(u);
			}
			
			for (int i = 0; i < unitActionGroups.Length; i++)
			{
				unitActionGroups[i].SetDefPos();
			}
			
			for (int i = 0; i < unitActionGroups.Length; i++)
			{
				unitActionGroups[i].ApplyToUnitsActionPos();
			}
			
			// Subtracts the average action position of the caster and targets so the staged group
			// stays centred. For example, caster -7 and one target +9 give 2 / 2 = 1, so they
			// become -8 and +8.
			float act =  _unitCaster.drawer.fActionPos;
			for (int i = 0; i < listTargetUnits.Count; i++)
			{
				if( listTargetUnits[i] == _unitCaster ) continue;
				act += listTargetUnits[i].drawer.fActionPos;
			}
			act /= listTargetUnits.Count + 1;
			_unitCaster.drawer.fActionPos -= act;
			for (int i = 0; i < listTargetUnits.Count; i++)
			{
				if( listTargetUnits[i] == _unitCaster ) continue;
				listTargetUnits[i].drawer.fActionPos -= act;
			}
			
			if ( false == _unitCaster.activeAbility.configBalance.onBackPlane )
			{
				for (int i = 0; i < listTargetUnits.Count; i++)
				{
					listTargetUnits[i].BeginDamageTake();
				}
			}
			
			if( false == _unitCaster.IsReleased() )
			{
				_unitCaster.BeginAttack(_unitTargets, _affectMoment, _affect, _afterReturnMech);
				
				if ( false == _unitCaster.activeAbility.configBalance.onBackPlane )
				{
					float addZoom = 0;
					if( _affect != null )
					{
						addZoom = _affect.addZoom;
					}
					else
					{
						addZoom = _unitCaster.activeAbility.configSystem.addZoom;
					}
					
					if( _unitTargets.Count == 0 ) cameraMain.BeginAttack(_unitCaster, listTargetUnits, true, addZoom );
					else if( _unitTargets[0].IsReleased() ) 
							cameraMain.BeginAttack(_unitCaster, listTargetUnits, true, addZoom );
					else cameraMain.BeginAttack(_unitCaster, listTargetUnits, _unitCaster.GetPos().x > _unitTargets[0].GetPos().x, addZoom );
				}
			}
		}
		
		/// <summary>
		/// Draws up to needNum distinct living, marked units from one side, never the current unit;
		/// it returns fewer when too few exist. For example, asking for 2 with one candidate
		/// returns a list of 1.
		/// </summary>
		private List<Unit> RollRandomTarget( int needNum, bool _enemy )
		{
			List<Unit> calced = new List<Unit>();
			List<Unit> finded = new List<Unit>();
			
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
			{
				if (u == null )
				continue;

				if( u.IsReleased() ) continue;
				if( u.GetHp() <= 0 ) continue;
				if( !u.bAbilityTarget ) continue;
				if( _enemy != u.IsEnemy() ) continue;
				if( currentUnit != u ) finded.Add( u );
			}
			
			for( int i=0; i<needNum; i++ )
			{
				if( finded.Count > 0 )
				{
					int rnd = UnityEngine.Random.Range(0, finded.Count );
					Unit fu = finded[rnd];
					calced.Add(fu);
					finded.RemoveAt(rnd);
				}
				else
				{
					break;
				}
			}
			
			return calced;
		}

		/// <summary>
		/// Same draw, ignoring bAbilityTarget; StartAttack uses it to pick a friendly-fire victim.
		/// </summary>
		private List<Unit> RollRandomTargetNotAT( int needNum, bool _enemy )
		{
			List<Unit> calced = new List<Unit>();
			List<Unit> finded = new List<Unit>();
			
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
			{
				if (u == null )
				continue;

				if( u.IsReleased() ) continue;
				if( u.GetHp() <= 0 ) continue;
				if( _enemy != u.IsEnemy() ) continue;
				if( currentUnit != u ) finded.Add( u );
			}
			
			for( int i=0; i<needNum; i++ )
			{
				if( finded.Count > 0 )
				{
					int rnd = UnityEngine.Random.Range(0, finded.Count );
					Unit fu = finded[rnd];
					calced.Add(fu);
					finded.RemoveAt(rnd);
				}
				else
				{
					break;
				}
			}
			
			return calced;
		}

		/// <summary>
		/// Same draw as the side-specific version, but from both sides.
		/// </summary>
		private List<Unit> RollRandomTarget( int needNum )
		{
			List<Unit> calced = new List<Unit>();
			List<Unit> finded = new List<Unit>();
			
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
			{
				if (u == null )
				continue;

				if( u.IsReleased() ) continue;
				if( u.GetHp() <= 0 ) continue;
				if( !u.bAbilityTarget ) continue;
				if( currentUnit != u ) finded.Add( u );
			}
			
			for( int i=0; i<needNum; i++ )
			{
				if( finded.Count > 0 )
				{
					int rnd = UnityEngine.Random.Range(0, finded.Count );
					Unit fu = finded[rnd];
					calced.Add(fu);
					finded.RemoveAt(rnd);
				}
				else
				{
					break;
				}
			}
			
			return calced;
		}

		/// <summary>
		/// Subtracts from the saved mega resource with no lower bound; StartAttack checks the cost
		/// first.
		/// </summary>
		public void MegaResUse(int _i)
		{
			GameData.Instance().data.megaResourceIratus -= _i;
		}
		
		/// <summary>
		/// Runs the current unit's active ability on a clicked or AI-chosen unit. It pays the mana
		/// and mega-resource costs (skipped in animation test mode), pushes phrases, spends action
		/// points, may turn the attack on an ally, resolves targets by targetType, sorts them by
		/// place and hands them to AffectUnits.
		/// </summary>
		public void StartAttack(Unit _targetUnit)
		{
			if( false == GLOBAL.Instance.animationTestMode )
			{
				if( currentUnit.activeAbility.configBalance.costMana > 0 )
				{
					if( currentUnit.activeAbility.configBalance.costMana > mana ) return;
					ManaUse( currentUnit.activeAbility.configBalance.costMana );
				}

				if( currentUnit.activeAbility.configBalance.costMegaRes > 0 )
				{
					if( currentUnit.activeAbility.configBalance.costMegaRes > 
						GameData.Instance().data.megaResourceIratus ) return;
					MegaResUse( currentUnit.activeAbility.configBalance.costMegaRes );
				}
			}

			if( false == currentUnit.activeAbility.configBalance.onBackPlane )
			{
				CAUiInitPanel.me.Hide();
				abilityPopupInfo.Hide();
				CAUiPopupInfo.me.Hide();
			}


			if( currentUnit.activeAbility.configBalance.pushPhraseEvent != string.Empty )
			{
				currentUnit.PushPhrase( currentUnit.activeAbility.configBalance.pushPhraseEvent );
			}

			if( currentUnit.activeAbility.configSystem.phraseSid != string.Empty )
			{
				currentUnit.PushPhraseBySid( currentUnit.activeAbility.configSystem.phraseSid );
			}

			AbilityInfoShowHide();

			// eatAllAp and the "prepareMode" mechanic end the unit's action points outright; other
			// abilities subtract their AP cost.
			if( currentUnit.activeAbility.configBalance.eatAllAp ||
				currentUnit.activeAbility.HaveMechanic("prepareMode")
				)
				currentUnit.currentStat.actionPoints = 0;
			else
			{
				currentUnit.currentStat.actionPoints -= currentUnit.activeAbility.configBalance.costAp;
			}
			
			if ( currentUnit.activeAbility.id < currentUnit.unitStatistic.abilityUse.Length)
			{
				currentUnit.unitStatistic.abilityUse[currentUnit.activeAbility.id]++;
			}
			
			List<Unit> targetUnits = new List<Unit>();
			
			unitsSelector.HideSelector();

			
			// Friendly fire needs at least one other living unit on the caster's side. A roll of
			// 0..99 below chanceAttackFriendly replaces every target with one random ally; for
			// example, chance 25 and roll 17 triggers it, and with no ally found the turn ends.
			bool smbAround = false;
			if( currentUnit.IsEnemy())
			{
				smbAround = GetLifeUnitsByPos(indexesPosEnemies).Length > 1;
			}
			else 
			{
				smbAround = GetLifeUnitsByPos(indexesPosMonsters).Length > 1;
			}
			
			int rnd = UnityEngine.Random.Range(0, 100);
			if (smbAround && rnd < currentUnit.currentStat.chanceAttackFriendly)
			{
				CABattleLog.Print("attack friendy "+ currentUnit.currentStat.chanceAttackFriendly+"  > rnd "+rnd);
				currentUnit.PrintText( Garvador.System.LocKit.Get("buff_insanityBerserk_name", false).text, UnitInfoText.EType.Dread );
				
				targetUnits = RollRandomTargetNotAT(1, currentUnit.IsEnemy());
				if ( targetUnits.Count == 0)
				{
					NextUnitTurn();
					return;
				}
			}

			else if("aoe" == targetType )
			{
				Unit[] aaa = GetLifeUnitsByPos(indexesPosAll);
				foreach( Unit u in aaa )
				{
					if (u == null )
						continue;
					
					if( u.IsReleased() ) continue;
					if( u.GetHp() <= 0 ) continue;
					if( !u.bAbilityTarget ) continue;
					
					if( currentUnit != u ) targetUnits.Add( u );
				}
			}

			else if("withBuff" == targetType )
			{
				Unit[] aaa = GetLifeUnitsByPos(indexesPosAll);
				foreach( Unit u in aaa )
				{
					if (u == null )
						continue;
					
					if( u.IsReleased() ) continue;
					if( u.GetHp() <= 0 ) continue;
					if( !u.bAbilityTarget ) continue;
					
					if( currentUnit != u )
						if( u.IsHaveBuff(false) )
							targetUnits.Add( u );
				}
			}

			else if( "rnd" == targetType )
			{
				targetUnits = RollRandomTarget(1);
			}
			
			else if( "rnd2" == targetType )
			{
				targetUnits = RollRandomTarget( 2 );
			}

			else if( "friend1enemy2" == targetType )
			{
				List<Unit> list1 = RollRandomTarget( 1, currentUnit.IsEnemy() );
				List<Unit> list2 = RollRandomTarget( 2, !currentUnit.IsEnemy() );
				for( int i=0; i<list1.Count; i++ )
					targetUnits.Add(list1[i]);

				for( int i=0; i<list2.Count; i++ )
					targetUnits.Add(list2[i]);
			}

			else if( "last2" == targetType )
			{
				// Takes the first two living units found on places 0-3 in index order, that is,
				// the lowest-numbered places.
				Unit[] a = GetLifeUnitsByPos(indexesPosMonsters);
				int num = a.Length;
				if( num > 2 ) num = 2;
				for( int i=0; i<num; i++ )
				{
					targetUnits.Add(a[i]);
				}
			}
			
			else if( _targetUnit != null)
			{
				if( currentUnit.activeAbility.configBalance.dontRedirect)
				{
					targetUnits.Add(_targetUnit);
				}
				else 
				{
					targetUnits.Add( _targetUnit.GetRedirectDamageUnit() );
				}
			}

			if(currentUnit.IsEnemy())
			{
				targetUnits.Sort(Unit.CompareByPlaceInv);
			}
			else
			{
				targetUnits.Sort(Unit.CompareByPlace);
			}

			unitMarker.Hide();

			AffectUnits(currentUnit, targetUnits, null, Unit.EAffectMoment.OnHit, currentUnit.activeAbility.configSystem.showType );
		}
		
		public void UpdateActiveUnitInfo()
		{
			CAUiHud.me.SetupUnit(currentUnit);

			CAUiInitPanel.me.UpdatePositionByIniciative();
			unitsSelector.UpdateSelector(currentUnit.activeAbility.configBalance.targetType);
			unitMarker.SetUnit(currentUnit);
		}
		
		/// <summary>
		/// True when the caster stands to the right of the first target; false when there is no
		/// live caster or no target.
		/// </summary>
		public bool IsDamageFromLeft()
		{
			if (currentUnit == null) return false;
			if( currentUnit.IsReleased() ) return false;
			if (listTargetUnits == null || listTargetUnits.Count == 0) return false;
			return currentUnit.GetPos().x > listTargetUnits[0].GetPos().x;
		}
		
		public void SelectUnitClear()
		{
			if ( selectUnit != null)
			{
				selectUnit.bSelected = false;
				selectUnit = null;
			}
		}

		/// <summary>
		/// Selects a unit for preview. Unless info is pinned by the UI, a change of selection hides
		/// the previous previews first, then shows the target preview on a valid target and the
		/// current unit's move info.
		/// </summary>
		public void SelectUnit(Unit _unit, bool _selectUnitByUiIniciative = false)
		{
			selectUnitByUiIniciative = _selectUnitByUiIniciative;
			if( !abilityInfoShowByUI && selectUnit != _unit ) // очистили и скрыли инфо
			{
				if( null != selectUnit )
				{
					AbilityInfoShowHide();
					selectUnit.bSelected = false;
					selectUnit = null;
				}
			}
			
			selectUnit = _unit;
			selectUnit.bSelected = true;
			
			CAUiHud.me.SetupTargetUnit(selectUnit);

			if(!abilityInfoShowByUI && !currentUnit.IsReleased() )
			{
				if( selectUnit != null && selectUnit.bAbilityTarget )
				{
					selectUnit.drawer.moveInfo.ShowTarget( currentUnit.activeAbility );
				}
				
				currentUnit.drawer.moveInfo.Show( currentUnit.activeAbility );
			}
		}
		
		/// <summary>
		/// Returns true when the selection came from the initiative panel, or when a ray hit a
		/// collider whose parent carries CAUnitInfo. int.MinValue has only bit 31 set, so the mask
		/// selects layer 31 alone. Over UI, or on a miss, unpinned previews are hidden and false is
		/// returned.
		/// </summary>
		private bool SelectUnitByMouse()
		{
			if( selectUnitByUiIniciative )
			{
				return true;
			}
			
			if( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
			{
				if( !abilityInfoShowByUI ) AbilityInfoShowHide();
				return false;
			}
			
			Ray ray = cameraMain.uCamera.ScreenPointToRay(Input.mousePosition);
			int raymask = int.MinValue;
            
			RaycastHit2D raycastHit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, raymask);
			if ((raycastHit != null) && (raycastHit.collider != null))
			{
				Transform tr = raycastHit.collider.transform.parent;
				if( null != tr )
				{
					CAUnitInfo unitInfo = tr.gameObject.GetComponent<CAUnitInfo>();
					if( null != unitInfo )
					{
						SelectUnit( unitInfo.GetUnit() );
						return true;
					}
				}
			}
			
			if( !abilityInfoShowByUI ) AbilityInfoShowHide();
			return false;
		}

		/// <summary>
		/// Same ray as SelectUnitByMouse; a marked unit is attacked, and any other unit gets the
		/// invalid-target text.
		/// </summary>
		private void OnClickStartAttack()
		{
			Ray ray = cameraMain.uCamera.ScreenPointToRay(Input.mousePosition);
			int raymask = int.MinValue;
            
			RaycastHit2D raycastHit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, raymask);
			if ((raycastHit != null) && (raycastHit.collider != null))
			{
				Transform tr = raycastHit.collider.transform.parent;
				if( null != tr )
				{
					CAUnitInfo unitInfo = tr.gameObject.GetComponent<CAUnitInfo>();
					if( null != unitInfo )
					{
						Unit u = unitInfo.GetUnit();

						if( u.bAbilityTarget )
							StartAttack(u);
						else
							FxUnitInvalidTarget( u );
					}
				}
			}
		}

		public void FxUnitInvalidTarget( Unit _unit )
		{
			if( Time.time - timeLastInvalidTarget >= 0.5f )
			{
				timeLastInvalidTarget = Time.time;
				_unit.PrintText( Garvador.System.LocKit.Get("msg_Invalid_target", false).text, UnitInfoText.EType.Damage );
			}
		}
		
		public void PlayFxBubble( Unit _unit, string _text)
		{
			GameObject o = Garvador.System.Res.Instance().InstPref("ui/unitDialog");
			o.transform.SetParent( uiCanvas.transform, true );
			o.transform.localScale = new Vector3(1,1,1);
				
			CAUiUnitDialog dialog = o.GetComponent<CAUiUnitDialog>(); 
			dialog.Init(_unit, _text);
		}
		
		public void PlayFxString( Transform _parent, string _text, string _prefab)
		{
			GameObject o = Garvador.System.Res.Instance().InstPref(_prefab);
			CADmgNumbers dmg = o.GetComponent<CADmgNumbers>();
			dmg.SetText( ""+_text );
			
			Transform t = o.transform;
			
			t.SetParent( _parent );
			t.localEulerAngles = new Vector3(0,0,0);
			t.localPosition = new Vector3(0,0,0);
			t.localScale = new Vector3(1,1,1);
		}
		
		/// <summary>
		/// Spawns the effect at the average position of the non-released targets with y fixed at
		/// 6.3. With no targets it uses x and z of 0.
		/// </summary>
		public void PlayFxBetweenTargets( string _fx )
		{
			Vector3 v = new Vector3();
			float num  = 0;
			for( int i=0; i<listTargetUnits.Count; i++ )
			{
				Unit u = listTargetUnits[i];
				if( u.IsReleased() ) continue;
				
				v += u.GetPos();
				num++;
			}
			if( num > 0 ) v /= num;
			
			v.y = 6.3f;
			GameObject o = Garvador.System.Res.Instance().InstPref(_fx, v, null);
		}

		/// <summary>
		/// Spawns the effect on the named bone; an existing CAUnitFxController is initialised with
		/// the unit, or one is added with the bone name.
		/// </summary>
		public void PlayEffectOnUnit( Unit _unit, string _fx, string _bonesName)
		{
			if( _unit.IsReleased() ) return;

			GameObject o = Garvador.System.Res.Instance().InstPref(_fx, _unit.drawer.GetBones(_bonesName), null);
			o.transform.localEulerAngles = new Vector3(0,0,0);
			CAUnitFxController comp = o.GetComponent<CAUnitFxController>();
			if (null != comp)
			{
				comp.Init(_unit);
			}
			else
			{
				o.AddComponent<CAUnitFxController>().Init(_unit, _bonesName);
			}
		}
		/// <summary>
		/// For the "enemy" side, true if any configured index i has a living unit on place 4 + i.
		/// For "summon", true if an own-side place is empty (enemies check 4-6, players 0-3). Any
		/// other side counts as true. A "withBuff" target type overrides all of this and needs a
		/// living buffed unit on places 4-6.
		/// </summary>
		public bool IsHaveTargetForAbility( Unit _unit, UnitAbility ability )
		{
			bool result = false;
			if( "enemy" == ability.configBalance.targetSide )
			{
				for(int i=0; i<4; i++)
				{
					int ef = global::System.Array.IndexOf(ability.configBalance.targets, i);
					if( ef >= 0 )
					{
						Unit u = unitsPlaces[4+i].GetLifeUnit();
						if( u != null )
						{
							result = true;
						}
					}
				}
			}
			
			else if( "summon" == ability.configBalance.targetSide )
			{
				if( _unit.IsEnemy() )
				{
					result = false;
					for(int i=4; i<7; i++)
					{
						Unit u = unitsPlaces[i].GetLifeUnit();
						if( u == null )
						{
							result = true;
							break;
						}
					}
				}
				else
				{
					result = false;
					for(int i=0; i<4; i++)
					{
						Unit u = unitsPlaces[i].GetLifeUnit();
						if( u == null )
						{
							result = true;
							break;
						}
					}
				}
			}
			else
			{
				result = true;
			}

			if( "withBuff" == ability.configBalance.targetType )
			{
				result = false;
				for( int i=4; i<7; i++ )
				{
					Unit u = unitsPlaces[i].GetLifeUnit();
					if ( u != null )
					{
						if( u.IsHaveBuff(false) == true )
						{
							result = true;
							break;
						}
					}
				}
			}
			
			return result;
		}

		public bool IsHaveTargetForAbility(int _i )
		{
			UnitAbility ability = currentUnit.abilities[_i];
			return IsHaveTargetForAbility( currentUnit, ability );
		}

		/// <summary>
		/// Player calls are honoured only in WaitAction on a player turn. Indices past the
		/// configured abilities are ignored, except the move and skip indices. When
		/// BeginAbilityInsMechanics reports an instant resolution, the turn ends after the 2 s
		/// pause.
		/// </summary>
		public void ActiveUnitAbility(int _i, bool _byPlayer = false )
		{
			
			if( _byPlayer )
			{
				if (mode != EMode.WaitAction)
					return;
				
				if( currentUnit.IsEnemy() )
					return;
			}
			
			if ( _i != Unit.indexAbilityMove && _i != Unit.indexAbilitySkip )
			if( _i >= currentUnit.GetConfigSystem().abilities.Length ) return;

			iUnitActiveAbility = _i;
			
			CAUiHud.me.SetActiveMagic(-1);
			
			CAUiHud.me.SetActiveAbility(iUnitActiveAbility);
			UnitAbility ability = currentUnit.SetActiveAbility(iUnitActiveAbility, out targetType);
			
			if( currentUnit.BeginAbilityInsMechanics( _i ) )
			{
				unitsSelector.HideSelector();
				NextUnitTurnAfterPause();
			}
			else
			{
				if( false == currentUnit.IsEnemy() )
					unitsSelector.UpdateSelector( targetType );
				else
					unitsSelector.HideSelector();
			}
		}

		public void PullAminTargets()
		{
			for( int i=0; i<listTargetUnits.Count; i++ )
			{
				Unit u = listTargetUnits[i];
				if( u == null )
				{
					continue;
				}
				
				if( u.IsReleased() ) continue;
				if( u.GetHp() <= 0 ) continue;
				
				u.drawer.PullAnimMe();
			}
		}

		/// <summary>
		/// Slots 8 and above are ignored. The flag is mirrored into bAbilityTarget only for a
		/// living, non-released unit on that place.
		/// </summary>
		public void AbilitySlotEnable(int _slot, bool _v)
		{
			if( _slot >= 8 ) return;
			abilitySlotsEnable[_slot] = _v;
			
			Unit u = unitsPlaces[_slot].GetUnit();
			if( u != null )
			if( !u.IsReleased() && u.GetHp() > 0 )
			{
				u.bAbilityTarget = _v;
			}
		}
		
		public void AbilitySlotsClear()
		{
			for(int i=0; i<abilitySlotsEnable.Length; i++)
			{
				AbilitySlotEnable(i, false);
			}
		}
		
		/// <summary>
		/// Uses the same mapping as GetTargetByAbility: player to enemy is +4, player to own side
		/// is the same index, enemy to player is 3 - s, enemy to own side is +4. For example, an
		/// enemy targeting slots 0 and 1 marks places 3 and 2.
		/// </summary>
		public void AbilitySlotsAdd(int[] _inSlots, bool _meEnemy, bool _targetEnemy)
		{
			if( !_meEnemy )
			{
				if( _targetEnemy )
				{
					for(int i=0; i<_inSlots.Length; i++)
					{
						AbilitySlotEnable( _inSlots[i]+4, true);
					}
				}
				else
				{
					for(int i=0; i<_inSlots.Length; i++)
					{
						AbilitySlotEnable( _inSlots[i], true);
					}
				}
			}
			else
			{
				if( _targetEnemy )
				{
					for(int i=0; i<_inSlots.Length; i++)
					{
						AbilitySlotEnable( 3 - _inSlots[i], true);
					}
				}
				else
				{
					for(int i=0; i<_inSlots.Length; i++)
					{
						AbilitySlotEnable( _inSlots[i]+4, true);
					}
				}
			}
		}

		public void SetTargets(List<Unit> _list)
		{
			listTargetUnits = new List<Unit>(_list);
		}
		
		/// <summary>
		/// Walks places 7 down to 0 and looks only at the first living, non-released unit found. It
		/// is true only if that unit is _u.
		/// </summary>
		public bool IsItLastEnemy(Unit _u)
		{
			for (int i = 7; i >= 0; i--)
			{
				Unit u = unitsPlaces[i].GetUnit();
				if (u == null) continue;
				if ( u.IsReleased() ) continue;
				if (u.GetHp() <= 0) continue;
				if (u == _u) return true;
				return false;
			}
			return false;
		}

		
		public void OnUnitAttacked(Unit _target, Unit _caster, bool _dontCounterAttack)
		{
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a )
				u.OnUnitAttacked(_target, _caster, _dontCounterAttack);
		}

		/// <summary>
		/// Updates crit/kill dread and death counts, notifies every living unit, then raises
		/// eventMonsterDie for player units or eventEnemyDie for enemies.
		/// </summary>
		public void OnUnitKiller( Unit _u, Unit _killer, Unit.EKillАFeature _feature )
		{
			if( _u.IsEnemy() )
			{
				if( "taskMaster" != _u.GetConfigBalance().sid )
					dreadDamageToEnemyByCrit += 3;
				else
					dreadDamageToEnemyByCrit -= 30;
			}
			else
			{
				dreadDamageToEnemyByCrit -= 10;
			}
			
			if( _u.IsEnemy() ) statDieEnemies++; else  statDieMonster++;
			
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a ) u.OnUnitKilled(_u, _killer, _feature);
			
			if( null != eventMonsterDie )
			{
				
				if( false == _u.IsEnemy() ) eventMonsterDie(_u);
			}
			
			if( null != eventEnemyDie )
			{
				
				if( true == _u.IsEnemy() ) eventEnemyDie(_u);
			}
		}
		
		public void OnUnitEscape( Unit _u)
		{
			Unit[] a = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in a ) u.OnUnitEscape(_u);
		}
		
		public void UnitsAnimSpeedSet(float _f)
		{
			Unit[] aff = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in aff ) u.drawer.AnimSpeedSet(_f);
		}
		
		public void UnitsAnimSlowStart(float _f)
		{
			Unit[] aff = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in aff ) u.drawer.AnimSlowStart(_f);
		}
		
		public void UnitsAnimNormalSpeed()
		{
			Unit[] aff = GetLifeUnitsByPos(indexesPosAll);
			foreach( Unit u in aff ) u.drawer.AnimNormalSpeed();
		}
		
		private void ReleaseObjectByClassOnPos( int _pos, string _classObject )
		{
			CAUnitPlace place = unitsPlaces[_pos];
			foreach( ObjectInPlace o in place.listObjectsInPlace )
			{
				if( !o.life ) continue;
				if( _classObject != o.config.objectClass ) continue;
				o.Release();
			}
		}
		
		/// <summary>
		/// Unknown sids are ignored. Live objects whose class appears in overrideObjectClass are
		/// released from that place first, so the new object replaces them. The object is then
		/// tracked by both the place and the owner, so _owner must be non-null.
		/// </summary>
		public void AddObjectInPlace( int _pos, string _sid, Unit _owner )
		{
			ObjectInPlaceConfig cfg = Configs.GetObjectInPlace(_sid);
			if( cfg == null ) return; 
			
			if( cfg.overrideObjectClass != null )
			{
				foreach( string s in cfg.overrideObjectClass )
				{
					ReleaseObjectByClassOnPos( _pos, s );
				}
			}
			
			ObjectInPlace objInPlace = new ObjectInPlace();
			
			CAUnitPlace place = unitsPlaces[_pos];
			place.listObjectsInPlace.Add(objInPlace);
			objInPlace.Init(place, cfg, _owner);
			_owner.listOwnerPlaceObject.Add(objInPlace);
		}
		
		/// <summary>
		/// Hides the current unit's move info and, for a marked target, the selected unit's
		/// preview, then unpins UI-driven info.
		/// </summary>
		public void AbilityInfoShowHide()
		{
			if( currentUnit != null )
				if( !currentUnit.IsReleased() )
				{
					currentUnit.drawer.moveInfo.Hide();
				}
				
			if( selectUnit != null )
			if( selectUnit.bAbilityTarget )
			if( !selectUnit.IsReleased() )
			{
				selectUnit.drawer.moveInfo.Hide();
			}
			
			abilityInfoShowByUI = false;
		}
		
		public void AbilityInfoShow( UnitAbility _ability)
		{
			abilityInfoShowByUI = true;
			currentUnit.drawer.moveInfo.Show( _ability );
		}
		
		/// <summary>
		/// True if any unit from the last AffectUnits call is still alive and not released.
		/// </summary>
		public bool IsHaveLifeHitTarget()
		{
			for( int i=0; i<lastAffectTargets.Count; i++ )
			{
				Unit u = lastAffectTargets[i];
				if( u == null ) continue;
				if( !u.IsReleased() && u.GetHp() > 0 )
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Waits 1 s when phrases are queued, 0 when there are none or _dontWait is set. Even with
		/// 0, the continuation runs from ProcessUnitDialog on a later Update, not inside this call.
		/// </summary>
		public void DialogStart( EDialogContinue _continue, bool _dontWait = false )
		{
			if( _dontWait )
			{
				fDialogTimeLeft = 0.0f;
			}
			else if( phraseManager.IsHavePhrases() )
			{
				fDialogTimeLeft = 1f;
			}
			else
			{
				fDialogTimeLeft = 0f;
			}
			
			dialogContinue = _continue;
			mode = EMode.ProcessUnitDialog;
			
			phraseManager.Process();
		}

		private void ProcessUnitDialog()
		{
			fDialogTimeLeft -= Time.smoothDeltaTime;
			if( fDialogTimeLeft <= 0f )
			{
				switch( dialogContinue )
				{
				case EDialogContinue.StartGame:
					ContinueStartBattle();
					break;
				case EDialogContinue.StartTurn:
					ContinueNextUnitTurn();
					break;
				}
			}
		}
		
		public void PlayFxOnManaBar( string _fx)
		{
			GameObject o = Garvador.System.Res.Instance().InstPref(_fx);
			
			o.transform.SetParent( cameraMain.trManaFxPos );
			o.transform.localPosition = new Vector3(0,0,1);
			o.transform.localEulerAngles = new Vector3(0,0,0);
			o.transform.localScale = new Vector3(1,1,1);
		}
		
		/// <summary>
		/// Collects units on the given places in the order given, without a life filter; units
		/// covering several places are listed once.
		/// </summary>
		public Unit[] GetUnitsByPos(int[] _poses)
		{
			List<Unit> aff = new List<Unit>();
			foreach( int pos in _poses )
			{
				Unit u = unitsPlaces[pos].GetUnit();
				if( u == null ) continue;
				if( aff.Contains(u)) continue;
				aff.Add(u);
			}
			return aff.ToArray();
		}
		
		/// <summary>
		/// Same as GetUnitsByPos but through GetLifeUnit, so only living units are returned.
		/// </summary>
		public Unit[] GetLifeUnitsByPos(int[] _poses)
		{
			List<Unit> aff = new List<Unit>();
			foreach( int pos in _poses )
			{
				Unit u = unitsPlaces[pos].GetLifeUnit();
				if( u == null ) continue;
				if( aff.Contains(u)) continue;
				aff.Add(u);
			}
			return aff.ToArray();
		}

		/// <summary>
		/// Re-sorts the remaining turn queue after initiative changes and refreshes the initiative
		/// panel.
		/// </summary>
		public void UpdateIniciative()
		{
			listTurnQueue.Sort( Unit.CompareByInitiative );
			CAUiInitPanel.me.UpdateIniciative();
		}
		
		/// <summary>
		/// Update runs one handler per mode. SessionEnd has no handler; it only stops turn
		/// processing until EndBattle.
		/// </summary>
		private enum EMode
		{
			WaitAction,
			WaitCastMagic,
			GoAttackFocus,
			ProcessAttack,
			GoPlaceFocus,
			WaitUnitMoveInStack,
			PostMoveQueue,
			SessionEnd,
			PauseAndNextUnitTurn,
			ProcessUnitDialog
		}
	}
}
