using System;
using System.Collections.Generic;
using System.Linq;
using Garvador;
using Garvador.Map;
using Garvador.Menu;
using Iratus;
using Iratus.GameMenu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// "main": the room between floors (GameMenuUIController with the roster, inventory, craft window,
	/// talents, the tutorial's steering and the mode controllers) and the prefabs its code instantiates:
	/// the map (CAMapGame with its camera rig, event window, hover popup and special rooms), rooms, room
	/// icons, inventory cells, recipe cells, blueprints, talent nodes. Layers as the scene's cameras see
	/// them: the main camera the Default layer (the room and the unit on the craft stage), "CameraMapUI"
	/// the UI layer, the map camera the map layer and the click layer (31) that the map's raycast reads.
	/// </summary>
	public static partial class Scenes
	{
		const int UiLayer = 5, MapLayer = 8, ClickLayer = 31;
		const string MapPrefab = "main/map", CellPrefab = "main/inventoryCell", IngredientPrefab = "main/ingredient", BlueprintPrefab = "main/blueprint";
		static readonly string[] roomIcons = { "battle", "boss", "elite", "event_bad", "treasure", "altar", "sacrifice_altar", "fountain", "grave", "exit" };
		/// <summary>The debug panel's room kinds: "Battle", "Event", and the special rooms and exit whose lower case is a trigger CAMapGame opens.</summary>
		static readonly string[] roomKinds = { "Battle", "Event", "Grave", "Fountain", "Altar", "Treasure", "Sacrifice_altar", "End" };
		/// <summary>The kinds of body parts (the inventory's kind toggles and counters are named after them) and "uniq", the artefacts.</summary>
		static readonly string[] partKinds = { "armor", "blood", "heart", "ash", "rags", "skull", "weapon", "bones", "uniq" };

		/// <summary>Project components that the room's objects link to as plain parts, with what their object also holds.</summary>
		static readonly Dictionary<Type, Type[]> roomParts = new Dictionary<Type, Type[]> { [typeof(MouseOverScript)] = Type.EmptyTypes, [typeof(CAUiPopupShowing)] = Type.EmptyTypes,
			[typeof(TextMesh)] = new[] { typeof(MeshRenderer) }, [typeof(CAMapCamera)] = Type.EmptyTypes };

		static partial void RegisterRoom()
		{
			Scene("main", BuildRoom);
			Resources.RegisterPrefab(MapPrefab, BuildMap);
			Resources.RegisterPrefab(CellPrefab, BuildInventoryCell);
			Resources.RegisterPrefab(IngredientPrefab, () => MakeItemCell<ItemCell>("Ingredient", null).gameObject);
			Resources.RegisterPrefab(BlueprintPrefab, BuildBlueprint);
			Resources.RegisterPrefab("ui/globalBuffGO", () => Node("globalBuffGO", null, typeof(Image), typeof(CAUiPopupShowing)));
			Resources.RegisterPrefab("ui/talantButton", BuildTalentButton);
			Resources.RegisterPrefab("ui/mapEventButton", BuildEventOption);
			Resources.RegisterPrefab("map2d/end_event_element", () => Part<CAUiEventEndIconElement>(Node("end_event_element", null)).gameObject);
			Resources.RegisterPrefab("map2d/units/player", () => WithLayer(Node("player", null, typeof(SpriteRenderer), typeof(Animator)), MapLayer));
			foreach (var skin in new[] { "Prison", "Cave" }) Resources.RegisterPrefab("map2d/elements/" + skin + "/room", BuildMapRoom);
			foreach (var icon in roomIcons) Resources.RegisterPrefab("map2d/objects/" + icon, () => BuildRoomIcon(icon));
		}

		static T Part<T>(GameObject go, params (string field, object value)[] links) where T : Component => (T)Part(go, typeof(T), roomParts, links);

		static Camera MakeCamera(string name, Transform parent, int cullingMask, float depth)
		{
			var camera = Node(name, parent).AddComponent<Camera>();
			(camera.cullingMask, camera.depth) = (cullingMask, depth);
			return camera;
		}

		/// <summary>A room button: image, label, hover glow (the tutorial and the modes switch it off with the button) and its links.</summary>
		static Button RoomButton(string name, Transform parent, string label, params UnityAction[] onClick)
		{
			var button = MakeButton(name, parent, label);
			button.gameObject.AddComponent<MouseOverScript>().toShow = Add<Image>("Glow", button.transform);
			foreach (var call in onClick) button.onClick.AddListener(call);
			return button;
		}

		static Image[] Images(string name, Transform parent, int count, bool holders = false) =>
			Enumerable.Range(1, count).Select(i => Add<Image>(holders ? "Icon" : name + i, holders ? Node(name + i, parent).transform : parent)).ToArray();

		/// <summary>An item cell (a recipe, unit or artefact slot): the item's image on the cell, its rarity, highlight and chain behind.</summary>
		static T MakeItemCell<T>(string name, Transform parent) where T : ItemCell
		{
			var go = Node(name, parent, typeof(Image));
			var cell = go.AddComponent<T>();
			(cell.normalItemField, cell.rareField, cell.highlightedItemField, cell.blockedCell) = (go.GetComponent<Image>(), Add<Image>("Rare", go.transform), Add<Image>("Light", go.transform), Add<Image>("Chain", go.transform));
			return cell;
		}

		// ---------------- the room ----------------
		static void BuildRoom()
		{
			Node("EventSystem", null).AddComponent<EventSystem>();
			var mainCamera = MakeCamera("Main Camera", null, 1 << 0, 0);
			mainCamera.tag = "MainCamera";
			var uiCamera = MakeCamera("CameraMapUI", null, 1 << UiLayer, 1);

			// The room's picture and the stage where a minion appears (the main camera's layer).
			var stage = Node("Room", null);
			var layers = new[] { Node("Back", stage.transform, typeof(SpriteRenderer)).transform, Node("Front", stage.transform, typeof(SpriteRenderer)).transform };
			var appear = Node("UnitStage", stage.transform, typeof(Animator));
			Part<UnitAppearScript>(appear, ("parts", Node("AppearFx", stage.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>()), ("anim", appear.GetComponent<Animator>()));

			var canvas = Canvas("Canvas");
			canvas.GetComponent<Canvas>().worldCamera = uiCamera;
			var menuObject = Node("GameMenu", canvas);
			var m = menuObject.transform;
			var parallax = menuObject.AddComponent<ParallaxController>();
			(parallax.camera_T, parallax.paralaxObjects, parallax.paralaxSpeed, parallax.canCheck) = (mainCamera.transform, layers, new[] { 0.5f, 1f }, true);
			var menu = menuObject.AddComponent<GameMenuUIController>();
			menu.neededIdleTime = 30;
			menu.mana = Label("Mana", m);
			menu.RAMPAGETEXT111 = Label("Souls", m);
			menu.globalBuffsParent = Node("GlobalBuffs", m).transform;
			menu.mapPrefab = Resources.Load<GameObject>(MapPrefab);
			var iratus = Node("Iratus", m).AddComponent<SkeletonGraphic>();

			var drag = menu.dragAndDrop = Part<DragAndDropController>(Node("Drag", m), ("camera", uiCamera), ("customAnimationDuration", 0.3f), ("customAnimationSpeed", 1f));
			var allies = menu.alliesController = BuildAllies(m);
			var inventory = menu.inventory = BuildInventory(m, menu);
			var craft = menu.craftWindow = BuildCraftWindow(m, menu, inventory, drag, canvas);
			inventory.craftController = craft;
			(menu.unitInfoWindow, menu.iratusItemsWindow) = (menu.blueprintsWindows.unitWindow, menu.blueprintsWindows.iratusWindow);
			var talants = menu.talants = BuildTalents(m, menu);

			var buttons = Node("Buttons", m).transform;
			var openMap = RoomButton("OpenMap", buttons, "Map", () => menu.OpenMap(false));
			var creation = RoomButton("Creation", buttons, "Create a minion", () => menu.OpenWindow(craft.gameObject), () => craft.OpenCraftWindow((int)CraftWindowController.Group.Creation));
			var alchemy = Localised(RoomButton("Alchemy", buttons, "none_name", () => menu.OpenWindow(craft.gameObject), craft.OpenFirstAvalaibleResourceCraftWindow));
			var talents = RoomButton("Talents", buttons, "Talents", () => menu.OpenWindow(talants.gameObject));
			var armory = Localised(RoomButton("Armory", buttons, "Iratus", menu.OpenIratusWindow));
			var wardrobe = RoomButton("Wardrobe", buttons, "Body parts", inventory.SwitchInventory);
			menu.resourceCraftHighlight = alchemy.GetComponent<MouseOverScript>();

			menu.RaycastBlocker = Node("Blocker", m, false, typeof(Image));
			menu.wl_image = Node("WinLose", m, false, typeof(Image), typeof(Button)).GetComponent<Image>();
			menu.wl_text = Label("Text", menu.wl_image.transform);
			menu.wl_image.GetComponent<Button>().onClick.AddListener(menu.ExitToMain);

			var tutorial = Node("Tutorial", m).AddComponent<TutorialGameMenuManager>();
			(tutorial.mapButton, tutorial.wardrobeGO, tutorial.alchemistTableGO, tutorial.armoryGO) = (openMap, wardrobe, alchemy, armory);
			(tutorial.talantsGO, tutorial.iratusItemsGO, tutorial.craftGO) = (talants.gameObject, menu.blueprintsWindows.iratusWindow.gameObject, craft.gameObject);
			(tutorial.inventory, tutorial.controller, tutorial.alliesController, tutorial.panel) = (inventory, craft, allies, allies.transform.Find("Portraits"));
			GameObject Highlight(Component over) => Node("Highlight", over.transform, false, typeof(Image));
			(tutorial.talantsHighlight, tutorial.portalHighlight, tutorial.mapHighlight, tutorial.armoryHighlight) = (Highlight(talents), Highlight(creation), Highlight(openMap), Highlight(armory));

			var hard = Node("HardController", m).AddComponent<HardController>();
			(hard.iratus, hard.hardIratusAsset) = (iratus, ScriptableObject.CreateInstance<SkeletonDataAsset>());
			// No-mana mode: its own mana label (the talent points' worth), shown only in that mode.
			var ireMode = Node("IreMode", m).AddComponent<IreModeController>();
			(ireMode.alchemyTable, ireMode.talants, ireMode.manaTextComponent) = (alchemy, talents, Label("IreMana", ireMode.transform));

			BuildDebug(m, craft, inventory, allies);
			BuildEncyclopedia(m);	// hidden once its Start has listed the entries; GLOBAL's F1 shows it
			Part<CAUiPopupInfo>(Node("PopupInfo", m, typeof(VerticalLayoutGroup)), ("uCamera", uiCamera), ("canvasRT", (RectTransform)canvas));
			var fade = Node("Fade", m, typeof(Image));
			fade.AddComponent<FadeScreen>().fadeImage = fade.GetComponent<Image>();
			WithLayer(canvas.gameObject, UiLayer);
		}

		/// <summary>The roster: sixteen portraits whose sibling index is their slot (squad * 4 + place), the squad choosers.</summary>
		static AlliesMenuController BuildAllies(Transform m)
		{
			var allies = Node("Allies", m).AddComponent<AlliesMenuController>();
			var portraits = Node("Portraits", allies.transform).transform;
			for (int i = 1; i <= 16; i++)
			{
				var portrait = Node("Ally" + i, portraits, typeof(Image)).AddComponent<AllyPortrait>();
				var p = portrait.transform;
				(portrait.mainPortrait, portrait.hoverPortrait) = (portrait.GetComponent<Image>(), Add<Image>("Hover", p));
				(portrait.healthPointBlack, portrait.healthPointRed) = (Add<Image>("HpBack", p), Add<Image>("Hp", p));
				portrait.levelGO = Node("LevelHolder", p);
				portrait.level = Label("Level", portrait.levelGO.transform);
				portrait.parts = Images("Gem", p, 6);
			}
			var selectors = Node("SquadSelectors", allies.transform, typeof(Animator));
			allies.squadSelectorsAnim = selectors.GetComponent<Animator>();
			allies.choosenSquadViewer = (RectTransform)Node("ChosenSquad", selectors.transform, typeof(Image)).transform;
			allies.squadChoosers = new Button[4];
			for (int i = 0; i < 4; i++)
			{
				int squad = i;
				allies.squadChoosers[i] = MakeButton("Squad" + (i + 1), selectors.transform, "Squad " + (i + 1), () => allies.SetSquad(squad));
			}
			return allies;
		}

		/// <summary>The inventory grid (its only children are its cells) in a scroll view, its filter toggles and the counters.</summary>
		static Inventory BuildInventory(Transform m, GameMenuUIController menu)
		{
			var view = Node("InventoryView", m, typeof(Image), typeof(ScrollRect), typeof(Animator));
			view.AddComponent<GlowEffect>().myImages = new List<Image>();
			view.GetComponent<ScrollRect>().verticalScrollbar = Add<Scrollbar>("Scrollbar", view.transform);
			var inventory = Node("Inventory", view.transform).AddComponent<Inventory>();
			(inventory.elemPrefab, inventory.InventoryAnim, inventory.elemsInARow, inventory.scrollSpeed) = (Resources.Load<InventoryElemSetter>(CellPrefab), view.GetComponent<Animator>(), 4, 0.1f);

			ToggleGroup Filters(string name, IEnumerable<string> toggles, UnityAction onChange)
			{
				var group = Add<ToggleGroup>(name, view.transform);
				group.allowSwitchOff = true;
				foreach (var toggle in toggles) MakeToggle(toggle, group.transform, group).onValueChanged.AddListener(_ => onChange());
				return group;
			}
			inventory.rarityToggles = Filters("Rarity", new[] { "1", "2", "3", "4" }, inventory.SetRarityFilter);
			inventory.itemsFilter = Filters("Kinds", partKinds, inventory.SetItemFilter);
			inventory.iratusItemsToggles = Filters("IratusFilter", Enum.GetNames(typeof(IratusItem.Type)).Skip(1), inventory.SetIratusItemFilter);
			inventory.iratusItemsToggles.gameObject.SetActive(false);

			var counters = menu.itemsCounters = Node("Counters", m).AddComponent<ItemsCountSetter>();
			counters.inventory = inventory;
			counters.itemsCounters = partKinds.Select(sid => Label(sid, counters.transform, "0")).ToArray();
			return inventory;
		}

		/// <summary>The craft window: blueprint list, recipe cells, the unit window (the Creation blueprint's stats and a minion's
		/// stats and parts), the alchemy tables, the Iratus items window, Create and Close.</summary>
		static CraftWindowController BuildCraftWindow(Transform m, GameMenuUIController menu, Inventory inventory, DragAndDropController drag, Transform canvas)
		{
			var window = Node("CraftWindow", m, false);
			var w = window.transform;
			var craft = window.AddComponent<CraftWindowController>();
			(craft.inventoryData, craft.controller, craft.blueprintCapacity, craft.ingridientCapacity, craft.changeWindowAnimationLength) = (inventory, drag, 8, 4, 1);
			(craft.leftScrollPrefab, craft.ingridientPrefab) = (Resources.Load<UnitInScroll>(BlueprintPrefab), Resources.Load<ItemCell>(IngredientPrefab));
			craft.windowName = Label("Title", w);
			craft.blueprintsAnim = Node("Blueprints", w, typeof(Animator)).GetComponent<Animator>();
			var list = (RectTransform)Node("List", craft.blueprintsAnim.transform).transform;
			var windows = menu.blueprintsWindows = new BlueprintsWindows { blueprintsLeftMenu = list, activeElement = (RectTransform)Node("Active", list, typeof(Image)).transform, recipeMenu = (RectTransform)Node("Recipe", w).transform };
			windows.unitWindow = BuildUnitWindow(w, canvas);
			windows.unitStatsWindow = windows.unitWindow;
			var alchemy = windows.alchemyWindow = Node("AlchemyTables", w, false).AddComponent<AlchemyWindow>();
			Button Table(CraftWindowController.Group group)
			{
				var button = Localised(MakeButton(group.ToString(), alchemy.transform, group.ToString().ToLower() + "_name", () => craft.OpenCraftWindow((int)group)));
				button.gameObject.AddComponent<CAUiPopupShowing>();
				return button;
			}
			(alchemy.transmutationWindow, alchemy.distillationWindow, alchemy.calcinationWindow, alchemy.extractionWindow) =
				(Table(CraftWindowController.Group.Transmutation), Table(CraftWindowController.Group.Distillation), Table(CraftWindowController.Group.Calcination), Table(CraftWindowController.Group.Extraction));
			var iratusWindow = windows.iratusWindow = Node("IratusWindow", w, false).AddComponent<IratusWindow>();
			iratusWindow.inventory = inventory;
			iratusWindow.cells = Enum.GetValues(typeof(IratusItem.Type)).Cast<IratusItem.Type>().Skip(1).Select(type =>
			{
				var cell = MakeItemCell<IratusItemCell>(type + "Slot", iratusWindow.transform);
				cell.type = type;
				return (IratusItemCell)cell;
			}).ToArray();
			craft.unitDesc = Node("UnitDesc", w, typeof(Image));
			craft.createButton = MakeButton("Create", w, "Create", craft.Create).gameObject;
			Localised(MakeButton("CloseCraft", w, "Close", () => menu.CloseWindow(window)));
			return craft;
		}

		/// <summary>The unit window (also the Creation blueprint's stat window): stats, the name field (a typed name renames the
		/// minion), skills with their hints, the artefact slots; its item slots are left empty, so the code takes the recipe cells.</summary>
		static ReadyUnitStatWindow BuildUnitWindow(Transform w, Transform canvas)
		{
			var go = Node("UnitWindow", w, false, typeof(Image));
			var t = go.transform;
			var stats = Node("Stats", t, typeof(VerticalLayoutGroup));
			var name = Add<InputField>("Name", t);
			var abilities = Node("Abilities", t);
			var hints = Enumerable.Range(0, 4).Select(i => Part<CARoomUiAbilityHint>(Node("Skill" + (i + 1), abilities.transform), ("abilityIndex", i), ("hintCanvas", canvas))).ToArray();
			var artefacts = Node("Artefacts", t);
			var feature = Node("Feature", t);
			var enemyFeatures = Node("EnemyFeatures", t, false);
			var scroll = Node("DescriptionScroll", t, typeof(Animator));
			var window = go.AddComponent<ReadyUnitStatWindow>();
			foreach (var stat in new[] { "phyAttack", "strAttack", "accuracy", "luck", "armor", "dodge", "ward", "initiative" })
				typeof(StatWindow).GetField(stat).SetValue(window, Label(stat, stats.transform));
			Part<ReadyUnitStatWindow>(go, ("unitName", name), ("renameField", name), ("renameButton", MakeButton("Rename", t, "Rename")),
				("unitHP", Label("unitHP", stats.transform)), ("level", Label("Level", Node("LevelHolder", t).transform)), ("group", stats.GetComponent<VerticalLayoutGroup>()),
				("background", go.GetComponent<Image>()), ("abilities", abilities), ("artefacts", artefacts), ("enemyFeaturesGO", enemyFeatures),
				("skills", hints.Select(h => Add<Image>("Icon", h.transform)).ToArray()), ("abilityHints", hints),
				("inventoryItems", new ItemCell[0]), ("artefactsItems", new[] { MakeItemCell<ItemCell>("Artefact1", artefacts.transform), MakeItemCell<ItemCell>("Artefact2", artefacts.transform) }),
				("monsterFeature", Add<Image>("Icon", feature.transform)), ("monsterFeachurePopup", feature.AddComponent<CAUiPopupShowing>()),
				("enemyFeatures", Images("Feature", enemyFeatures.transform, 3, true)), ("enemyFeachurePopup", new CAUiPopupShowing[0]),
				("animatorScroll", scroll.GetComponent<Animator>()), ("textUnitDesc", Label("Description", scroll.transform)), ("scrollbar", Add<Scrollbar>("Scrollbar", scroll.transform)));
			name.onEndEdit.AddListener(window.SetNewName);
			MakeButton("DescriptionButton", t, "Description", window.OnButtonScrollDesc);
			MakeButton("InventoryButton", t, "Body parts", window.CheckInventory);
			return window;
		}

		/// <summary>The talent window: the three trees' rings (a tier's size sets the radius of its talents), runes and shadows, the points left.</summary>
		static ScTalants BuildTalents(Transform m, GameMenuUIController menu)
		{
			var go = Node("Talants", m, false);
			var t = go.transform;
			var talants = go.AddComponent<ScTalants>();
			(talants.panelForLines, talants.textExpPoints, talants.parent) = (Node("Lines", t), Label("Points", t), Node("Nodes", t).transform);
			talants.tiers = Enumerable.Range(0, 5).Select(i => { var tier = (RectTransform)Node("Tier" + i, t, typeof(Image)).transform; tier.sizeDelta = new Vector2(200 * (i + 1), 200 * (i + 1)); return tier; }).ToArray();
			talants.graphics = new[] { "alchemy", "magic", "tactics" }.Select(tree => new ScTalants.TreeGraphics
				{ tree = tree, tierRunes = Images(tree + "Rune", t, 4), tierShadow = Images(tree + "Shadow", t, 4) }).ToList();
			Localised(MakeButton("CloseTalants", t, "Close", () => menu.CloseWindow(go)));
			return talants;
		}

		/// <summary>The debug button and its panel (it works when cheats are on): a part button for each kind, an Iratus item button
		/// that is copied for each item, the rarity and artefact toggles, the perk, event and battle choosers.</summary>
		static void BuildDebug(Transform m, CraftWindowController craft, Inventory inventory, AlliesMenuController allies)
		{
			var button = MakeButton("Debug", m, "Debug");
			var panel = Node("DebugPanel", m);
			var p = panel.transform;
			var parts = Node("PartButtons", p).transform;
			for (int i = 0; i < 8; i++) MakeButton("Part" + i, parts, "");	// one a part kind that GLOBAL names
			var iratusButtons = Node("IratusItemButtons", p).transform;
			MakeButton("IratusItem", iratusButtons, "");
			var rarity = Add<ToggleGroup>("DebugRarity", p);
			foreach (var rare in new[] { "1", "2", "3", "4" }) MakeToggle(rare, rarity.transform, rarity).isOn = rare == "1";
			var debug = Part<DebugUI>(button.gameObject, ("debugUI", panel), ("buttons", parts), ("iratusItemsButtons", iratusButtons), ("toggle", rarity),
				("isArtefactToggle", MakeToggle("Artefact", p)), ("craftController", craft), ("inventory", inventory), ("alliesController", allies), ("mapGenIndex", Add<InputField>("MapIndex", p)),
				("convDropdown", Add<Dropdown>("Convention", p)), ("perkDropdown", Add<Dropdown>("Perk", p)), ("mapEventType", MakeDropdown("RoomKind", p, roomKinds)), ("battles", Add<Dropdown>("Battles", p)), ("events", Add<Dropdown>("Events", p)));
			button.onClick.AddListener(debug.OpenDebug);
			panel.AddComponent<HideOnStart>();	// shown while DebugUI's Start fills it, as its lookups need
			foreach (var (name, call) in new (string, UnityAction)[] { ("AddMana", debug.AddMana), ("AddSoul", debug.AddSoul), ("AddIratusItem", debug.AddIratusItem),
				("AddTalentPoints", debug.AddTalPoints), ("GetVampire", debug.GetVampire), ("PutEvent", debug.OnPutEventButtonClicked) })
				MakeButton(name, p, name, call);
		}

		// ---------------- prefabs the room instantiates ----------------
		static GameObject BuildInventoryCell()
		{
			var go = Node("Cell", null, typeof(Image));
			var cell = go.AddComponent<InventoryElemSetter>();
			(cell.elemImage, cell.rareImage, cell.elemHightlight) = (go.GetComponent<Image>(), Add<Image>("Rare", go.transform), Add<Image>("Light", go.transform));
			cell.elemNew = Node("New", go.transform);
			cell.elemNewAdd = Add<Image>("Glow", cell.elemNew.transform);
			cell.highlightEffect = go.AddComponent<MouseOverScript>();
			cell.highlightEffect.toShow = cell.elemHightlight;
			return go;
		}

		static GameObject BuildBlueprint()
		{
			var go = Node("Blueprint", null, typeof(Image), typeof(Button), typeof(MouseOverScript), typeof(LockCell));
			var unit = go.AddComponent<UnitInScroll>();
			(unit.bg, unit.mainImage, unit.hightlightedImage, unit.button, unit.mouseOverScript) = (go.GetComponent<Image>(), Add<Image>("Main", go.transform), Add<Image>("Light", go.transform), go.GetComponent<Button>(), go.GetComponent<MouseOverScript>());
			unit.mouseOverScript.toShow = unit.hightlightedImage;
			(go.GetComponent<LockCell>().lockImage, go.GetComponent<LockCell>().popupShowing) = (Add<Image>("Lock", go.transform), unit);
			return go;
		}

		/// <summary>A talent node: the icon (renamed "talant &lt;sid&gt;" by the code) and the button child linked to it.</summary>
		static GameObject BuildTalentButton()
		{
			var go = Node("talantButton", null, typeof(Image));
			var button = Node("Button", go.transform, typeof(Image), typeof(Button));
			var talent = Part<CAUiTalantButton>(button);
			button.GetComponent<Button>().onClick.AddPersistentListener(talent.OnButton);
			return go;
		}

		static GameObject BuildEventOption()
		{
			var go = Node("mapEventButton", null, typeof(Image), typeof(Button));
			var option = Part<CAUiMapEventButton>(go, ("text", Label("Text", go.transform)));
			go.GetComponent<Button>().onClick.AddPersistentListener(option.OnBtn);
			return go;
		}

		/// <summary>A map room: its sprite and glow on the map layer, the box a click on it hits on the click layer.</summary>
		static GameObject BuildMapRoom()
		{
			var room = Node("room", null, typeof(SpriteRenderer));
			room.GetComponent<SpriteRenderer>().sprite = new Sprite();
			room.AddComponent<CAMapElement>().glow = Node("glow", room.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			WithLayer(room, MapLayer);
			var click = Node("click", room.transform, typeof(BoxCollider2D));
			(click.layer, click.GetComponent<BoxCollider2D>().size) = (ClickLayer, new Vector2(0.6f, 0.6f));
			return room;
		}

		/// <summary>What stands in a room (a battle, an event, a special room, the exit): its animator, the portrait of a battle's
		/// enemies, the hover popup and the box a click on it hits.</summary>
		static GameObject BuildRoomIcon(string icon)
		{
			var go = Node(icon, null, typeof(Animator), typeof(CAMapElementPopupShowing));
			Node("portrait", Node("icon", go.transform).transform, typeof(SpriteRenderer));
			WithLayer(go, MapLayer);
			go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
			go.layer = ClickLayer;
			return go;
		}

		/// <summary>The map: background, camera rig, a canvas with the floors, the close button, the event window and the hover
		/// popup, and the special rooms.</summary>
		static GameObject BuildMap()
		{
			var go = Node("Map", null);
			var map = go.AddComponent<CAMapGame>();
			map.dungeonMapFon = Node("Fon", go.transform, typeof(SpriteRenderer));
			// A blank background over the whole grid of a floor (128 x 12 cells, one unit each, centred on the map): the camera keeps within it.
			map.dungeonMapFon.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(128, 12), new Rect(0, 0, 128, 12), new Vector2(64, 6), 1);
			map.mapBG = Add<BoxCollider2D>("Background", go.transform);
			var rig = Node("MapCamera", go.transform);
			var camera = MakeCamera("Camera", rig.transform, 1 << MapLayer | 1 << ClickLayer, 2);
			camera.transform.localPosition = new Vector3(0, 0, -10);
			var canvas = Node("MapCanvas", go.transform, typeof(Canvas)).transform;
			map.mapCamera = Part<CAMapCamera>(rig, ("uCamera", camera), ("uTransform", rig.transform), ("uiDrawMapZone", (RectTransform)Node("Zone", canvas).transform));
			map.floorImages = Enumerable.Range(1, 2).Select(i => { var floor = Add<Image>("Floor" + i, canvas); Node("Current", floor.transform, typeof(Image)); return floor; }).ToArray();
			map.CloseButton = Localised(MakeButton("CloseMap", canvas, "Close"));

			var back = Node("EventBack", canvas, false, typeof(Image));
			var eventWindow = Node("Event", canvas, typeof(Image));
			var e = eventWindow.transform;
			var end = Node("EndScreen", e, false);
			var close = Localised(MakeButton("CloseEvent", e, "Close"));
			var mapEvent = Part<CAUiMapEvent>(eventWindow, ("backFon", back), ("content", Node("Options", e, typeof(VerticalLayoutGroup))), ("eventHeader", Label("Header", e)),
				("caption", Label("Caption", e)), ("image", Add<Image>("Picture", e)), ("endScreenText", Label("Rewards", end.transform)),
				("endScreenIconPlace", Node("RewardIcons", e, false).transform), ("closeButton", close.gameObject), ("debugText", Label("Sid", Node("Debug", e, false).transform)));
			close.onClick.AddPersistentListener(mapEvent.OnCloseBtn);
			close.gameObject.SetActive(false);
			var popup = Node("MapPopup", canvas);
			Part<CAUiMapPopupInfo>(popup, ("canvas", canvas.GetComponent<Canvas>()), ("parentRT", (RectTransform)canvas), ("avatars", Images("Avatar", popup.transform, 4)));
			BuildSpecialRooms(go.transform);
			WithLayer(go, MapLayer);
			WithLayer(canvas.gameObject, UiLayer);
			return go;
		}

		/// <summary>The special rooms, each a Spine figure with a caption (the grave's "Out" raises "choice", when the chosen minion
		/// rises), and the choices a click picks (their onClick links to the controller, with the choice's index). A room's figure
		/// and the sacrifice button's caption are found while the room is still hidden, so they stand active with no animation until
		/// opened; the fountain, which the code shows first, and the choices, which it shows with their content, are hidden.</summary>
		static void BuildSpecialRooms(Transform map)
		{
			var go = Node("Special", map);
			var special = go.AddComponent<CASpecialEventController>();
			GameObject Place(string name, params Spine.Animation[] animations)
			{
				var place = Node(name, go.transform, typeof(BoxCollider2D));
				var skeleton = ScriptableObject.CreateInstance<SkeletonDataAsset>();
				foreach (var animation in animations) skeleton.GetSkeletonData(false).Animations.Add(animation);
				Node("spine", place.transform, typeof(MeshRenderer), typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>().skeletonDataAsset = skeleton;
				Node("caption", place.transform, typeof(MeshRenderer), typeof(TextMesh));
				return place;
			}
			SpecialEventElement Choice(string name, Transform parent, Action<UnityEvent> link)
			{
				var cell = Part<SpecialEventElement>(Node(name, parent, typeof(BoxCollider2D)), ("onClick", new UnityEvent()));
				link(cell.onClick);
				return cell;
			}
			SpecialEventElement[] Choices(string name, Transform parent, int count, UnityAction<int> call) =>
				Enumerable.Range(0, count).Select(i => Choice(name + (i + 1), parent, onClick => { if (call != null) onClick.AddPersistentListener(call, i); })).ToArray();
			void Hide(IEnumerable<Component> parts) { foreach (var part in parts) part.gameObject.SetActive(false); }

			special.altar = Place("Altar");
			special.altarCells = Choices("Artefact", special.altar.transform, 3, special.OnAltarButton);
			special.fountain = Place("Fountain");
			special.fountain.SetActive(false);
			// The fountain's bowls take clicks once its figure has risen (the code enables their boxes then).
			Choice("Heal", special.fountain.transform, onClick => onClick.AddPersistentListener(special.OnFountainButton, true)).GetComponent<BoxCollider2D>().enabled = false;
			Choice("Mana", special.fountain.transform, onClick => onClick.AddPersistentListener(special.OnFountainButton, false)).GetComponent<BoxCollider2D>().enabled = false;
			special.treasure = Place("Treasure");
			special.cells = Choices("Treasure", special.treasure.transform, 3, special.OnTreasureButton);
			special.grave = Place("Grave", new Spine.Animation("Out", 1f, new Spine.Event(0.5f, new Spine.EventData("choice"))));
			special.allies = Choices("Minion", special.grave.transform, 3, special.OnGraveButton);
			foreach (var minion in special.allies) minion.gameObject.AddComponent<BoneFollower>();

			// The sacrifice altar: the figure (its first and third children hold the fx), the caption, the minion's place and the button.
			var altar = special.sacrificeAltar = Place("SacrificeAltar");
			var spine = altar.transform.GetChild(0);
			foreach (var fx in new[] { "Blood", "Glow", "Souls" }) Node(fx, spine, typeof(ParticleSystem));
			special.sacrificeCells = Choices("Part", altar.transform, 4, null);
			var place = Node("Victim", altar.transform, typeof(BoxCollider2D));
			var level = Node("LevelHolder", place.transform);
			special.sacrificeCell = Part<AllyPortraitNonUI>(place, ("mainPortrait", place.AddComponent<SpriteRenderer>()), ("levelGO", level),
				("level", Node("Level", level.transform, typeof(MeshRenderer), typeof(TextMesh)).GetComponent<TextMesh>()),
				("parts", Enumerable.Range(1, 6).Select(i => Add<SpriteRenderer>("Gem" + i, place.transform)).ToArray()));
			special.sacrificeButton = Choice("Sacrifice", altar.transform, onClick => onClick.AddPersistentListener(special.OnSacrificeAltarButton)).gameObject;
			Node("label", special.sacrificeButton.transform, typeof(MeshRenderer), typeof(TextMesh));
			Hide(special.altarCells.Concat(special.cells).Concat(special.allies).Concat(special.sacrificeCells).Append<Component>(special.sacrificeCell));
			(special.globalRaycastBlocker, special.sacrificeRaycastBlocker) = (Node("Blocker", go.transform, false, typeof(BoxCollider2D)), Node("SacrificeBlocker", go.transform, false, typeof(BoxCollider2D)));
			WithLayer(go, MapLayer);
		}
	}
}
