/*
 * Extension helpers for picking random elements, comparing arrays and null-or-empty checks. The
 * random picks use UnityEngine.Random.Range with an exclusive upper bound, so an index always
 * falls in 0..count-1. On null or empty input, GetRandom logs an error and returns default(T)
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ArrayUtils
{
	public static T GetRandom<T>(this IEnumerable<T> array)
	{
		if (array != null)
		{
			// Count() and then ElementAt each walk the sequence, so a lazy sequence is enumerated
			// twice.
			int count = array.Count();
			if (count > 0)
				return array.ElementAt(UnityEngine.Random.Range(0, count));
		}
		Debug.LogError("Try to get random element from empty array!");
		return default(T);
	}

	public static T GetRandomExcept<T>(this IEnumerable<T> list, IEnumerable<T> except, bool returnNullAsDefault = false)
	{
		// Except works as a set operation, so duplicates in list collapse to one candidate each.
		var available = list.Except(except);
		if (available.Any())
			return available.GetRandom();
		Debug.LogWarning("There is no such elements!");
		// When every element is excluded, the pick falls back to the whole list, which may return
		// an excluded element. An empty list still ends in GetRandom's error and default.
		if (returnNullAsDefault)
			return default;
		return list.GetRandom();
	}

	public static T GetRandom<T>(this T[] array)
	{
		if (array != null && array.Length > 0)
			return array[UnityEngine.Random.Range(0, array.Length)];
		Debug.LogError("Try to get random element from empty array!");
		return default(T);
	}

	public static void RemoveRandom<T>(this List<T> list)
	{
		// Random.Range(0, 0) returns 0, so an empty list makes RemoveAt throw.
		list.RemoveAt(UnityEngine.Random.Range(0, list.Count));
	}

	/// <summary>
	/// Checks equal length and that each element of array1 has an Equals match somewhere in array2.
	/// Order and duplicate counts are ignored, so {1,1,2} and {1,2,2} compare as true.
	/// </summary>
	public static bool CompareTo<T>(this T[] array1, T[] array2)
	{
		if (array1 == null && array2 == null)
			return true;
		if (array1 == null || array2 == null)
			return false;
		if (array1.Length != array2.Length)
			return false;
		foreach (var el in array1)
		{
			if (!array2.Any(e => el.Equals(e)))
				return false;
		}
		return true;
	}

	public static bool IsNullOrEmpty(this string str)
	{
		return string.IsNullOrEmpty(str);
	}

	public static bool IsNullOrEmpty<T>(this T[] array)
	{
		return array == null || array.Length == 0;
	}
}
