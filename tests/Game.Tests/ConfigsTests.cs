/*
 * Checks the shipped configs and localisation: a known sid resolves to its balance and text, and
 * an unknown one to no config and a flagged NEED_LOC placeholder.
 */
using System.IO;
using Garvador;
using Garvador.System;
using Xunit;

namespace Game.Tests
{
	/// <summary>Configs and localisation read from the shipped StreamingAssets.</summary>
	public class ConfigsTests : EngineTest
	{
		[Fact]
		public void ShippedSetLoadsAndResolvesAConfigAndAToken()
		{
			Configs.ReloadConfigs();
			Assert.Equal(40, Configs.UnitBalance("skeleton").hp);
			Assert.Equal("Skeleton", LocKit.Get("skeleton").text);
		}

		[Fact]
		public void UnknownSidGivesNoConfigAndAPlaceholderTokenListedForLocalisation()
		{
			Assert.Null(Configs.UnitBalance("no_such_unit"));

			var token = LocKit.Get("no_such_token");
			Assert.Equal(("NEED_LOC no_such_token!!!", true), (token.text, token.needLoc));
			// The missing token must also be listed in the profile's NEED_LOC.txt.
			Assert.Contains("no_such_token", File.ReadAllLines(Path.Combine(profile, "NEED_LOC.txt")));
		}
	}
}
