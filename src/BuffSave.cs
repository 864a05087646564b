/*
 * Serializable buff entry: its sid and how many battles it lasts.
 */
using UnityEngine;

[System.Serializable]
public class BuffSave {
	public string	sid;
	public int		battlesLast;
}
