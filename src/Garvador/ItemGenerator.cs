using Garvador.Battle;

namespace Garvador
{
	/// <summary>
	/// Makes items by sid; an item above rarity 1 gets one random perk of its rarity.
	/// </summary>
	public static class ItemGenerator
	{
		public static Item Generate(string sid, int rare)
		{
			Item item = new Item() { sid = sid, rare = rare };
			if (rare > 1)
			{
				item.perks = new UnitPerk[] { UnitPerkGenerator.Generate(rare) };
			}
			return item;
		}

		/// <summary>
		/// The rarity is drawn from the drop chances of the current map level, as battle drops are.
		/// </summary>
		public static Item Generate(string sid)
		{
			return Generate(sid, DropGenerator.GetItemRarity());
		}
	}
}
