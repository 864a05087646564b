/*
 * Loads sprites from Resources by combining a fixed folder prefix with an sid, caching each sprite
 * in a per-category dictionary. All caches are emptied on every scene load, so sprites are fetched
 * again after a scene change. Extension-method variants let callers write sid.LoadInventoryElem().
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SpritesLoader
{
	private const string PortraitPath = "ui/Portrait/";
	private const string BlueprintPortraitsPath = "ui/Portrait_craft/";
	private const string InventoryElemsPath = "icons/items/";
	private const string AbilitiesIconPath = "icons/unitAbilities/";
	private const string AlchemyIconsPath = "icons/craft_menu/";
	private const string TalantsIconPath = "icons/talants/skilltree_icon_";
	private const string TalantsLinesPath = "ui/TalantLine/";
	private const string IratusItemsPath = "icons/items/Iratus/";
	private const string GemsPath = "ui/Portrait/Gems/";

	/// <summary>
	/// One cache per LoadedType. Every enum value needs an entry here, or the indexer in
	/// GetAlreadyLoadedSprite throws KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<LoadedType, Dictionary<string, Sprite>> loadedSprites =
		new Dictionary<LoadedType, Dictionary<string, Sprite>>()
		{
			{ LoadedType.Rare, new Dictionary<string, Sprite>() },
			{ LoadedType.Item, new Dictionary<string, Sprite>() },
			{ LoadedType.Blueprint, new Dictionary<string, Sprite>() },
			{ LoadedType.ItemPlacement, new Dictionary<string, Sprite>() },
			{ LoadedType.AllyPortrait, new Dictionary<string, Sprite>() },
			{ LoadedType.AbilitiesIco, new Dictionary<string, Sprite>() },
			{ LoadedType.TalantLine, new Dictionary<string, Sprite>() },
			{ LoadedType.AlchemyMachine, new Dictionary<string, Sprite>() },
			{ LoadedType.Gems, new Dictionary<string, Sprite>() }
		};

	static SpritesLoader()
	{
		// The static constructor runs once, on first use of the class, so the handler is added
		// only once.
		SceneManager.sceneLoaded += (sc, mode) => ReloadDict();
	}

	public static Sprite LoadGem(int rare)
	{
		// Rarity 3 gives ui/Portrait/Gems/avatar_rar_gem3.
		string path = GemsPath + "avatar_rar_gem" + rare;

		return GetAlreadyLoadedSprite(path, LoadedType.Gems);
	}

	private static void ReloadDict()
	{
		foreach (var dictionary in loadedSprites)
		{
			dictionary.Value.Clear();
		}
	}

	/// <summary>
	/// Null or empty paths return null without a lookup. Failed loads are not cached, so each retry
	/// calls Resources.Load again and logs another warning.
	/// </summary>
	private static Sprite GetAlreadyLoadedSprite(string sid, LoadedType type)
	{
		if (string.IsNullOrEmpty(sid))
		{
			return null;
		}

		Sprite resSprite;

		Dictionary<string, Sprite> dict = loadedSprites[type];
		if (dict.TryGetValue(sid, out resSprite))
		{
			return resSprite;
		}

		resSprite = Resources.Load<Sprite>(sid);
		if (resSprite == null)
		{
			Debug.LogWarning("Cant load " + sid);
			return null;
		}

		dict.Add(sid, resSprite);
		return resSprite;
	}

	/// <summary>
	/// Converts camelCase to snake case: each non-lowercase character becomes an underscore plus
	/// its lowercase form, so darkKnight becomes ui/Portrait/avatar_dark_knight. Digits are also
	/// prefixed, and a leading capital yields a leading underscore.
	/// </summary>
	public static Sprite LoadAllyPortrait(string sid)
	{
		string path = string.Empty;
		foreach (char c in sid)
		{
			if (char.IsLower(c))
			{
				path += c;
			}
			else
			{
				path += "_" + char.ToLower(c);
			}
		}

		path = PortraitPath + "avatar_" + path;
		return GetAlreadyLoadedSprite(path, LoadedType.AllyPortrait);
	}

	public static Sprite LoadAllyBlueprintSprite(string sid)
	{
		string path = sid.ToLower();

		// darkKnight becomes ui/Portrait_craft/craft_brueprint_darkknight.
		path = BlueprintPortraitsPath + "craft_brueprint_" + path;
		return GetAlreadyLoadedSprite(path, LoadedType.Blueprint);
	}

	public static Sprite LoadInventoryElem(this string sid)
	{
		string path = "craft_item_" + sid;
		path = InventoryElemsPath + path;
		return GetAlreadyLoadedSprite(path, LoadedType.Item);
	}

	public static Sprite LoadRecipeInventoryElem(string sid)
	{
		string path = "craft_item_" + sid + "_grey";
		path = InventoryElemsPath + path;
		return GetAlreadyLoadedSprite(path, LoadedType.ItemPlacement);
	}

	/// <summary>
	/// Takes the rarity as a string: 2 gives icons/items/craft_item_back_rar2.
	/// </summary>
	public static Sprite LoadRareBG(this string rar)
	{
		string path = "craft_item_back_rar" + rar;
		path = InventoryElemsPath + path;
		return GetAlreadyLoadedSprite(path, LoadedType.Rare);
	}

	public static Sprite LoadAbilityIcon(string ability)
	{
		return GetAlreadyLoadedSprite(AbilitiesIconPath + ability, LoadedType.AbilitiesIco);
	}

	public static Sprite LoadAlchemyMachine(string id)
	{
		return GetAlreadyLoadedSprite(AlchemyIconsPath + "craft_" + id.ToLower(), LoadedType.AlchemyMachine);
	}

	/// <summary>
	/// Cached in the AlchemyMachine dictionary, as talent lines are.
	/// </summary>
	public static Sprite LoadTalantIcon(string sid)
	{
		return GetAlreadyLoadedSprite(TalantsIconPath + sid,
			LoadedType.AlchemyMachine);
	}

	public static Sprite LoadTalantLine(string sid)
	{
		return GetAlreadyLoadedSprite(TalantsLinesPath + sid,
			LoadedType.AlchemyMachine);
	}

	/// <summary>
	/// Spaces become underscores, so an sid containing spaces maps to a single file name under
	/// icons/items/Iratus/.
	/// </summary>
	public static Sprite LoadIratusItem(this string sid)
	{
		string path = "iratus_item_" + sid.Replace(' ', '_');
		path = IratusItemsPath + path;
		return GetAlreadyLoadedSprite(path, LoadedType.Item);
	}

	public static Sprite LoadIratusItemSlot(string sid)
	{
		string path = "iratus_item_empty_" + sid;
		path = IratusItemsPath + path;
		return GetAlreadyLoadedSprite(path, LoadedType.ItemPlacement);
	}

	/// <summary>
	/// Selects only which cache dictionary is used; it does not affect the load path.
	/// </summary>
	public enum LoadedType
	{
		Blueprint,
		Item,
		Rare,
		ItemPlacement,
		AbilitiesIco,
		AlchemyMachine,
		AllyPortrait,
		TalantLine,
		Gems
	}
}
