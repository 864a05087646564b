using System;
using System.Collections.Generic;
using System.Linq;
using Garvador;
using Garvador.Battle;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static Player.Scenes;

namespace Game.Tests
{
	/// <summary>
	/// What the "battle" scene holds and the prefabs its code instantiates, built as their files
	/// would be: each component gets its links, each empty link of an engine type (and of the small
	/// project parts below) pointing at a child made for it. The units' skeletons have one "hit"
	/// event in each attack animation, as the art has; a unit's info panel has the collider a click
	/// on the unit hits (layer 31).
	/// </summary>
	static class BattleScene
	{
		/// <summary>Project components that scene objects link to as plain parts, with what their object also holds.</summary>
		static readonly Dictionary<Type, Type[]> parts = new Dictionary<Type, Type[]> { [typeof(CAUiPortrait)] = new Type[0], [typeof(CAHealthBar)] = new[] { typeof(MeshRenderer) },
			[typeof(CAUnitPerkInfoIcon)] = new Type[0], [typeof(CAUiAbiltySelector)] = new[] { typeof(Image) }, [typeof(CAUiBattleEndUnit)] = new Type[0], [typeof(CATutorialSubMsg)] = new Type[0] };
		static readonly string[] meshes = { "skeleton", "zombie", "brideOfIratus", "darkKnight", "miner", "conscript", "foreman", "overseer" };

		public static void Register()
		{
			new Garvador.System.Res();
			SceneManager.RegisterScene("battle", Build);
			var hit = new EventData("hit");
			var skeleton = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			foreach (var a in new[] { "attack1", "attack2", "buff" })
				skeleton.GetSkeletonData(false).Animations.Add(new Spine.Animation(a, 1f, new Spine.Event(0.5f, hit)));
			foreach (var mesh in meshes)
				Resources.RegisterPrefab("units/" + mesh, () => { var go = Node(mesh, null, typeof(MeshRenderer)); Add<SkeletonAnimation>(go).skeletonDataAsset = skeleton; return go; });
			Resources.RegisterPrefab("system/unitInfo", () =>
			{
				var go = Node("unitInfo", null);
				Add<CAUnitInfo>(go);
				var click = Node("click", go.transform, typeof(BoxCollider2D));
				(click.layer, click.GetComponent<BoxCollider2D>().size) = (31, new Vector2(3, 10));
				return go;
			});
			Prefab("system/buffInfo", typeof(CAUnitBuffsInfo));
			Prefab("system/moveDir", typeof(CAUnitMoveDir));
			Prefab("system/buffIcon", typeof(CAUnitBuff));
			foreach (var n in new[] { "Damage", "Crit", "Health", "Dread", "Buff", "Debuff" }) Prefab("fx/" + n + "Numbers", typeof(CADmgNumbers));
			foreach (var fx in new[] { "fx/unit_shadow", "fx/Mana_Use", "fx/Mana_Add", "fx/Cursor_Test" }) Prefab(fx);
			foreach (var fx in new[] { "Die", "Escape_FX", "Blood_Demage", "Blood_Demage_Monsters", "Fire_Demage", "Block_FX", "Ward_FX", "Heart_FX", "Insanity_FX", "Enrage_FX" })
				Prefab("fx/Prefabs/" + fx, typeof(CAUnitFxController));
			for (int i = 1; i <= 4; i++)
				foreach (var s in new[] { "attack", "buff" }) Prefab("fx/selector/select_" + s + "_" + i, typeof(SpriteRenderer));
			Prefab("ui/battleLogText", typeof(Text));
			Prefab("ui/roundSeparator", typeof(Image), typeof(CAUiInitSeparator));
			Prefab("ui/initiativeUnit", typeof(Image), typeof(CAUiPortrait), typeof(CAUiInitUnit));
			Prefab("ui/buffIconInHud", typeof(Image), typeof(CAUiBuffIconInHud));
			Prefab("ui/unitDialog", typeof(VerticalLayoutGroup), typeof(CAUiUnitDialog));
			Prefab("ui/panelAbilityInfo", typeof(CAUiAbilityPopupInfo));
			Prefab("ui/UnitDescription");
			Prefab("ui/endBattleElement", typeof(CAUiBattleEndItem));
			Prefab("ui/tutorialMessage", typeof(ScTutorialMessage));
			Prefab("ui/endBattleSplash", typeof(CAuiBattleEndSplash));
		}

		/// <summary>The battle scene: camera rig, slots, HUD, initiative strip, log, popups, load screen and the controller.</summary>
		static void Build()
		{
			var root = Node("Battle", null);
			root.SetActive(false);
			Node("EventSystem", root.transform, typeof(EventSystem));
			var rig = Node("CameraRig", root.transform);
			var cam = Node("Camera", rig.transform, typeof(BlurOptimized));
			var camera = Add<CACamera>(cam);
			var places = Enumerable.Range(0, 8).Select(i =>
			{
				var place = Add<CAUnitPlace>(Node("place" + i, root.transform));
				place.gamePos = i;
				place.transform.position = new Vector3(-17 + 4 * i + (i > 3 ? 3 : 0), -3, 0);
				return place;
			}).ToArray();
			var selector = Add<CAUnitsSelector>(Node("UnitsSelector", root.transform));
			var marker = Add<CAActiveUnitMarker>(Node("UnitMarker", root.transform, typeof(Animator)));
			var canvas = Node("Canvas", root.transform, typeof(Canvas));
			var constCanvas = Node("ConstCanvas", root.transform, typeof(Canvas));
			var hud = Add<CAUiHud>(Node("Hud", constCanvas.transform, typeof(GraphicRaycaster)));
			for (int i = 0; i < 4; i++) Add<CAUiUnitAbilityButton>(Node("Ability" + i, hud.skillBtnContainer.transform));
			hud.magicButtons = Enumerable.Range(0, 4).Select(i => Add<CAUiMagicButton>(Node("Magic" + i, hud.transform))).ToArray();
			foreach (var b in hud.magicButtons) b.button.onClick.AddListener(b.OnBtnSkill);
			Add<CAUiInitPanel>(Node("InitPanel", constCanvas.transform));
			Add<CAUiPopupInfo>(Node("PopupInfo", constCanvas.transform));
			Add<CABattleLog>(Node("BattleLog", constCanvas.transform));
			Add<CAUiBuffInfo>(Node("BuffInfo", constCanvas.transform));
			Add<CAUiBattleLoadScreen>(Node("LoadScreen", constCanvas.transform));
			var game = Node("Game", root.transform).AddComponent<TorroRen>();
			(game.cameraMain, game.unitsPlaces, game.unitsSelector, game.unitMarker) = (camera, places, selector, marker);
			(game.uiCanvas, game.uiConstCanvas) = (canvas.GetComponent<Canvas>(), constCanvas.transform);
			root.SetActive(true);
		}

		static void Prefab(string path, params Type[] types) => Resources.RegisterPrefab(path, () =>
		{
			var go = Node(path.Split('/').Last(), null);
			foreach (var t in types) Add(go, t);
			return go;
		});

		public static T Add<T>(GameObject go) where T : Component => (T)Add(go, typeof(T));
		static Component Add(GameObject go, Type type) => Player.Scenes.Part(go, type, parts);
	}
}
