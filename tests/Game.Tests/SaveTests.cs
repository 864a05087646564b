/*
 * Checks for each difficulty that a new player's save survives a round trip through the emptied
 * profile folder: the test starts a fresh save, adds one weapon, saves, reloads, then compares
 * difficulty, the drop config, named units with their balance configs, and items.
 */
using System.IO;
using System.Linq;
using Garvador;
using UnityEngine;
using Xunit;
using static Garvador.SaveData;

namespace Game.Tests
{
	/// <summary>A new player's save, written to the profile and read back.</summary>
	public class SaveTests : EngineTest
	{
		/// <summary>
		/// Each row gives the difficulty, the unit sids expected in order, the item count a new
		/// save starts with, and the expected manaRessurection.
		/// </summary>
		[Theory]
		[InlineData(GameDifficulty.Tutorial, new[] { "skeleton", "skeleton", "zombie" }, 0, 30)]
		[InlineData(GameDifficulty.Normal, new[] { "brideOfIratus", "skeleton", "zombie", "darkKnight" }, 16, 20)]
		[InlineData(GameDifficulty.Hard, new[] { "brideOfIratus", "skeleton", "zombie", "darkKnight" }, 16, 15)]
		public void NewGameSavesAndLoadsBackItsUnitsItemsAndDifficulty(GameDifficulty difficulty, string[] units, int items, int manaRessurection)
		{
			new GameObject("GLOBAL").AddComponent<GLOBAL>();
			var gameData = GameData.Instance();
			gameData.savePath = profile + "/";
			gameData.InitNewPlayerSave(difficulty, GameType.NONE, true);

			var artefact = new IratusItem { sid = "hatchet", type = IratusItem.Type.Weapon };
			gameData.data.allItems.Add(artefact);
			gameData.Save("Test");
			// Saving must not replace or reorder the in-memory list.
			Assert.Same(artefact, gameData.data.allItems.Last());
			Assert.True(File.Exists(profile + "/PlayerSave.svf"));
			gameData.Load();

			var data = gameData.data;
			Assert.Equal(difficulty, data.gameDifficulty);
			Assert.Equal(manaRessurection, Configs.Instance().dropConfig.manaRessurection);
			// Units with an empty sid are skipped, so only named units are compared.
			var loaded = data.allUnits.Where(u => !string.IsNullOrEmpty(u.sid)).ToArray();
			Assert.Equal(units, loaded.Select(u => u.sid));
			Assert.All(loaded, u => Assert.Same(Configs.UnitBalance(u.sid), u.balanceConfig));
			// The one extra item is the hatchet; Normal expects 16 + 1 = 17.
			Assert.Equal(items + 1, data.allItems.Count);
			var back = Assert.IsType<IratusItem>(data.allItems.Last());
			Assert.Equal(("hatchet", IratusItem.Type.Weapon), (back.sid, back.type));
		}
	}
}
