using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvador;
using Garvador.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A floor generated from the shipped template by the map screen, saved and read back.</summary>
	public class MapGenerationTests : EngineTest
	{
		/// <summary>The map screen of a new Normal run, booted as the Player does.</summary>
		static CAMapGame MapScreen()
		{
			Random.InitState(1);
			Main.Boot();
			var gameData = GameData.Instance();
			gameData.savePath = profile + "/";
			gameData.data = new SaveData();
			gameData.data.gameDifficulty = SaveData.GameDifficulty.Normal;
			return Object.Instantiate(Resources.Load<GameObject>("main/map")).GetComponent<CAMapGame>();
		}

		[Fact]
		public void NewFloorIsSavedAndLoadsBackWithSpecialRoomsASacrificeAltarAndAPathFromStartToTheLevelBoss()
		{
			var scene = MapScreen();

			scene.Create(0, "save");

			var map = new Map();
			map.Load(profile + "/save_level0map.mapsave", scene.transform, true);
			map.BuildDoors();
			var start = map.FindElementByTrigger("start");
			var boss = map.ListElements.Single(e => e.nodeData.triggerValue == "l1_boss");
			var path = new MapPathfinder(map).PlotPath(start, boss, map.mapData.activatedRooms);
			Assert.Equal((start.nodeData.id, boss.nodeData.id), (path.First(), path.Last()));
			Assert.Contains(map.ListElements, e => new[] { "fountain", "treasure", "altar", "grave" }.Contains(e.nodeData.trigger));	// special rooms come after the fourth room of a way
			Assert.Contains(map.ListElements, e => e.nodeData.trigger == "sacrifice_altar");	// counted as an event, as the other special rooms are
		}

		/// <summary>A layout whose three keys of one rank are joined in a loop: K1 (3,1), K2 (7,1) and K3 (3,5), the boss at (12,1).</summary>
		[Fact]
		public void ALayoutWithALoopOfKeysOfOneRankIsGeneratedWithItsBossBattle()
		{
			var scene = MapScreen();
			var rooms = Enumerable.Range(0, 14).Select(x => (x, 1)).Concat(new[] { 3, 7 }.SelectMany(x => Enumerable.Range(2, 3).Select(y => (x, y)))).Concat(Enumerable.Range(3, 5).Select(x => (x, 5)));
			var triggers = new Dictionary<(int, int), string> { [(0, 1)] = "start", [(3, 1)] = "key", [(7, 1)] = "key", [(3, 5)] = "key", [(12, 1)] = "boss", [(13, 1)] = "end" };
			var layout = new MapData { mapSid = "loop", sizeX = 16, sizeY = 8, elements = rooms.Select((r, i) => new MapEData { sid = "room", id = i, x = r.Item1, y = r.Item2,
				trigger = triggers.GetValueOrDefault(r, ""), triggerValue = triggers.GetValueOrDefault(r) == "key" ? "1" : "" }).ToArray() };
			Directory.CreateDirectory(profile + "/DB/maps");
			File.WriteAllText(profile + "/DB/maps/loop.json", JsonUtility.ToJson(layout));
			Application.streamingAssetsPath = profile;	// the data is loaded already: only the layout is read from here

			scene.Create(0, "save", "loop");

			var saved = JsonUtility.FromJson<MapData>(File.ReadAllText(profile + "/save_level0map.mapsave")).elements;
			Assert.Equal(12, saved.Single(e => e.triggerValue == "l1_boss").id);
			Assert.Contains(saved, e => e.trigger == "battle" && e.triggerValue != "l1_boss");
		}
	}
}
