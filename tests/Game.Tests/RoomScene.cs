using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvador;
using Garvador.Battle;
using Garvador.Map;
using Garvador.Menu;
using Garvador.System;
using Iratus;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.Scenes;

namespace Game.Tests
{
	/// <summary>
	/// The objects of the "main" scene (the room between floors) that the room, roster and talent jobs
	/// read, wired as a scene file would, and the prefabs they instantiate.
	/// </summary>
	static class RoomScene
	{
		static Image[] Images(string name, Transform parent, int count) => Enumerable.Range(0, count).Select(i => Add<Image>(name + i, parent)).ToArray();

		/// <summary>Boots as the Player does: the first scene and the objects it keeps (GLOBAL, asset loader, music).</summary>
		public static void Boot()
		{
			new Res();
			LocKit.Load("english");
			Player.Scenes.Register();
			SceneManager.LoadScene(Player.Scenes.First);
			EngineLoop.Frames(5);
		}

		/// <summary>Loads the room ("main") and runs a second (its deferred checks and heals).</summary>
		public static GameMenuUIController Open()
		{
			SceneManager.RegisterScene("main", Build);
			SceneManager.LoadScene("main");
			EngineLoop.Frames(30);
			return Object.FindObjectOfType<GameMenuUIController>();
		}

		static void Build()
		{
			Prefabs();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			new GameObject("CameraMapUI").AddComponent<Camera>();
			var root = Node("Room", null, false);
			var r = root.transform;
			root.AddComponent<ParallaxController>();
			var room = root.AddComponent<GameMenuUIController>();
			room.neededIdleTime = 1000;
			room.mana = Add<Text>("Mana", r);
			room.RAMPAGETEXT111 = Add<Text>("Souls", r);
			room.RaycastBlocker = Node("Blocker", r, false);
			room.globalBuffsParent = Node("GlobalBuffs", r).transform;
			room.wl_image = Add<Image>("WinLoose", r);
			room.wl_image.gameObject.AddComponent<Button>();
			room.wl_text = Add<Text>("Text", room.wl_image.transform);
			room.wl_image.gameObject.SetActive(false);
			room.mapPrefab = Resources.Load<GameObject>("test/map");

			var allies = room.alliesController = Add<AlliesMenuController>("Allies", r);
			var slots = Node("Slots", allies.transform).transform;
			for (int i = 0; i < 16; i++)
			{
				var p = Add<AllyPortrait>("Ally" + i, slots);
				p.mainPortrait = Add<Image>("Main", p.transform);
				p.hoverPortrait = Add<Image>("Hover", p.transform);
				p.healthPointBlack = Add<Image>("HpBack", p.transform);
				p.healthPointRed = Add<Image>("Hp", p.transform);
				p.level = Add<Text>("Level", p.transform);
				p.levelGO = p.level.gameObject;
				p.parts = Images("Gem", p.transform, 6);
			}
			allies.squadChoosers = new Button[4];
			for (int i = 0; i < 4; i++)
			{
				int squad = i;
				allies.squadChoosers[i] = Add<Button>("Squad" + i, allies.transform);
				allies.squadChoosers[i].onClick.AddListener(() => allies.SetSquad(squad));
			}
			allies.choosenSquadViewer = Add<RectTransform>("ChosenSquad", allies.transform);
			allies.squadSelectorsAnim = allies.gameObject.AddComponent<Animator>();

			var scroll = Add<ScrollRect>("InventoryView", r);
			scroll.verticalScrollbar = Add<Scrollbar>("Scrollbar", scroll.transform);
			var inventory = room.inventory = Add<Inventory>("Inventory", scroll.transform);
			inventory.elemPrefab = Resources.Load<InventoryElemSetter>("test/inventoryElem");
			inventory.rarityToggles = Add<ToggleGroup>("Rarity", r);
			inventory.itemsFilter = Add<ToggleGroup>("Kinds", r);
			inventory.InventoryAnim = inventory.gameObject.AddComponent<Animator>();
			room.itemsCounters = Add<ItemsCountSetter>("Counters", r);
			room.itemsCounters.inventory = inventory;
			room.itemsCounters.itemsCounters = new Text[0];

			room.blueprintsWindows = new BlueprintsWindows { activeElement = Add<RectTransform>("ActiveBlueprint", r) };
			room.craftWindow = Node("Craft", r, false).AddComponent<CraftWindowController>();
			room.craftWindow.inventoryData = inventory;
			room.dragAndDrop = Add<DragAndDropController>("Drag", r);
			room.dragAndDrop.bgImage = Add<Image>("Bg", room.dragAndDrop.transform);
			room.dragAndDrop.itemImage = Add<Image>("Item", room.dragAndDrop.transform);

			var talants = room.talants = Node("Talants", r, false).AddComponent<ScTalants>();
			talants.panelForLines = Node("Lines", talants.transform);
			talants.textExpPoints = Add<Text>("Points", talants.transform);
			talants.parent = Node("Nodes", talants.transform).transform;
			talants.tiers = Enumerable.Range(0, 5).Select(i => { var t = Add<RectTransform>("Tier" + i, talants.transform); t.sizeDelta = new Vector2(100 * (i + 1), 100 * (i + 1)); return t; }).ToArray();
			talants.graphics = new[] { "alchemy", "magic", "tactics" }.Select(tree => new ScTalants.TreeGraphics
				{ tree = tree, tierRunes = Images(tree + "Rune", talants.transform, 4), tierShadow = Images(tree + "Shadow", talants.transform, 4) }).ToList();

			root.SetActive(true);
		}

