/*
 * Reads game data JSON from StreamingAssets/DB using Unity's JsonUtility. Monster and enemy unit
 * definitions live in separate folders, and craft blueprints are stored per group.
 */
using System.IO;
using Garvador;
using Garvador.Battle;
using Iratus.GameMenu;
using UnityEngine;

public static class JSONLoader
{
	private static readonly string DB_PATH = Application.streamingAssetsPath + "/DB/";
	private static readonly string MONSTER_PATH = DB_PATH + "monsters/";
	private static readonly string ENEMIES_PATH = DB_PATH + "enemies/";

	private const string EXTENTION = ".json";

	/// <summary>
	/// Logs an error and returns null when parsing yields null. Callers index the first array
	/// element directly.
	/// </summary>
	private static T Load<T>(string path) where T : class
	{
		StreamReader reader = new StreamReader(path);

		T res = null;

		try
		{
			string json = File.ReadAllText(path);
			res = JsonUtility.FromJson<T>(json);
		}
		finally
		{
			reader.Close();
		}

		if (res == null)
		{
			Debug.LogError("Cant load JSON in path: " + path);
		}

		return res;
	}

	/// <summary>
	/// For example, cid lich reads DB/monsters/lich_balance.json and returns its first balance
	/// entry.
	/// </summary>
	public static UnitCBalance LoadMonsterBalance(string cid)
	{
		return Load<JsonData>(MONSTER_PATH + cid + "_balance" + EXTENTION).unitsBalance[0];
	}

	public static UnitCSystem LoadMonsterSystem(string cid)
	{
		return Load<JsonData>(MONSTER_PATH + cid + "_system" + EXTENTION).unitsSystem[0];
	}

	public static UnitCBalance LoadEnemyBalance(string cid)
	{
		return Load<JsonData>(ENEMIES_PATH + cid + "_balance" + EXTENTION).unitsBalance[0];
	}

	public static UnitCSystem LoadEnemySystem(string cid)
	{
		return Load<JsonData>(ENEMIES_PATH + cid + "_system" + EXTENTION).unitsSystem[0];
	}

	public static System.Collections.Generic.List<Blueprint> LoadBlueprints(CraftWindowController.Group group)
	{
		// The group enum's name is appended, so Creation reads DB/craftCreation.json.
		return Load<CraftConfigH>(DB_PATH + "craft" + group + EXTENTION).craft;
	}
}
