using System.IO;
using System.Linq;
using Garvador;
using Garvador.Map;
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>A floor generated from the shipped template by the map screen, saved and read back.</summary>
	public class MapGenerationTests : EngineTest
	{
		/// <summary>The map screen as its scene holds it: camera, background, fon, no floor buttons.</summary>
		static CAMapGame MapScene()
		{
			var root = new GameObject("Map");
			root.SetActive(false);
			var game = root.AddComponent<CAMapGame>();
			game.dungeonMapFon = Child(root, "fon", typeof(SpriteRenderer));
			game.mapBG = Child(root, "bg", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
			game.mapCamera = Child(root, "camera", typeof(Camera), typeof(CAMapCamera)).GetComponent<CAMapCamera>();
			game.mapCamera.uCamera = game.mapCamera.GetComponent<Camera>();
			game.mapCamera.uTransform = game.mapCamera.transform;
			game.mapCamera.uiDrawMapZone = (RectTransform)Child(Child(root, "ui", typeof(RectTransform)), "zone", typeof(RectTransform)).transform;
			game.floorImages = new Image[0];
			root.SetActive(true);
			return game;
		}

		static GameObject Child(GameObject parent, string name, params System.Type[] components)
		{
			var go = new GameObject(name, components);
			go.transform.SetParent(parent.transform);
			return go;
		}

		/// <summary>The prefabs the map instantiates and reads: a room with its sprite and glow, a battle icon
		/// with its portrait renderer and hover popup, the player's pawn.</summary>
		static void RegisterPrefabs()
		{
			new Res();	// a fresh cache: Res keeps the prefabs that earlier tests loaded
			Resources.RegisterPrefab("map2d/elements/Prison/room", () =>
			{
				var room = new GameObject("room", typeof(SpriteRenderer));
				room.GetComponent<SpriteRenderer>().sprite = new Sprite();
				room.AddComponent<CAMapElement>().glow = Child(room, "glow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
				return room;
			});
			Resources.RegisterPrefab("map2d/objects/battle", () =>
			{
				var icon = new GameObject("battle", typeof(CAMapElementPopupShowing));
				Child(Child(icon, "icon"), "portrait", typeof(SpriteRenderer));
				return icon;
			});
			Resources.RegisterPrefab("map2d/units/player", () => new GameObject("player"));
		}

		[Fact]
		public void NewFloorIsSavedAndLoadsBackWithAPathFromStartToTheLevelBoss()
		{
			RegisterPrefabs();
			var gameData = GameData.Instance();
			gameData.savePath = profile + "/";
			gameData.data = new SaveData();
			gameData.data.gameDifficulty = SaveData.GameDifficulty.Normal;
			var scene = MapScene();

			scene.Create(0, "save");

			var map = new Map();
			map.Load(profile + "/save_level0map.mapsave", scene.transform, true);
			map.BuildDoors();
			var start = map.FindElementByTrigger("start");
			var boss = map.ListElements.Single(e => e.nodeData.triggerValue == "l1_boss");
			var path = new MapPathfinder(map).PlotPath(start, boss, map.mapData.activatedRooms);
			Assert.Equal((start.nodeData.id, boss.nodeData.id), (path.First(), path.Last()));
		}
	}
}
