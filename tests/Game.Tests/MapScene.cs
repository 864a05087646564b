using System;
using System.Collections.Generic;
using Garvador;
using Garvador.Map;
using Garvador.System;
using Iratus;
using Iratus.GameMenu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.Scenes;

namespace Game.Tests
{
	/// <summary>
	/// The "main" scene as far as the map needs it, built as its files would be: the game menu (GameMenuUIController
	/// with the allies panel, the inventory, an empty craft window) and the UI camera "CameraMapUI"; the map prefab the
	/// menu instantiates (CAMapGame with its fon, background, camera rig, a canvas holding the event window and the
	/// hover popup, and the special rooms); and the prefabs the map instantiates. Project components get each empty
	/// link of an engine type (and of the part types below) pointed at a child made for it.
	/// </summary>
	static class MapScene
	{
		/// <summary>Project components that objects link to as plain parts; a TextMesh comes with its MeshRenderer, as Unity requires.</summary>
		static readonly Dictionary<Type, Type[]> parts = new Dictionary<Type, Type[]> { [typeof(CAMapCamera)] = Type.EmptyTypes, [typeof(AlliesMenuController)] = Type.EmptyTypes,
			[typeof(MouseOverScript)] = Type.EmptyTypes, [typeof(SpecialEventElement)] = Type.EmptyTypes, [typeof(AllyPortraitNonUI)] = Type.EmptyTypes, [typeof(TextMesh)] = new[] { typeof(MeshRenderer) } };
		static readonly string[] icons = { "battle", "boss", "elite", "event_bad", "treasure", "altar", "sacrifice_altar", "fountain", "grave", "exit" };

		/// <summary>Registers the scene and the prefabs: rooms (sprite, glow, a click box on layer 31), room icons
		/// (animator, hover popup, portrait), the pawn, an event option, a reward icon, the map, an inventory cell.</summary>
		public static void Register()
		{
			new Res();	// a fresh cache: Res keeps the prefabs that earlier tests loaded
			foreach (var skin in new[] { "Prison", "Cave" })
				Resources.RegisterPrefab("map2d/elements/" + skin + "/room", () =>
				{
					var room = Node("room", null, typeof(SpriteRenderer));
					room.GetComponent<SpriteRenderer>().sprite = new Sprite();
					room.AddComponent<CAMapElement>().glow = Node("glow", room.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
					var click = Node("click", room.transform, typeof(BoxCollider2D));
					click.layer = 31;
					click.GetComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
					return room;
				});
			foreach (var icon in icons)
				Resources.RegisterPrefab("map2d/objects/" + icon, () =>
				{
					var go = Node(icon, null, typeof(Animator), typeof(CAMapElementPopupShowing));
					Node("portrait", Node("icon", go.transform).transform, typeof(SpriteRenderer));
					return go;
				});
			Resources.RegisterPrefab("map2d/units/player", () => Node("player", null, typeof(Animator)));
			Resources.RegisterPrefab("ui/mapEventButton", () => Add<CAUiMapEventButton>(Node("mapEventButton", null, typeof(Image), typeof(Button))).gameObject);
			Resources.RegisterPrefab("map2d/end_event_element", () => Add<CAUiEventEndIconElement>(Node("end_event_element", null)).gameObject);
			Resources.RegisterPrefab("tests/inventoryElem", () => Add<InventoryElemSetter>(Node("elem", null)).gameObject);
			Resources.RegisterPrefab("tests/map", BuildMap);
			SceneManager.RegisterScene("main", BuildMain);
		}

		static void BuildMain()
		{
			var root = Node("Main", null);
			root.SetActive(false);
			Node("EventSystem", root.transform, typeof(EventSystem));
			Node("CameraMapUI", root.transform, typeof(Camera));
			var canvas = Node("Canvas", root.transform, typeof(Canvas)).transform;
			Add<CAUiPopupInfo>(Node("PopupInfo", canvas));
			var menu = Node("GameMenu", canvas, typeof(ParallaxController));
			var allies = Add<AlliesMenuController>(Node("Allies", menu.transform));
			var portraits = Node("Portraits", allies.transform).transform;	// a portrait's sibling index is its slot
			for (int i = 0; i < 16; i++) Add(Node("ally" + i, portraits), typeof(AllyPortrait), ("parts", new Image[6]));
			var scroll = Node("Scroll", menu.transform, typeof(ScrollRect), typeof(Image), typeof(GlowEffect));
			scroll.GetComponent<ScrollRect>().verticalScrollbar = Node("Scrollbar", scroll.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
			var inventory = Node("Inventory", scroll.transform).AddComponent<Inventory>();	// its children are its cells only
			inventory.elemPrefab = Resources.Load<InventoryElemSetter>("tests/inventoryElem");
			Add(menu, typeof(GameMenuUIController), ("alliesController", allies), ("inventory", inventory), ("mapPrefab", Resources.Load<GameObject>("tests/map")),
				("itemsCounters", Add(Node("Counters", menu.transform), typeof(ItemsCountSetter), ("inventory", inventory))),
				("craftWindow", Add(Node("Craft", menu.transform), typeof(CraftWindowController), ("inventoryData", inventory))),
				("blueprintsWindows", new BlueprintsWindows { activeElement = (RectTransform)Node("Blueprint", menu.transform).transform }), ("neededIdleTime", 60f));
			root.SetActive(true);
		}

		static GameObject BuildMap()
		{
			var map = Add(Node("Map", null), typeof(CAMapGame), ("floorImages", new Image[0])) as CAMapGame;
			map.dungeonMapFon.AddComponent<SpriteRenderer>();
			var cam = map.mapCamera;
			cam.uTransform = cam.transform;
			cam.uCamera.transform.localPosition = new Vector3(0, 0, -10);
			var ui = Node("Canvas", map.transform, typeof(Canvas)).transform;
			Add(Node("Event", ui), typeof(CAUiMapEvent), ("endScreenText", Node("Text", Node("EndScreen", ui).transform, typeof(Text)).GetComponent<Text>()));
			Add<CAUiMapPopupInfo>(Node("MapPopup", ui));
			var special = Add<CASpecialEventController>(Node("Special", map.transform));
			var skeleton = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			foreach (var a in new[] { "In", "Idle", "loop", "Out", "Out_all" }) skeleton.GetSkeletonData(false).Animations.Add(new Spine.Animation(a, 1f));
			foreach (var place in new[] { special.altar, special.fountain, special.treasure, special.grave, special.sacrificeAltar })
			{
				place.SetActive(false);
				Node("spine", place.transform, typeof(MeshRenderer)).AddComponent<SkeletonAnimation>().skeletonDataAsset = skeleton;
				Node("text", place.transform, typeof(MeshRenderer), typeof(TextMesh));
			}
			return map.gameObject;
		}

		public static T Add<T>(GameObject go) where T : Component => (T)Add(go, typeof(T));
		static Component Add(GameObject go, Type type, params (string field, object value)[] links) => Player.Scenes.Part(go, type, parts, links);
	}
}
