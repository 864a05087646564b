using System.IO;
using System.Linq;
using Garvador;
using Iratus;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Garvador.SaveData;
using static Player.Scenes;

namespace Game.Tests
{
	/// <summary>
	/// The part of the "main" scene's room that crafting and the inventory use: the room controller, the
	/// craft window with its blueprint list, recipe cells and side windows, the inventory grid with its
	/// filter toggles, the minion roster, the unit appear stage and the drag-and-drop window, wired as a
	/// scene file would wire them, on a new Normal save.
	/// </summary>
	class CraftingScene
	{
		public GameMenuUIController menu;
		public CraftWindowController craft;
		public Inventory inventory;
		public AlliesMenuController allies;
		public DragAndDropController drag;

		static Image Img(string name, Transform parent) => Add<Image>(name, parent);
		static RectTransform Rect(string name, Transform parent) => (RectTransform)Node(name, parent).transform;
		static MouseOverScript Hover(Transform parent)
		{
			var hover = Add<MouseOverScript>("Hover", parent);
			hover.toShow = Img("Glow", hover.transform);
			return hover;
		}
		static Button MakeButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick = null)
		{
			var button = Add<Button>(name, parent);
			Add<Text>("Text", button.transform);
			if (onClick != null) button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>The prefabs the room instantiates: recipe cell, blueprint button, inventory cell, minion models.</summary>
		static void RegisterPrefabs()
		{
			Resources.RegisterPrefab("test/ingredient", () =>
			{
				var cell = Add<ItemCell>("Ingredient", null);
				(cell.rareField, cell.normalItemField, cell.highlightedItemField) = (Img("Rare", cell.transform), Img("Item", cell.transform), Img("Light", cell.transform));
				return cell.gameObject;
			});
			Resources.RegisterPrefab("test/blueprint", () =>
			{
				var unit = Add<UnitInScroll>("Blueprint", null);
				(unit.bg, unit.mainImage, unit.hightlightedImage) = (Img("Bg", unit.transform), Img("Main", unit.transform), Img("Light", unit.transform));
				unit.mouseOverScript = Hover(unit.transform);
				unit.button = unit.gameObject.AddComponent<Button>();
				var lockCell = unit.gameObject.AddComponent<LockCell>();
				(lockCell.lockImage, lockCell.popupShowing) = (Img("Lock", unit.transform), unit);
				return unit.gameObject;
			});
			Resources.RegisterPrefab("test/inventoryCell", () =>
			{
				var elem = Add<InventoryElemSetter>("Cell", null);
				(elem.rareImage, elem.elemImage, elem.elemHightlight) = (Img("Rare", elem.transform), Img("Item", elem.transform), Img("Light", elem.transform));
				elem.elemNew = Node("New", elem.transform);
				elem.elemNewAdd = Img("Glow", elem.elemNew.transform);
				elem.highlightEffect = Hover(elem.transform);
				return elem.gameObject;
			});
			foreach (var mesh in new[] { "brideOfIratus", "darkKnight", "skeleton", "zombie" })
				Resources.RegisterPrefab("units/" + mesh, () =>
				{
					var model = new GameObject(mesh, typeof(MeshRenderer));
					model.AddComponent<Spine.Unity.SkeletonAnimation>();
					return model;
				});
		}

		/// <summary>Makes the boot objects (those of the Player's first scene that the room uses), a Normal
		/// save with the starting party (changed by <paramref name="edit"/>) and the talents, then builds the
		/// room. GameMenuUIController stays disabled, as its Start also builds the map: the room's parts are
		/// initialised with the calls Start makes for them.</summary>
		public static CraftingScene Build(System.Action<SaveData> edit = null, params string[] talents)
		{
			RegisterPrefabs();
			Player.Scenes.Register();
			new GameObject("AssetBundleLoader").AddComponent<AssetBundleLoader>();
			var global = new GameObject("GLOBAL").AddComponent<GLOBAL>();
			(global.currentItarusMana, global.maximumItarusMana) = (10, 100);
			var camera = new GameObject("Main Camera").AddComponent<Camera>();
			camera.tag = "MainCamera";
			var gd = GameData.Instance();
			gd.savePath = Path.Combine(Application.persistentDataPath, "Room") + "/";
			Directory.CreateDirectory(gd.savePath);
			gd.InitNewPlayerSave(GameDifficulty.Normal, GameType.NONE, true);
			edit?.Invoke(gd.data);
			gd.data.talantsPoint = 100;
			foreach (var talent in talents) gd.TalantOpen(talent);

			var s = new CraftingScene();
			var room = Node("Room", null, false).transform;
			s.menu = Add<GameMenuUIController>("GameMenu", room);
			s.menu.enabled = false;
			var parallax = s.menu.gameObject.AddComponent<ParallaxController>();
			(parallax.camera_T, parallax.paralaxObjects) = (camera.transform, new Transform[0]);
			// The lookup Start makes, which OpenWindow needs.
			typeof(GameMenuUIController).GetField("parallax", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(s.menu, parallax);
			(s.menu.RaycastBlocker, s.menu.mana) = (Node("Blocker", room, false), Add<Text>("Mana", room));
			Add<CAUiPopupInfo>("Popup", room);

			s.drag = Add<DragAndDropController>("Drag", room);
			(s.drag.bgImage, s.drag.itemImage, s.drag.customAnimationDuration) = (Img("Bg", s.drag.transform), Img("Item", s.drag.transform), 0.3f);

			s.allies = Add<AlliesMenuController>("Allies", room);
			for (int i = 0; i < 16; i++)
			{
				var p = Add<AllyPortrait>("Ally" + i, s.allies.transform);
				(p.mainPortrait, p.hoverPortrait, p.healthPointBlack, p.healthPointRed) = (Img("Main", p.transform), Img("Hover", p.transform), Img("Hp", p.transform), Img("HpRed", p.transform));
				p.levelGO = Node("Level", p.transform);
				p.level = p.levelGO.AddComponent<Text>();
				p.parts = Enumerable.Range(0, 6).Select(j => Img("Gem" + j, p.transform)).ToArray();
			}

			var appear = Add<UnitAppearScript>("UnitAppear", room);
			(appear.pos, appear.parts) = (Node("Pos", appear.transform).transform, Add<ParticleSystem>("Parts", appear.transform));

			var window = Node("CraftWindow", room, false).transform;
			s.craft = window.gameObject.AddComponent<CraftWindowController>();
			var windows = s.menu.blueprintsWindows = new BlueprintsWindows();
			s.craft.blueprintsAnim = Add<Animator>("Blueprints", window);
			windows.blueprintsLeftMenu = Rect("List", s.craft.blueprintsAnim.transform);
			windows.activeElement = Rect("Active", windows.blueprintsLeftMenu);
			windows.recipeMenu = Rect("Recipe", window);
			var stats = windows.unitStatsWindow = Add<StatWindow>("Stats", window);
			stats.unitName = Add<InputField>("Name", stats.transform);
			stats.phyAttack = stats.strAttack = stats.accuracy = stats.luck = stats.armor = stats.dodge = stats.ward = stats.initiative = Add<Text>("Stat", stats.transform);
			(stats.skills, stats.abilityHints) = (new Image[0], new CARoomUiAbilityHint[0]);
			var alchemy = windows.alchemyWindow = Add<AlchemyWindow>("Alchemy", window);
			Button Machine(string name) { var b = MakeButton(name, alchemy.transform); b.gameObject.AddComponent<CAUiPopupShowing>(); return b; }
			(alchemy.calcinationWindow, alchemy.distillationWindow, alchemy.transmutationWindow, alchemy.extractionWindow) = (Machine("Calcination"), Machine("Distillation"), Machine("Transmutation"), Machine("Extraction"));
			s.craft.createButton = MakeButton("Create", window, s.craft.Create).gameObject;
			(s.craft.windowName, s.craft.unitDesc) = (Add<Text>("Title", window), Node("UnitDesc", window));
			s.craft.leftScrollPrefab = Resources.Load<UnitInScroll>("test/blueprint");
			s.craft.ingridientPrefab = Resources.Load<ItemCell>("test/ingredient");
			(s.craft.blueprintCapacity, s.craft.ingridientCapacity) = (8, 4);

			var scroll = Add<ScrollRect>("InventoryScroll", room);
			scroll.verticalScrollbar = Add<Scrollbar>("Bar", scroll.transform);
			s.inventory = s.craft.inventoryData = s.menu.inventory = Add<Inventory>("Inventory", scroll.transform);
			s.inventory.gameObject.AddComponent<GlowEffect>().myImages = new System.Collections.Generic.List<Image>();
			(s.inventory.elemPrefab, s.inventory.craftController, s.inventory.InventoryAnim) = (Resources.Load<InventoryElemSetter>("test/inventoryCell"), s.craft, Add<Animator>("InventoryAnim", room));
			var rarity = s.inventory.rarityToggles = Add<ToggleGroup>("Rarity", room);
			rarity.allowSwitchOff = true;
			foreach (var rare in new[] { "1", "2", "3", "4" })
			{
				var toggle = Add<Toggle>(rare, rarity.transform);
				(toggle.isOn, toggle.group) = (false, rarity);
				toggle.onValueChanged.AddListener(_ => s.inventory.SetRarityFilter());
			}
			(s.inventory.itemsFilter, s.inventory.iratusItemsToggles) = (Add<ToggleGroup>("ItemFilter", room), Add<ToggleGroup>("IratusFilter", room));
			s.menu.itemsCounters = Add<ItemsCountSetter>("Counters", room);
			(s.menu.itemsCounters.inventory, s.menu.itemsCounters.itemsCounters) = (s.inventory, new Text[0]);
			(s.menu.alliesController, s.menu.craftWindow, s.menu.dragAndDrop) = (s.allies, s.craft, s.drag);

			room.gameObject.SetActive(true);
			s.allies.Init();
			s.craft.Init(windows);
			EngineLoop.Frame();
			return s;
		}

		/// <summary>Opens the craft window on a group, as the room's craft buttons do.</summary>
		public void Open(CraftWindowController.Group group)
		{
			menu.OpenWindow(craft.gameObject);
			craft.OpenCraftWindow((int)group);
			EngineLoop.Frame();
		}

		public InventoryElemSetter[] Cells => inventory.GetComponentsInChildren<InventoryElemSetter>();
		public InventoryElemSetter Cell(string sid, int rare = 1) => Cells.First(c => c.item != null && c.item.sid == sid && c.item.rare == rare);
		/// <summary>The parts the inventory grid shows, in order, and whether each is drawn bright (not greyed).</summary>
		public (string, int, bool)[] Shown => Cells.Where(c => c.item != null).Select(c => (c.item.sid, c.item.rare, c.elemImage.color == Color.white)).ToArray();
		public string[] InCells => craft.recipeItems.Select(c => c.item?.sid).ToArray();
		public string CreateLabel => craft.createButton.GetComponentInChildren<Text>().text;
		public void ClickCreate() => craft.createButton.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
		public int Count(string sid, int rare) => inventory.currentItems.Count(i => i.sid == sid && i.rare == rare);

		/// <summary>Right-clicks an inventory cell (the quick move into the recipe) and waits for its animation.</summary>
		public void RightClick(string sid, int rare = 1)
		{
			Cell(sid, rare).OnPointerUp(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
			EngineLoop.RunUntil(() => !drag.nowDrag, 100);
		}

		public void Click(Component target) => ((IPointerUpHandler)target).OnPointerUp(new PointerEventData(EventSystem.current));

		/// <summary>Drags from one object to another with the mouse, through the room's drag handlers.</summary>
		public void Drag(Component from, Component to)
		{
			menu.OnBeginDrag(new PointerEventData(EventSystem.current) { hovered = { from.gameObject } });
			menu.OnEndDrag(new PointerEventData(EventSystem.current) { hovered = { to.gameObject } });
		}

		public static System.Collections.Generic.IEnumerable<Item> Items(string sid, int rare, int count) => Enumerable.Range(0, count).Select(_ => new Item { sid = sid, rare = rare });
	}
}
