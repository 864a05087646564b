using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvador;
using Garvador.Battle;
using Iratus.MainMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Garvador.SaveData;

namespace Game.Tests
{
	/// <summary>The battle scene's jobs, on the Player's "battle" and "EscMenu" scenes: a battle run by TorroRen from BattleInit
	/// to the write-back, the escape menu over it, and the rules under them.</summary>
	public class BattleTests : EngineTest
	{
		static TorroRen Game => TorroRen.me;

		static Unit At(int slot) => Game.unitsPlaces[slot].GetUnit();

		static void Do(string command) => Player.Program.Run(command);

		/// <summary>Starts the game as the Player does (the boot scene's kept objects), with a fresh prefab cache.</summary>
		static void Boot()
		{
			new Garvador.System.Res();
			Player.Scenes.Register();
			SceneManager.LoadScene(Player.Scenes.First);
			EngineLoop.Frames(5);
			Random.InitState(7);
		}

		/// <summary>Loads a battle of a new Normal game on the first map level, the starting party in slots 0-3 (bride, skeleton,
		/// zombie, dark knight); units stand in their slots and nothing has acted yet (the load screen still holds the controller).</summary>
		static GameData StartBattle(string battle, System.Action<SaveData> prepare = null)
		{
			Boot();
			var gd = GameData.Instance();
			gd.savePath = profile + "/";
			gd.InitNewPlayerSave(GameDifficulty.Normal, GameType.NONE, true);
			gd.data.mapIndex = 0;
			GLOBAL.Instance.currentItarusMana = GLOBAL.Instance.maximumItarusMana = 100;
			GLOBAL.Instance.UnitsForBattle = gd.data.allUnits.Where(u => !string.IsNullOrEmpty(u?.sid)).ToList();
			prepare?.Invoke(gd.data);
			BattleInit.Init(Configs.Battle(battle), null, "Cave_", 3, 4);
			EngineLoop.Frames(2);
			return gd;
		}

		/// <summary>Starts the tutorial battle from the Player's menu, as a new player does, and waits for the load screen.</summary>
		static void StartTutorial()
		{
			Boot();
			Do("click Play");
			Do("click NewGame");
			Do("click Slot0");
			Do("click Tutorial/Choose");
			EngineLoop.RunUntil(() => Game != null && !Game.waitLoading);
		}

		/// <summary>Clicks on a unit as the player does, by its object's name (the n-th of that name).</summary>
		static void ClickOn(Unit u)
		{
			string name = u.drawer.uGameObject.name;
			Do($"click {name}#{Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToList().IndexOf(u.drawer.uGameObject) + 1}");
		}

		/// <summary>Runs frames; the player closes each tutorial message and, on a player's turn, does what playerTurn does (a key or a click).</summary>
		static void Play(System.Func<bool> done, System.Action playerTurn)
		{
			for (int i = 0; i < 20000 && !done(); i++)
			{
				if (Object.FindObjectOfType<ScTutorialMessage>()) Do("click tutorialMessage(Clone)/Close");
				var u = Game.GetCurrentUnit();
				if (u != null && !u.IsEnemy() && !Game.IsGlobalPause() && Game.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).Length > 0) playerTurn();
				else EngineLoop.Frame();
			}
		}

		static Text Label(string path) => GameObject.Find(path).GetComponent<Text>();

		[Fact]
		public void TutorialBattleIsPlayedToVictoryAndItsResultWrittenToTheSave()
		{
			StartTutorial();
			var gd = GameData.Instance();
			var squad = GLOBAL.Instance.UnitsForBattle.ToArray();
			Assert.Equal("battle", SceneManager.GetActiveScene().name);
			Assert.Equal(new[] { "miner", "conscript" }, Game.GetUnitsList().Where(u => u.IsEnemy()).Select(u => u.GetConfigBalance().sid));
			Assert.Equal("40", GameObject.Find("skeleton(Clone)/unitInfo(Clone)/Hp").GetComponent<TextMesh>().text);

			// The HUD opens the encyclopedia; an entry opens its message.
			Do("click Encyclopedia");
			Assert.Equal("Creation", Label("encElement(Clone)/Text").text);
			Do("click encElement(Clone)");
			Assert.False(GameObject.Find("panelEncyclopedia"));
			Assert.Equal("Creation", Label("tutorialMessage(Clone)/Caption").text);
			Do("click tutorialMessage(Clone)/Close");

			// The player clicks the first enemy its unit's ability can hit.
			Play(() => Game.gameEnded, () =>
			{
				var target = Game.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).FirstOrDefault(e => e.bAbilityTarget);
				if (target != null) ClickOn(target); else EngineLoop.Frame();
			});

