/*
 * Loads unit prefabs from Resources/units by sid and finds the craft shader by name. Both log an
 * error and return null on failure.
 */
using UnityEngine;

public static class UnitsLoader
{
	private const string UNIT_PATH = "units/";

	public static GameObject LoadUnitPrefab(string sid)
	{
		GameObject prefab = Resources.Load<GameObject>(UNIT_PATH + sid);

		if (prefab == null)
		{
			Debug.LogError("Cant load unit prefab " + sid + " in path " + UNIT_PATH + sid);
		}

		return prefab;
	}

	public static Shader LoadCraftShader()
	{
		Shader craft = Shader.Find("Itarus/UnitCraft");
		if (craft == null)
		{
			Debug.LogError("Cant load craft shader");
		}

		return craft;
	}
}
