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
		[Fact]
		public void NewFloorIsSavedAndLoadsBackWithSpecialRoomsASacrificeAltarAndAPathFromStartToTheLevelBoss()
		{
			Random.InitState(1);
			Main.Boot();
			var gameData = GameData.Instance();
			gameData.savePath = profile + "/";
			gameData.data = new SaveData();
			gameData.data.gameDifficulty = SaveData.GameDifficulty.Normal;
			var scene = Object.Instantiate(Resources.Load<GameObject>("main/map")).GetComponent<CAMapGame>();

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
	}
}