			Assert.True(Game.gameEnded);
			Assert.Contains("msg_attackType", TutorialData.Instance().data.showedMsg);
			var fighters = Game.GetUnitsList().Where(u => !u.IsEnemy()).ToArray();
			Assert.Equal(squad, fighters.Select(u => u.uiUnit));
			Assert.All(fighters, u => Assert.Equal(Mathf.Max(0, u.GetHp()), Mathf.RoundToInt(u.uiUnit.Health)));
			Assert.Equal(GameData.BATTLE_RESULT_VICTORY, gd.data.battleResultToMap);
			Assert.Equal(ETutorialProgress.FirstRoom, TutorialData.Instance().data.progress);
			var saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(gd.savePath + "PlayerSave.svf"));
			Assert.Equal((2, 1), (saved.battleResultToMap, saved.talantsPoint));
			Assert.Equal(new[] { "heart", "blood", "bones", "weapon", "rags" }, saved.allItems.Select(i => i.sid));

			EngineLoop.Frames(120);
			Assert.Equal("Victory", Label("endBattleSplash(Clone)/SplashCanvas/Caption").text);
			Assert.Equal(1 + 1 + 5, Object.FindObjectsOfType<CAUiBattleEndItem>().Length);
			Do("click endBattleSplash(Clone)/SplashCanvas/Close");
			Assert.Equal("main", SceneManager.requested.Last());
		}

		[Fact]
		public void EscapeInBattleOpensTheMenuThatResumesOrAsksBeforeTheMainMenu()
		{
			StartTutorial();
			AssetBundleLoader.me.LoadSoundAssetBundle();   // the sound manager outlives the engine's reset: it loaded the bundle for an older loader
			Do("key Escape");
			Assert.True(EscMenuController.b_menuOpen);
			var unit = Game.GetCurrentUnit();
			Do("key Space");   // the battle waits: the unit keeps its turn
			Assert.Same(unit, Game.GetCurrentUnit());
			Do("click Resume");
			Assert.False(EscMenuController.b_menuOpen);
			Assert.Null(GameObject.Find("EscMenu"));
			Do("key Space");
			Assert.NotSame(unit, Game.GetCurrentUnit());

			Do("key Escape");
			Do("click MainMenu");
			Assert.Equal("Leave the battle? The fight will count as lost.", Label("EscMenuCanvas/modalDialog(Clone)/Text").text);
			Do("click modalDialog(Clone)/Yes");
			Assert.Equal("LoadingMenu", SceneManager.GetActiveScene().name);
		}

		static UnitAffect Hit(Unit caster, int damage, int accuracy = 100, int luck = -1, bool magic = false) =>
			new UnitAffect { caster = caster, unitAbility = caster.abilities[0], damageMin = damage, damageMax = damage, accuracy = accuracy, luck = luck, magicAttack = magic };

		[Fact]
		public void AHitMissesDodgesIsWardedLosesArmorOrCrits()
		{
			StartBattle("l1_battle1");
			var (knight, miner) = (At(3), At(4));
			// A miss is counted per attacker; dodge stops a physical hit and ward a magic one, each using up its point.
			Assert.False(miner.Affect(Hit(knight, 10, accuracy: -1)));
			Assert.False(miner.Affect(Hit(knight, 10, accuracy: -1)));
			Assert.Equal(2, miner.FindMissUnit(knight).count);
			miner.currentStat.dodge = miner.currentStat.ward = 1;
			Assert.False(miner.Affect(Hit(knight, 10)));
			Assert.False(miner.Affect(Hit(knight, 10, magic: true)));
			Assert.Equal((28, 0, 0), (miner.GetHp(), miner.currentStat.dodge, miner.currentStat.ward));

			// Armor (1) takes from a physical hit, not from a magic one; a crit (x1.5) passes dodge and armor.
			Assert.True(miner.Affect(Hit(knight, 10)));
			Assert.Equal(28 - 9, miner.GetHp());
			Assert.True(miner.Affect(Hit(knight, 5, magic: true)));
			Assert.Equal(19 - 5, miner.GetHp());
			miner.currentStat.dodge = 1;
			Assert.True(miner.Affect(Hit(knight, 4, luck: 100)));
			Assert.Equal(14 - 6, miner.GetHp());
		}

		[Fact]
		public void DreadMakesEnemiesInsaneThenKillsAndBuffsLastTheirTurns()
		{
			StartBattle("l1_battle1");
			var (bride, skeleton, miner, miner2) = (At(0), At(1), At(4), At(5));
			// Sanity at 0 makes an enemy insane (its panic buff), not a minion; more dread at 0 kills.
			miner.DreadDamage(bride, 40, "none");
			Assert.Equal(0, miner.GetSanity());
			Assert.Equal(25, miner.currentStat.chanceAttackFriendly);
			skeleton.DreadDamage(miner, 100, "none");
			Assert.Empty(skeleton.buffs);
			miner.DreadDamage(bride, 80, "none");
			Assert.True(miner.IsReleased());
			Assert.Contains(miner, Game.listDieFromFear);

			// Buffs count down at their unit's turn start: bleed hits (0.3 of the miner's 4-7), a crit adds a turn.
			int hp = skeleton.GetHp();
			skeleton.AddBuff("debuff_weak", miner2);
			skeleton.AddBuff("debuff_bleed", miner2);
			var shield = skeleton.AddBuff("spell_boneShield", bride, bCrit: true);
			Assert.Equal(0.8f, skeleton.currentStat.damagePersent);
			skeleton.SetMyTurn(true);
			Assert.Equal((hp - 1, 3), (skeleton.GetHp(), skeleton.buffs.Count));
			skeleton.SetMyTurn(true);
			Assert.Equal((hp - 2, 1f), (skeleton.GetHp(), skeleton.currentStat.damagePersent));
			Assert.Equal(new[] { shield }, skeleton.buffs);
			Assert.Equal(1, shield.turnLeft);
		}

		[Fact]
		public void EnemyAiAttacksWithTheAbilityItsSlotAllowsAtAUnitInReach()
		{
			StartBattle("l1_battle2");
			var seen = new Dictionary<Unit, (int ability, int slot)>();
			Unit acting = null;
			// The player skips each turn; an enemy's choice is read from the targets it sets in its turn.
			for (int i = 0; i < 20000 && seen.Count < 2; i++)
			{
				var u = Game.GetCurrentUnit();
				if (u != null && u.IsEnemy() && !seen.ContainsKey(u) && acting != u) { acting = u; Game.SetTargets(new List<Unit>()); }
				if (acting != null && Game.GetTragets().Length > 0) { seen[acting] = (acting.activeAbility.id, Game.GetTragets()[0].GetPlace().gamePos); acting = null; }
				if (u != null && !u.IsEnemy()) Tap(KeyCode.Space); else EngineLoop.Frame();
			}
			Assert.Equal(2, seen.Count);
			Assert.All(seen.Values, s => Assert.Equal(0, s.ability));
			Assert.All(seen.Values, s => Assert.Contains(s.slot, new[] { 2, 3 }));
		}

		[Fact]
		public void ObjectInPlaceHitsItsSlotCountsDownAndIsReleased()
		{
			StartBattle("l1_battle1");
			var (bride, miner, miner2) = (At(0), At(4), At(5));
			var place = Game.unitsPlaces[4];
			ObjectInPlace Put(ObjectInPlaceConfig cfg)
			{
				var o = new ObjectInPlace();
				place.listObjectsInPlace.Add(o);
				o.Init(place, cfg, bride);
				bride.listOwnerPlaceObject.Add(o);
				return o;
			}
			var idol = Put(new ObjectInPlaceConfig { sid = "idol", roundsLeft = 2, dreadOnTurn = 1, dreadOnNewUnit = 0.5f, releaseIfCasterDie = false });
			var trap = Put(new ObjectInPlaceConfig { sid = "trap", ownerTurn = 1 });
			var totem = Put(new ObjectInPlaceConfig { sid = "totem" });
			bride.currentStat.GetRealDamage(out _, out _, out int dreadMin, out int dreadMax);

			int sanity = miner.GetSanity();
			bride.SetMyTurn(true);
			Assert.InRange(sanity - miner.GetSanity(), dreadMin, dreadMax - 1);
			Assert.Equal((true, false, true), (idol.life, trap.life, totem.life));
			miner.Die(bride, Unit.EKillАFeature.None);
			sanity = miner2.GetSanity();
			Game.MoveUnitForwardIfCan();
			Assert.Same(miner2, place.GetUnit());
			Assert.InRange(sanity - miner2.GetSanity(), Mathf.RoundToInt(dreadMin * 0.5f), Mathf.RoundToInt(dreadMax * 0.5f) - 1);

			idol.OnRoundEnd();
			totem.OnRoundEnd();
			Assert.True(idol.life);
			idol.OnRoundEnd();
			totem.OnRoundEnd();
			Assert.Equal((false, true), (idol.life, totem.life));
			bride.Die(null, Unit.EKillАFeature.None, true);
			Assert.False(totem.life);
		}

		[Fact]
		public void PhraseManagerSaysTheHighestPriorityPhraseNotSaidLately()
		{
			StartBattle("l1_battle1");
			var (skeleton, miner) = (At(1), At(4));
			UnitPhrase Phrase(Unit u, string type, string text) => new UnitPhrase(u, new UnitCPhrase { type = type, text = text });
			var start = Phrase(skeleton, "qStartCombat", "zombie_phrase_start");
			var crit = Phrase(skeleton, "qHittingACritical", "skeleton_phrase_crit");
			var insane = Phrase(miner, "qInsanity", "conscript_phrase_insanity");
			var phrases = new PhraseManager();
			void Say(params UnitPhrase[] ps) { foreach (var p in ps) phrases.Push(p); phrases.Process(); }

			Say(start, insane, crit);
			Assert.False(phrases.IsHavePhrases());
			Assert.Equal((-100, -100, 0), (start.lastSayTurn, crit.lastSayTurn, insane.lastSayTurn));
			EngineLoop.Frames(25);
			Assert.Contains("I want to go home!", Object.FindObjectsOfType<CAUiUnitDialog>().Select(d => d.uiText.text));
			Say(start, insane, crit);
			Assert.Equal(0, crit.lastSayTurn);
			miner.Die(skeleton, Unit.EKillАFeature.None);
			Game.iRound = 2;
			Say(insane, start);
			Assert.Equal((2, 0), (start.lastSayTurn, insane.lastSayTurn));
		}

		[Fact]
		public void WonMapBattleRollsDropsAndWritesUnitsBuffsAndRewardsBack()
		{
			var gd = StartBattle("l1_elite", d =>
			{
				d.allUnits[1].buffs = new List<BuffSave> { new BuffSave { sid = "debuff_weak", battlesLast = 2 }, new BuffSave { sid = "buff_guard", battlesLast = 1 } };
				d.enemiesParty_De_Buffs = new List<BuffSave> { new BuffSave { sid = "debuff_weak", battlesLast = 2 } };
			});
			var (bride, skeleton, foreman, minerA, minerB) = (At(0), At(1), At(4), At(5), At(6));
			Assert.NotNull(skeleton.BuffFind("buff_guard"));
			Assert.NotNull(foreman.BuffFind("debuff_weak"));
			var drop = Configs.Instance().dropConfig.chanceByLevel[0];
			var drops = Game.dropGenerator;
			try
			{
				// Every roll drops (regular and special items); the relic roll never does.
				(drop.chanceDrop, drop.chanceDropSpecial, drop.itemDropChance) = (100, 100, -1);
				minerB.Escape(true);
				bride.Die(null, Unit.EKillАFeature.None, true);
				foreman.Die(skeleton, Unit.EKillАFeature.None);
				minerA.Die(skeleton, Unit.EKillАFeature.None);
				EngineLoop.RunUntil(() => Game.gameEnded);
			}
			finally { Configs.Instance().LoadDifDependedConfigs(GameDifficulty.Normal, true); }

			var all = drops.dropItems.Append(drops.bestItem).ToArray();
			Assert.Equal(8 + 8 + Item.ARTEFACTS.Length, all.Length);
			Assert.Equal(Item.ARTEFACTS.OrderBy(a => a), all.Where(i => i.isArtefact).Select(i => i.sid).OrderBy(a => a));
			Assert.All(all.Where(i => i.isArtefact), i => Assert.InRange(i.rare, 2, 4));
			Assert.True(drops.bestItem.isArtefact);
			Assert.All(all.Where(i => i.isArtefact), i => Assert.True(i.rare <= drops.bestItem.rare));
			Assert.DoesNotContain(drops.bestItem, drops.dropItems);

			var saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(profile, "PlayerSave.svf")));
			Assert.Equal((2, 3 + 2, 3 + 1, 16 + drops.dropItems.Count), (saved.battleResultToMap, saved.talantsPoint, saved.megaResourceIratus, saved.allItems.Count));
			Assert.Equal(("", "", 0f), (saved.allUnits[0].sid, bride.uiUnit.sid, bride.uiUnit.Health));
			Assert.Equal(skeleton.GetHp(), Mathf.RoundToInt(skeleton.uiUnit.Health));
			Assert.Equal(new[] { ("debuff_weak", 1) }, saved.allUnits[1].buffs.Select(b => (b.sid, b.battlesLast)));
			Assert.Equal(new[] { ("debuff_weak", 1) }, gd.data.enemiesParty_De_Buffs.Select(b => (b.sid, b.battlesLast)));
			Assert.Equal(Game.mana, GLOBAL.Instance.currentItarusMana);

			// After a map victory the splash offers one more item, the best one in the middle; the pick goes on to the room.
			EngineLoop.Frames(60);
			Do("click endBattleSplash(Clone)/SplashCanvas/Close");
			EngineLoop.Frames(60);
			Do("click endBattleAdditionalItem(Clone)/Item1");
			Assert.True(EngineLoop.RunUntil(() => SceneManager.requested.LastOrDefault() == "main", 300));
			Assert.Same(drops.bestItem, gd.data.allItems.Last());
		}

		[Fact]
		public void SurrenderLosesTheBattleAndLeavesTheWoundedEnemiesInTheirMapRoom()
		{
			var gd = StartBattle("l1_battle1");
			Main.WriteMap(4, "battle");	// the battle's room is the fifth, the party came from the fourth
			At(4).currentStat.hp = 5;
			EngineLoop.RunUntil(() => !Game.waitLoading);
			Do("click Surrender");
			Do("click modalDialog(Clone)/Yes");
			EngineLoop.RunUntil(() => Game.gameEnded);
			EngineLoop.Frames(30);
			Assert.Equal("Defeat", Label("endBattleSplash(Clone)/SplashCanvas/Caption").text);
			Assert.Equal(GameData.BATTLE_RESULT_DEFEAT, gd.data.battleResultToMap);
			Assert.Empty(Game.dropGenerator.dropItems);
			Assert.All(gd.data.allUnits.Take(4), u => Assert.Equal("", u.sid));

			// Back in the room, the map puts the party in the room it came from; the wounded enemies hold theirs.
			Do("click endBattleSplash(Clone)/SplashCanvas/Close");
			Assert.Equal("main", SceneManager.GetActiveScene().name);
			var map = Main.SavedMap();
			Assert.Equal(4, map.playerX);
			Assert.Equal(new[] { ("miner", 5, true), ("miner", 28, true) }, map.elements[4].units.Select(u => (u.sid, u.hp, u.alreadyUsed)));
		}

		[Fact]
		public void PlayerCastsAnOpenSpellOnceARoundPayingItsMana()
		{
			StartBattle("l1_battle1", d => GameData.Instance().TalantOpen("soulDrain"));
			var miner = At(4);
			Play(() => Game.magicOnThisTurn, () => Do(Game.goCursorMagicFx ? "click miner(Clone)" : "click Magic0"));
			Assert.Equal((100 - 20, 28 - 12), (Game.mana, miner.GetHp()));
			EngineLoop.Frames(30);
			Do("click Magic0");
			Assert.Null(Game.goCursorMagicFx);
			Game.magicOnThisTurn = false;   // as the next round begins
			CAUiHud.me.UpdateMagic();
			Do("click Magic0");
			Assert.NotNull(Game.goCursorMagicFx);
		}

		[Fact]
		public void ItemPerksActOnTheirTriggerWhenTheirSlotMatches()
		{
			StartBattle("l1_battle1", d =>
			{
				foreach (var u in d.allUnits.Take(2)) u.items[0].perks = new[] { new UnitPerk { convetion = "convStartPos3", actions = new[] { "perkAttack3Long" } } };
				d.allUnits[1].items[1].perks = new[] { new UnitPerk { convetion = "convTurnStart", actions = new[] { "perkArmor2" } } };
			});
			var (bride, skeleton) = (At(0), At(1));
			EngineLoop.RunUntil(() => Game.iRound == 1);
			Assert.Equal((true, false), (bride.BuffFind("buff_perk_attack3") != null, skeleton.BuffFind("buff_perk_attack3") != null));
			Assert.Null(skeleton.BuffFind("buff_perk_armor2"));
			skeleton.SetMyTurn(true);
			Assert.NotNull(skeleton.BuffFind("buff_perk_armor2"));
		}
	}
}