		static void Prefabs()
		{
			Resources.RegisterPrefab("test/map", MapPrefab);
			Resources.RegisterPrefab("map2d/elements/Prison/room", () =>
			{
				var go = new GameObject("room");
				go.AddComponent<SpriteRenderer>().sprite = new Sprite();
				go.AddComponent<CAMapElement>().glow = new GameObject("glow").AddComponent<SpriteRenderer>();
				go.GetComponent<CAMapElement>().glow.transform.SetParent(go.transform);
				return go;
			});
			Resources.RegisterPrefab("map2d/objects/battle", () =>
			{
				var go = new GameObject("battle");
				var portrait = new GameObject("icon").transform;
				portrait.SetParent(go.transform);
				new GameObject("portrait").AddComponent<SpriteRenderer>().transform.SetParent(portrait);
				go.AddComponent<CAMapElementPopupShowing>();
				return go;
			});
			Resources.RegisterPrefab("map2d/units/player", () => { var go = new GameObject("player"); go.AddComponent<Animator>(); return go; });
			Resources.RegisterPrefab("test/inventoryElem", () =>
			{
				var elem = Node("elem", null).AddComponent<InventoryElemSetter>();
				elem.rareImage = Add<Image>("Rare", elem.transform);
				elem.elemImage = Add<Image>("Elem", elem.transform);
				elem.elemHightlight = Add<Image>("Highlight", elem.transform);
				elem.elemNew = Node("New", elem.transform);
				elem.highlightEffect = elem.gameObject.AddComponent<MouseOverScript>();
				elem.highlightEffect.toShow = elem.elemHightlight;
				return elem.gameObject;
			});
			Resources.RegisterPrefab("ui/globalBuffGO", () => { var go = Node("globalBuffGO", null); go.AddComponent<Image>(); go.AddComponent<CAUiPopupShowing>(); return go; });
			Resources.RegisterPrefab("fx/HealthNumbers", () =>
			{
				var go = new GameObject("HealthNumbers");
				var text = go.AddComponent<CADmgNumbers>();
				text.textMesh = new GameObject("text").AddComponent<TextMesh>();
				text.textMesh.gameObject.AddComponent<MeshRenderer>();
				text.textMesh.transform.SetParent(go.transform);
				var ps = new GameObject("particles").AddComponent<ParticleSystem>();
				ps.gameObject.AddComponent<ParticleSystemRenderer>();
				ps.transform.SetParent(go.transform);
				return go;
			});
			Resources.RegisterPrefab("ui/talantButton", () =>
			{
				var go = Node("talantButton", null);
				go.AddComponent<Image>();
				var button = Node("Button", go.transform);
				button.AddComponent<Button>();
				button.AddComponent<CAUiTalantButton>().chain = Node("Chain", button.transform);
				return go;
			});
		}

		static GameObject MapPrefab()
		{
			var go = new GameObject("map");
			var map = go.AddComponent<CAMapGame>();
			var view = Node("Canvas", go.transform);
			view.AddComponent<Canvas>();
			map.CloseButton = Add<Button>("Close", view.transform);
			map.floorImages = Images("Floor", view.transform, 2);
			foreach (var floor in map.floorImages) Node("Current", floor.transform);
			map.mapCamera = Add<CAMapCamera>("MapCamera", go.transform);
			map.mapCamera.uTransform = map.mapCamera.transform;
			map.mapCamera.uCamera = map.mapCamera.gameObject.AddComponent<Camera>();
			map.mapCamera.uiDrawMapZone = Add<RectTransform>("Zone", view.transform);
			map.dungeonMapFon = new GameObject("fon");
			map.dungeonMapFon.AddComponent<SpriteRenderer>().sprite = new Sprite();
			map.dungeonMapFon.transform.SetParent(go.transform);
			map.mapBG = new GameObject("bg").AddComponent<BoxCollider2D>();
			map.mapBG.transform.SetParent(go.transform);
			return go;
		}

		/// <summary>
		/// Writes the saved map of floor 0: a start room, then the rooms of <paramref name="fought"/>
		/// battles in a row (the party stands in the last one, whose trigger is <paramref name="here"/>),
		/// then the exit.
		/// </summary>
		public static void WriteMap(int fought, string here)
		{
			var rooms = new List<MapEData>();
			for (int i = 0; i < fought + 2; i++)
				rooms.Add(new MapEData { sid = "room", id = i, x = i + 1, y = 1, trigger = i == 0 ? "start" : i == fought + 1 ? "end" : i == fought ? here : "",
					units = i == fought && here == "battle" ? new List<EnemyUnit> { new EnemyUnit("miner") } : new List<EnemyUnit>() });
			var data = new MapData { mapSid = "map01", sizeX = fought + 4, sizeY = 3, playerX = fought + 1, playerY = 1, elements = rooms.ToArray() };
			data.activatedRooms = rooms.Take(fought + 1).Select(e => new MapData.MapPathData { id = e.id, trigger = e.id == 0 ? "start" : "battle" }).ToList();
			File.WriteAllText(GameData.Instance().savePath + "save_level0map.mapsave", JsonUtility.ToJson(data));
		}

		/// <summary>The saved map as the game reads it back.</summary>
		public static MapData SavedMap() => JsonUtility.FromJson<MapData>(File.ReadAllText(GameData.Instance().savePath + "save_level0map.mapsave"));
	}
}
