/*
 * Writes item counts into Text labels, matching each label's GameObject name to a key. Counts come
 * from the linked Inventory or, when none is set, from all items in GameData. A label with no
 * matching key shows 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvador;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
	public class ItemsCountSetter : MonoBehaviour
	{
		public void SetCount()
		{
			Dictionary<string, int> itemsCount;
			if (this.inventory)
			{
				itemsCount = this.inventory.GetItemsCount();
			}
			else
			{
				itemsCount = this.CountInventoryFromGameData();
			}
			foreach (Text text in this.itemsCounters)
			{
				int value;
				if (!itemsCount.TryGetValue(text.name, out value))
				{
					value = 0;
				}
				text.text = value.ToString();
			}
		}

		private Dictionary<string, int> CountInventoryFromGameData()
		{
			// Artefacts are counted together under "uniq"; every other item is counted per sid, so
			// three items with the same sid give that sid a count of 3.
			List<Item> list = GameData.Instance().data.allItems.ToList<Item>();
			int num = (from i in list
			where i.isArtefact
			select i).Count<Item>();
			list.RemoveAll((Item i) => i.isArtefact);
			Dictionary<string, int> dictionary = (from i in list
			group i by i.sid).ToDictionary((IGrouping<string, Item> g) => g.Key, (IGrouping<string, Item> g) => g.Count<Item>());
			// Add throws if a non-artefact sid is itself "uniq".
			dictionary.Add("uniq", num);
			return dictionary;
		}

		public Inventory inventory;

		public Text[] itemsCounters;
	}
}
