using System;
using System.Collections.Generic;
using System.Linq;
using Garvador;
using Garvador.Battle;
using Garvador.Map;
using Iratus.GameMenu;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Player
{
	/// <summary>
	/// This file: "battle" (TorroRen with its cameras, unit places, HUD, initiative strip, log, popups and load
	/// screen), "EscMenu" (loaded additively by Escape) and the prefabs the battle code instantiates. Layers as
	/// the project sets them: units on 0 (front 8, final 9), the UI on 5, the end splash on 29 and the collider a
	/// click on a unit hits on 31; each camera sees the layers it draws. Buttons of prefabs get persistent listeners,
	/// which their clones keep, as a prefab file's inspector links.
	/// </summary>
	public static partial class Scenes
	{
		const int BattleUnitsLayer = TorroRen.ilayerDefualt, BattleFrontLayer = TorroRen.ilayerFront, BattleFinalLayer = TorroRen.ilayerFinal;
		const int BattleUiLayer = 5, BattleSplashLayer = 29, UnitClickLayer = 31;
		static readonly string[] sharedUnitMeshes = { "skeleton", "zombie", "brideOfIratus", "darkKnight", "vampire", "banshee", "miner", "conscript", "foreman", "overseer" };

		/// <summary>Project components that objects link to as plain parts, with what their object also holds.</summary>
		static readonly Dictionary<Type, Type[]> battleParts = new Dictionary<Type, Type[]>
		{
			[typeof(CAUiPortrait)] = new Type[0], [typeof(CAHealthBar)] = new[] { typeof(MeshRenderer) }, [typeof(CAUnitPerkInfoIcon)] = new Type[0],
			[typeof(CAUiAbiltySelector)] = new[] { typeof(Image) }, [typeof(CAUiBattleEndUnit)] = new Type[0], [typeof(CATutorialSubMsg)] = new Type[0],
			[typeof(ItemCell)] = new[] { typeof(Image) }, [typeof(CAUiPopupShowing)] = new[] { typeof(Image) }, [typeof(CARoomUiAbilityHint)] = new Type[0],
		};

		static partial void RegisterBattle()
		{
			Scene("battle", BuildBattle);
			Scene("EscMenu", BuildEscMenu);
			RegisterSharedPrefabs();
			// The arenas a battle asks for: <skin>_<arena> of levels.json's skins and lists (the tutorial map's Cave with floor 0's list),
			// <skin>_default, and the battle tester's names.
			foreach (var arena in new[] { "Cave_default", "Prison_default", "Prison_mine", "Prison_barracks", "Cave_cave", "Cave_mine", "Cave_barracks", "Mine", "Lab", "Mine3", "Prison2" })
				BattlePrefab("arenas/" + arena, typeof(SpriteRenderer));
			Resources.RegisterPrefab("system/unitInfo", BuildUnitInfo);
			BattlePrefab("system/buffInfo", typeof(CAUnitBuffsInfo));
			BattlePrefab("system/moveDir", typeof(CAUnitMoveDir));
			BattlePrefab("system/buffIcon", typeof(CAUnitBuff));
			for (int i = 1; i <= 4; i++)
				foreach (var s in new[] { "attack", "buff" }) BattlePrefab("fx/selector/select_" + s + "_" + i, typeof(SpriteRenderer));
			BattlePrefab("ui/battleLogText", typeof(Text));
			Resources.RegisterPrefab("ui/roundSeparator", () => InitStripEntry<CAUiInitSeparator>("roundSeparator"));
			Resources.RegisterPrefab("ui/initiativeUnit", () => InitStripEntry<CAUiInitUnit>("initiativeUnit", typeof(CAUiPortrait)));
			BattlePrefab("ui/buffIconInHud", typeof(Image), typeof(CAUiBuffIconInHud));
			BattlePrefab("ui/unitDialog", typeof(VerticalLayoutGroup), typeof(CAUiUnitDialog));
			Resources.RegisterPrefab("ui/UnitDescription", BuildUnitDescription);
			Resources.RegisterPrefab("ui/RecipeElem", () => BattlePart<ItemCell>(Node("RecipeElem", null, typeof(Image))).gameObject);
			BattlePrefab("ui/endBattleElement", typeof(CAUiBattleEndItem));
			Resources.RegisterPrefab("ui/endBattleSplash", BuildEndSplash);
			Resources.RegisterPrefab("ui/endBattleAdditionalItem", BuildAdditionalItem);
			Resources.RegisterPrefab("ui/tutorialMessage", BuildTutorialMessage);
			Resources.RegisterPrefab("ui/encyclopedia/panelEncyclopedia", () => BuildEncyclopedia(null));
			Resources.RegisterPrefab("ui/encyclopedia/encElement", () =>
			{
				var go = Node("encElement", null, typeof(Image), typeof(Button));
				var element = BattlePart<CAUiEncyclopediaElement>(go, ("text", Label("Text", go.transform)));
				go.GetComponent<Button>().onClick.AddPersistentListener(element.OnBtn);
				return go;
			});
		}

		/// <summary>The unit and fx prefabs that the room draws too: unit skeletons (one "hit" event in each attack
		/// animation, as the art has), shadows, mana and cursor effects, floating numbers, the ability hint and unit effects.</summary>
		static void RegisterSharedPrefabs()
		{
			foreach (var mesh in sharedUnitMeshes)
				Resources.RegisterPrefab("units/" + mesh, () =>
				{
					var go = Node(mesh, null, typeof(MeshRenderer));
					BattlePart<SkeletonAnimation>(go).skeletonDataAsset = UnitSkeleton();
					return go;
				});
			foreach (var fx in new[] { "fx/unit_shadow", "fx/Mana_Use", "fx/Mana_Add", "fx/Cursor_Test" }) BattlePrefab(fx, typeof(SpriteRenderer));
			foreach (var kind in new[] { "Damage", "Crit", "Health", "Dread", "Buff", "Debuff" })
				Resources.RegisterPrefab("fx/" + kind + "Numbers", () =>
				{
					var go = Node(kind + "Numbers", null, typeof(CADestroyAfterTime), typeof(ParticleSystem), typeof(ParticleSystemRenderer));
					BattlePart<CADmgNumbers>(go, ("textMesh", Node("Text", go.transform, typeof(MeshRenderer)).AddComponent<TextMesh>()));
					return go;
				});
			Resources.RegisterPrefab("ui/panelAbilityInfo", () =>
			{
				var go = Node("panelAbilityInfo", null, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
				var t = go.transform;
				var info = go.AddComponent<CAUiAbilityPopupInfo>();	// its camera is the one that opens it
				(info.text, info.text2, info.textLevel, info.aoeConnector, info.panelMoves) = (Label("Name", t), Label("Description", t), Label("Cost", t), Add<Image>("AoeConnector", t), Node("Moves", t));
				(info.abilityPoses, info.moves) = (Images("Place", t, 8), Images("Move", info.panelMoves.transform, 4));
				return go;
			});
			foreach (var fx in new[] { "Die", "Escape_FX", "Blood_Demage", "Blood_Demage_Monsters", "Fire_Demage", "Block_FX", "Ward_FX", "Heart_FX", "Insanity_FX", "Enrage_FX" })
				BattlePrefab("fx/Prefabs/" + fx, typeof(SpriteRenderer), typeof(CAUnitFxController));
		}

		/// <summary>The encyclopedia panel: its entries' list and a close button. The battle scene holds one, which the
		/// HUD's button and GLOBAL's F1 show; the code makes another from the prefab where none is loaded.</summary>
		static GameObject BuildEncyclopedia(Transform parent)
		{
			var go = Node("panelEncyclopedia", parent);
			var panel = BattlePart<CAUiEncyclopedia>(go, ("content", Node("Content", go.transform).GetComponent<RectTransform>()));
			Localised(MakeButton("Close", panel.transform, "Close")).onClick.AddPersistentListener(panel.Hide);
			return go;
		}

		static SkeletonDataAsset UnitSkeleton()
		{
			var skeleton = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			var data = skeleton.GetSkeletonData(false);
			var hit = new EventData("hit");
			data.Events.Add(hit);
			foreach (var a in new[] { "attack1", "attack2", "buff" }) data.Animations.Add(new Spine.Animation(a, 1f, new Spine.Event(0.5f, hit)));
			return skeleton;
		}

		static T BattlePart<T>(GameObject go, params (string field, object value)[] links) where T : Component => (T)Part(go, typeof(T), battleParts, links);

		/// <summary>A prefab of one object holding the given components, each linked to its parts.</summary>
		static void BattlePrefab(string path, params Type[] types) => Resources.RegisterPrefab(path, () =>
		{
			var go = Node(path.Split('/').Last(), null);
			foreach (var t in types) Part(go, t, battleParts);
			return go;
		});

		/// <summary>An entry of the initiative strip, linked to its own rectangle.</summary>
		static GameObject InitStripEntry<T>(string name, params Type[] with) where T : CAUiInitObject
		{
			var go = Node(name, null, typeof(Image));
			foreach (var t in with) Part(go, t, battleParts);
			BattlePart<T>(go, ("rectTransform", go.GetComponent<RectTransform>()));
			return go;
		}

		static Camera BattleCamera(GameObject go, float depth, params int[] layers)
		{
			var camera = go.GetComponent<Camera>() ?? go.AddComponent<Camera>();
			(camera.depth, camera.orthographicSize, camera.cullingMask) = (depth, 10f, layers.Aggregate(0, (mask, layer) => mask | 1 << layer));
			return camera;
		}

		// ---------------- battle ----------------
		static void BuildBattle()
		{
			var root = Node("Battle", null, false);
			Node("EventSystem", root.transform, typeof(EventSystem));

			// The camera rig: the scene camera (units and the unit click colliders), the front camera and the final
			// one that shows the rendered scene, the front units and the UI.
			var rig = Node("CameraRig", root.transform);
			var cameraObject = Node("MainCamera", rig.transform, typeof(BlurOptimized));
			cameraObject.transform.localPosition = new Vector3(0, 0, -10);
			var camera = BattlePart<CACamera>(cameraObject, ("uCamera", BattleCamera(cameraObject, 0, BattleUnitsLayer, UnitClickLayer)),
				("uCameraFront", BattleCamera(Node("FrontCamera", cameraObject.transform), 1, BattleFrontLayer)),
				("uCameraFinal", BattleCamera(Node("FinalCamera", cameraObject.transform), 2, BattleFinalLayer, BattleUiLayer)));

			var places = Enumerable.Range(0, 8).Select(i =>
			{
				var place = BattlePart<CAUnitPlace>(Node("Place" + i, root.transform));
				place.gamePos = i;
				place.transform.position = new Vector3(-17 + 4 * i + (i > 3 ? 3 : 0), -3, 0);
				return place;
			}).ToArray();
			var selector = BattlePart<CAUnitsSelector>(Node("UnitsSelector", root.transform));
			var marker = BattlePart<CAActiveUnitMarker>(Node("UnitMarker", root.transform, typeof(Animator)));

			var canvas = Node("Canvas", root.transform, typeof(Canvas));
			var constCanvas = Node("ConstCanvas", root.transform, typeof(Canvas), typeof(CanvasScaler));
			(constCanvas.GetComponent<Canvas>().renderMode, constCanvas.GetComponent<Canvas>().worldCamera) = (RenderMode.ScreenSpaceCamera, camera.uCameraFinal);
			BuildHud(constCanvas.transform);
			var initPanel = Node("InitPanel", constCanvas.transform);
			BattlePart<CAUiInitPanel>(initPanel, ("textRound", Label("Round", initPanel.transform)));
			BattlePart<CAUiPopupInfo>(Node("PopupInfo", constCanvas.transform, typeof(VerticalLayoutGroup)), ("uCamera", camera.uCameraFinal),
				("canvasRT", constCanvas.GetComponent<RectTransform>()));
			BattlePart<CABattleLog>(Node("BattleLog", constCanvas.transform));
			var buffRow = Node("Buff", null, false);
			BattlePart<CAUiBuff>(buffRow);
			var buffInfo = BattlePart<CAUiBuffInfo>(Node("BuffInfo", constCanvas.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)), ("goRefBuff", buffRow));
			buffRow.transform.SetParent(buffInfo.transform, false);
			BattlePart<CAUiBattleLoadScreen>(Node("LoadScreen", constCanvas.transform));
			BuildEncyclopedia(canvas.transform);
			WithLayer(canvas, BattleUiLayer);
			WithLayer(constCanvas, BattleUiLayer);

			var game = Node("Game", root.transform).AddComponent<TorroRen>();
			(game.cameraMain, game.unitsPlaces, game.unitsSelector, game.unitMarker) = (camera, places, selector, marker);
			(game.uiCanvas, game.uiConstCanvas) = (canvas.GetComponent<Canvas>(), constCanvas.transform);
			root.SetActive(true);
		}

		/// <summary>The HUD: the acting and the targeted unit, four ability buttons, four spell buttons on two tabs,
		/// mana, the encyclopedia and surrender buttons; its buttons call the HUD's handlers.</summary>
		static void BuildHud(Transform parent)
		{
			var go = Node("Hud", parent, typeof(GraphicRaycaster));
			var abilities = Node("Abilities", go.transform);
			var magic = Node("Magic", go.transform);
			var hud = go.AddComponent<CAUiHud>();
			Wire(hud, ("skillBtnContainer", abilities), ("btnSurrender", MakeButton("Surrender", go.transform, "Surrender", hud.BtnSurrender).gameObject),
				("btnMagicsTabs", Enumerable.Range(0, 2).Select(i => MakeButton("MagicTab" + i, magic.transform, "" + (i + 1), () => hud.SelectMagicsTab(i))).ToArray()),
				("magicButtons", Enumerable.Range(0, 4).Select(i => SkillButton<CAUiMagicButton>("Magic" + i, magic.transform, b => b.OnBtnSkill)).ToArray()));
			for (int i = 0; i < 4; i++) SkillButton<CAUiUnitAbilityButton>("Ability" + i, abilities.transform, b => b.OnBtnSkill);
			MakeButton("Encyclopedia", go.transform, "?", hud.OpenEncyclopedia);
			Part(go, typeof(CAUiHud), battleParts);
		}

		/// <summary>An ability or spell button: the Button on its own object, calling the component's handler.</summary>
		static T SkillButton<T>(string name, Transform parent, Func<T, UnityEngine.Events.UnityAction> handler) where T : Component
		{
			var go = Node(name, parent, typeof(Image), typeof(Button));
			var button = BattlePart<T>(go, ("button", go.GetComponent<Button>()), ("imageIcon", Node("Icon", go.transform).AddComponent<Image>()),
				("fonActive", BattlePart<CAUiAbiltySelector>(Node("Active", go.transform, typeof(Image)))));
			go.GetComponent<Button>().onClick.AddListener(handler(button));
			return button;
		}

		/// <summary>The panel over a unit: its hp and sanity, the selection and target marks, and the collider a click on
		/// the unit hits (layer 31, child of the panel, as TorroRen's raycast reads it).</summary>
		static GameObject BuildUnitInfo()
		{
			var go = Node("unitInfo", null);
			TextMesh Number(string name, float y)
			{
				var text = Node(name, go.transform, typeof(MeshRenderer)).AddComponent<TextMesh>();
				text.transform.localPosition = new Vector3(0, y, 0);
				return text;
			}
			BattlePart<CAUnitInfo>(go, ("textHp", Number("Hp", -1)), ("textSanity", Number("Sanity", -1.5f)),
				("goSelected", Node("Selected", go.transform)), ("goTarget", Node("Target", go.transform)));
			var click = Node("Click", go.transform, typeof(BoxCollider2D));
			click.layer = UnitClickLayer;
			(click.GetComponent<BoxCollider2D>().size, click.GetComponent<BoxCollider2D>().offset) = (new Vector2(3, 7), new Vector2(0, 3));
			return go;
		}

		static GameObject BuildTutorialMessage()
		{
			var go = Node("tutorialMessage", null, typeof(Image));
			var subMessage = BattlePart<CATutorialSubMsg>(Node("subMsg", null));
			BattlePart<ScTutorialMessage>(go, ("caption", Label("Caption", go.transform)), ("content", Node("Content", go.transform).transform),
				("subMsgPrefab", subMessage), ("btnClose", Localised(MakeButton("Close", go.transform, "Close"))));
			return go;
		}

		/// <summary>The unit description a right click on a unit opens: the stats window (each part that it shows or hides on
		/// its own holder), a close button, and last the holder of the item cells it makes. Hidden once its Start calls ran.</summary>
		static GameObject BuildUnitDescription()
		{
			var go = Node("UnitDescription", null, typeof(HideOnStart));
			var window = Node("Window", go.transform);
			var (abilities, curios) = (Node("Abilities", window.transform), Node("Curios", window.transform));
			var skills = Enumerable.Range(0, 4).Select(i => Node("Skill" + i, abilities.transform, false)).ToArray();
			var features = new[] { "Feature", "EnemyFeature0", "EnemyFeature1", "EnemyFeature2" }.Select(name => Node(name, window.transform)).ToArray();
			Image Icon(GameObject holder) => Node("Icon", holder.transform).AddComponent<Image>();
			BattlePart<ReadyUnitStatWindow>(window, ("level", Label("Value", Node("Level", window.transform).transform)), ("abilities", abilities), ("artefacts", curios),
				("monsterFeature", Icon(features[0])), ("monsterFeachurePopup", BattlePart<CAUiPopupShowing>(features[0])),
				("enemyFeatures", features.Skip(1).Select(Icon).ToArray()), ("enemyFeachurePopup", features.Skip(1).Select(f => BattlePart<CAUiPopupShowing>(f)).ToArray()),
				("skills", skills.Select(Icon).ToArray()),
				("abilityHints", skills.Select((skill, i) => BattlePart<CARoomUiAbilityHint>(skill, ("abilityIndex", i), ("hintCanvas", go.transform))).ToArray()),
				("group", Node("Stats", window.transform).AddComponent<VerticalLayoutGroup>()), ("inventoryItems", new ItemCell[0]),
				("artefactsItems", Enumerable.Range(0, 2).Select(i => BattlePart<ItemCell>(Node("Curio" + i, curios.transform, typeof(Image)))).ToArray()));
			Localised(MakeButton("Close", go.transform, "Close")).onClick.AddPersistentListener(go.SetActive, false);
			Node("Items", go.transform);
			return go;
		}

		/// <summary>The end splash: its own camera (layer 29) and canvas, the caption, the party's four portraits, the
		/// drop tiles' content and the close button.</summary>
		static GameObject BuildEndSplash()
		{
			var go = Node("endBattleSplash", null);
			var canvas = Node("SplashCanvas", go.transform, typeof(Canvas));
			var splash = go.AddComponent<CAuiBattleEndSplash>();
			BattlePart<CAuiBattleEndSplash>(go, ("uCamera", BattleCamera(Node("SplashCamera", go.transform), 5, BattleSplashLayer)), ("uCanvas", canvas),
				("caption", Label("Caption", canvas.transform)), ("goItemContent", Node("Drop", canvas.transform, typeof(VerticalLayoutGroup))),
				("units", Enumerable.Range(0, 4).Select(i => BattlePart<CAUiBattleEndUnit>(Node("Unit" + i, canvas.transform, typeof(Image)))).ToArray()));
			Localised(MakeButton("Close", canvas.transform, "Close")).onClick.AddPersistentListener(splash.OnBtnClose);
			WithLayer(go, BattleSplashLayer);
			return go;
		}

		/// <summary>The pick of one more item after a map victory: its camera and canvas, a skeleton for the intro, and three
		/// cells whose press picks their item; the items counter is a prefab of its own.</summary>
		static GameObject BuildAdditionalItem()
		{
			var go = Node("endBattleAdditionalItem", null);
			BattleCamera(Node("ItemCamera", go.transform), 6, BattleSplashLayer);
			Node("ItemCanvas", go.transform, typeof(Canvas));
			BattlePart<SkeletonAnimation>(Node("Skeleton", go.transform, typeof(MeshRenderer)));
			var pick = go.AddComponent<CAUiBattleEndAdditionalItem>();
			var counterObject = Node("ItemsCounter", null);
			var counter = BattlePart<ItemsCountSetter>(counterObject, ("itemsCounters", Item.ITEMS.Append("uniq").Select(sid => Label(sid, counterObject.transform)).ToArray()));
			var cells = Enumerable.Range(0, 3).Select(i =>
			{
				var cell = Node("Item" + i, go.transform, typeof(BoxCollider2D));
				cell.transform.localPosition = new Vector3(4 * (i - 1), 0, 0);
				var element = BattlePart<SpecialEventElement>(cell, ("onClick", new UnityEngine.Events.UnityEvent()));
				element.onClick.AddPersistentListener(pick.OnItemClick, i);
				return element;
			}).ToArray();
			Wire(pick, ("cells", cells), ("countSetter", counter));
			WithLayer(go, BattleSplashLayer);
			return go;
		}

		// ---------------- EscMenu: over the room, the battle and the editors ----------------
		static void BuildEscMenu()
		{
			var canvas = Canvas("EscMenuCanvas");
			var panel = Node("EscMenu", canvas);
			var menu = panel.AddComponent<EscMenuController>();
			MakeButton("Resume", panel.transform, "Resume", menu.Resume);
			MakeButton("Restart", panel.transform, "Restart", menu.Restart);
			MakeButton("MainMenu", panel.transform, "Main menu", menu.MainMenu);
			Localised(MakeButton("Settings", panel.transform, "Settings", menu.OpenSettings));
			Localised(MakeButton("Exit", panel.transform, "Exit", menu.Exit));
		}
	}
}
