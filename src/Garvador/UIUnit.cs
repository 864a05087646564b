/*
 * Holds a player unit's persistent state: sid, optional custom name, four item slots, two artefact
 * slots, buffs, and health as a fraction of the maximum. Base stats come from the balance config
 * for the sid. Whenever a slot changes, RecalculateValues rebuilds the stats and adds artefact
 * bonuses through _incStat, so slot writes must go through the setter methods. OnLoad restores the
 * non-serialized config and stats after loading. GetFeachuresPopup builds tooltip text from
 * monster features, buffs and opened talents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garvador.Battle;
using Iratus.GameMenu;
using Garvador.System;

namespace Garvador
{
	[Serializable]
	public class UIUnit
	{
		public string sid;
		[NonSerialized] public UnitCBalance balanceConfig;

		/// <summary>
		/// Array.Clone is shallow: the copy shares the Item objects, and writing a slot in the copy
		/// leaves the unit untouched. Use ChangeItem or SetItem to change slots.
		/// </summary>
		public Item[] items
		{
			get { return _items.Clone() as Item[]; }
		}

		[SerializeField] private string name;

		[SerializeField] private Item[] _items = new Item[4];
		[SerializeField] private Item[] _artefacts = new Item[2];

		public Item[] artefacts
		{
			get { return _artefacts.Clone() as Item[]; }
		}

		/// <summary>
		/// Final stats are the balance config plus artefact bonuses. _incStat holds only the
		/// bonuses, and it is what IsStatUpgraded checks.
		/// </summary>
		public UnitStat _stat;
		public UnitStat _incStat;

		public int MaxHealth
		{
			get { return _stat.hp; }
		}

		/// <summary>
		/// Stored as a fraction so it scales with maximum health. Setting 30 with MaxHealth 40
		/// stores 0.75, and if the maximum then becomes 50 the getter returns 37.5. A maximum of 0
		/// is treated as stats not yet loaded and triggers OnLoad first.
		/// </summary>
		public float Health
		{
			get
			{
				if (MaxHealth == 0)
				{
					OnLoad();
				}

				return MaxHealth * _currentHealthPercentage;
			}

			set
			{
				if (MaxHealth == 0)
				{
					OnLoad();
				}

				_currentHealthPercentage = value / MaxHealth;
			}
		}

		public string Name
		{
			get
			{
				// With no custom name set, the localized name for the sid is shown.
				if (name.IsNullOrEmpty())
				{
					return LocKit.Get(sid).text;
				}

				return name;
			}
			set { name = value; }
		}

		[SerializeField] private float _currentHealthPercentage;

		public float healthAmount
		{
			get { return _currentHealthPercentage; }
		}

		/// <summary>
		/// An empty sid leaves a blank unit with no stats and a zero health fraction. Otherwise
		/// health starts full and stats load at once.
		/// </summary>
		public UIUnit(string new_sid)
		{
			if (!string.IsNullOrEmpty(new_sid))
			{
				sid = new_sid;
				_currentHealthPercentage = 1f;
				OnLoad();
			}
		}

		/// <summary>
		/// Looks up the creation blueprint for sid and fills the four item slots from its item
		/// list. An unknown sid gives a blank unit. With zeroRarity, 1 is passed as the rarity to
		/// ItemGenerator.
		/// </summary>
		public static UIUnit CreateUnit(string sid, bool withArtefacts, bool zeroRarity = false)
		{
			Blueprint b =
				JSONLoader.LoadBlueprints(CraftWindowController.Group.Creation)
					.Find(c => c.sid == sid);

			if (b == null)
			{
				return new UIUnit(string.Empty);
			}

			UIUnit result = new UIUnit(sid);
			result._items = new Item[4];

			for (int i = 0; i < 4; i++)
			{
				if (zeroRarity)
				{
					result._items[i] = ItemGenerator.Generate(b.items[i], 1);
				}
				else
				{
					result._items[i] = ItemGenerator.Generate(b.items[i]);
				}
			}

			// Removing each pick from the candidate list guarantees the two artefacts differ.
			if (withArtefacts)
			{
				result._artefacts = new Item[2];

				var list = Item.ARTEFACTS.ToList();
				for (int i = 0; i < 2; i++)
				{
					string art = list.GetRandom();
					result._artefacts[i] = ItemGenerator.Generate(art);
					list.Remove(art);
				}
			}

			// Needed again because the constructor's recalculation ran before these slots were
			// filled.
			result.RecalculateValues();
			return result;
		}

		/// <summary>
		/// Returns the lowest rarity among filled item and artefact slots. Null slots and slots
		/// whose sid is the empty string are skipped, and 100 comes back when nothing qualifies.
		/// </summary>
		public int GetMinimumRate()
		{
			int res = 100;
			for (int i = 0; i < _items.Length; i++)
			{
				if (_items[i] == null)
				{
					continue;
				}
				if (string.Empty == _items[i].sid)
				{
					continue;
				}

				if (_items[i].rare < res)
				{
					res = _items[i].rare;
				}
			}

			for (int i = 0; i < _artefacts.Length; i++)
			{
				if (_artefacts[i] == null)
				{
					continue;
				}
				if (string.Empty == _artefacts[i].sid)
				{
					continue;
				}

				if (_artefacts[i].rare < res)
				{
					res = _artefacts[i].rare;
				}
			}

			return res;
		}

		/// <summary>
		/// True only when all four item slots and both artefact slots hold an item whose sid is not
		/// the empty string.
		/// </summary>
		public bool IsFullItemsAndArtefacts()
		{
			for (int i = 0; i < _items.Length; i++)
			{
				if (_items[i] == null)
				{
					return false;
				}
				if (string.Empty == _items[i].sid)
				{
					return false;
				}
			}

			for (int i = 0; i < _artefacts.Length; i++)
			{
				if (_artefacts[i] == null)
				{
					return false;
				}
				if (string.Empty == _artefacts[i].sid)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// These keys differ from the artefact config keys: dread_max and att_max each cover both
		/// the minimum and maximum bonuses. Unknown keys return false.
		/// </summary>
		public bool IsStatUpgraded(string sid)
		{
			switch (sid)
			{
				case "dread_max":
					return _incStat.dreadMin > 0 || _incStat.dreadMax > 0;
				case "att_max":
					return _incStat.attackMax > 0 || _incStat.attackMin > 0;
				case "acc":
					return _incStat.accuracy > 0;
				case "armor":
					return _incStat.armor > 0;
				case "dodge":
					return _incStat.dodge > 0;
				case "ward":
					return _incStat.ward > 0;
				case "init":
					return _incStat.initiative > 0;
				case "luck":
					return _incStat.luck > 0;
				case "maxHP":
					return _incStat.hp > 0;
			}

			return false;
		}

		/// <summary>
		/// Items add their rarity, artefacts add double theirs, then 3 is subtracted. Four rarity-1
		/// items give 1; four rarity-2 items plus two rarity-2 artefacts give 8 + 8 - 3 = 13.
		/// </summary>
		public int GetLevel()
		{
			int res = 0;
			// Like the artefact loop, a null item slot adds nothing.
			foreach (Item item in items)
			{
				if (item != null)
				{
					res += item.rare;
				}
			}

			foreach (Item artefact in artefacts)
			{
				if (artefact != null && !artefact.sid.IsNullOrEmpty())
				{
					res += artefact.rare*2;
				}
			}

			return res - 3;
		}

		/// <summary>
		/// Builds tooltip text from the monster features in the sid's system JSON, the buffs of
		/// unit (if unit is not null) with battles remaining, and entries for talents opened for
		/// that unit type. Each block ends in a dashed separator.
		/// </summary>
		public static string GetFeachuresPopup(string sid, UIUnit unit)
		{
			string resString = string.Empty;

			UnitCSystem enemySystem = JSONLoader.LoadMonsterSystem(sid);
			if (enemySystem.features != null && enemySystem.features.Length >= 0)
			{
				Array.ForEach(
					enemySystem.features,
					
					f => resString += string.Format( "<b>{0}</b>\n{1}\n------------\n", LocKit.Get(f).text, LocKit.Get(f+"_desc")));
			}
			
			//add hero buffs
			if (unit != null && unit.buffs != null && unit.buffs.Count > 0)
			{
				unit.buffs.ForEach(b => resString += string.Format(
					"<b>{0}</b>\n{1}\n<i>{2}</i>\n------------\n",
					LocKit.Get(b.sid+"_name").text,
					LocKit.Get(b.sid+"_desc"),
					string.Format(LocKit.Get("global_buff_last").text, b.battlesLast)));
			}

			GameData data = GameData.Instance();
			switch (sid)
			{
				case "mummy":
					if (data.IsTalantOpen("masterEmbalmer"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("masterEmbalmer_name").text,
													LocKit.Get("masterEmbalmer_desc").text);
					}
					break;
				
				case "brideOfIratus":
					if (data.IsTalantOpen("lovePotion"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talantLovePotion_name").text,
													LocKit.Get("talantLovePotion_desc").text);
					}
					break;
				
				case "lich":
					if (data.IsTalantOpen("theBlackestLodge"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talant" + "TheBlackestLodge_name").text,
													LocKit.Get("talant" + "TheBlackestLodge_desc").text);
					}
					if (data.IsTalantOpen("phylactery"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("phylactery_name").text,
													LocKit.Get("phylactery_desc").text);
					}
					break;
				
				case "vampire":
					if (data.IsTalantOpen("theBlackestLodge"))
					{
						AddEntryToPopupDescription(ref resString,
						                           LocKit.Get("talant" + "TheBlackestLodge_name").text,
						                           LocKit.Get("talant" + "TheBlackestLodge_desc").text);
					}
					if (data.IsTalantOpen("vampireImproves"))
					{
						
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talant_VampireImproves_name").text,
													LocKit.Get("talant_VampireImproves_desc").text);
					}
					break;
				case "shade":
					if (data.IsTalantOpen("theBlackestLodge"))
					{
						AddEntryToPopupDescription(ref resString,
						                           LocKit.Get("talant" + "TheBlackestLodge_name").text,
						                           LocKit.Get("talant" + "TheBlackestLodge_desc").text);
					}
					if (data.IsTalantOpen("blackIncence"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talant" + "BlackIncence_name").text,
													LocKit.Get("talant" + "BlackIncence_desc").text);
					}
					break;
				
				case "banshee":
					if (data.IsTalantOpen("blackIncence"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talant" + "BlackIncence_name").text,
													LocKit.Get("talant" + "BlackIncence_desc").text);
					}
					if (data.IsTalantOpen("extractTheSpirits"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talant_extractTheSpirits_name").text,
													LocKit.Get("talant_extractTheSpirits_desc").text);
					}
					break;
				
				case "zombie":
					if (data.IsTalantOpen("explosives"))
					{
						AddEntryToPopupDescription(ref resString,
						                           LocKit.Get("talant_explosives_name").text,
						                           LocKit.Get("talant_explosives_desc").text);
					}
					if (data.IsTalantOpen("chemicals"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("talant_chemicals_name").text,
													LocKit.Get("talant_chemicals_desc").text);
					}
					break;
				case "darkKnight":
					if (data.IsTalantOpen("darkKnightImprove"))
					{
						AddEntryToPopupDescription(ref resString,
													LocKit.Get("global_DkAttack").text,
													LocKit.Get("global_DkAttack_desc").text);
					}

					break;
			}
			
			// Strips the last separator. Any trailing dashes or newlines in the final entry's own
			// text are removed with it.
			resString = resString.TrimEnd(new[] { '-', '\n' });
			return resString;
		}

		private static void AddEntryToPopupDescription(ref string res, string name, string desc)
		{
			res += string.Format( "<b>{0}</b>\n{1}\n------------\n", name, desc);
		}

		/// <summary>
		/// Must run after deserialization because balanceConfig is not serialized. It also
		/// recreates missing slot arrays before recalculating.
		/// </summary>
		public void OnLoad()
		{
			if (!string.IsNullOrEmpty(sid))
			{
				balanceConfig = Configs.UnitBalance(sid);

				_stat = new UnitStat();
				_stat.CopyFrom(balanceConfig, true);

				if (_artefacts == null)
				{
					_artefacts = new Item[2];
				}

				if (_items == null)
				{
					_items = new Item[4];
				}

				RecalculateValues();
			}
		}

		public bool ChangeItem(Item oldItem, Item newItem)
		{
			// Matches by reference, since Item does not overload ==. A null oldItem selects the
			// first empty slot. If no slot matches, it returns false and changes nothing.
			int id = Array.FindIndex(_items, it => it == oldItem);
			if (id == -1)
			{
				return false;
			}

			_items[id] = newItem;
			RecalculateValues();
			return true;
		}

		public bool ChangeArtefact(Item oldArtefact, Item newArtefact)
		{
			int id = Array.FindIndex(_artefacts, it => it == oldArtefact);
			if (id == -1)
			{
				return false;
			}

			_artefacts[id] = newArtefact;
			RecalculateValues();
			return true;
		}

		/// <summary>
		/// place must be 0 to 3, or an IndexOutOfRangeException is thrown.
		/// </summary>
		public void SetItem(Item item, int place)
		{
			_items[place] = item;
			RecalculateValues();
		}

		public void SetArtefact(Item item, int place)
		{
			_artefacts[place] = item;
			RecalculateValues();
		}

		/// <summary>
		/// Starts each time from fresh objects, so bonuses never accumulate across calls. Only
		/// artefacts add stats; items do not.
		/// </summary>
		private void RecalculateValues()
		{
			_stat = new UnitStat();
			_stat.CopyFrom(balanceConfig, true);

			_incStat = new UnitStat();
			foreach (Item artefact in artefacts)
			{
				if (artefact != null && !string.IsNullOrEmpty(artefact.sid))
				{
					ArtefactsUpgradesConfig config = Configs.GetArtefactIncreaseConfig(artefact.sid);
					// Rarity is 1-based while count arrays are 0-based, so rarity 1 reads
					// count[0].
					UpdateByArtefact(config, artefact.rare - 1);
				}
			}

			_stat.Plus(_incStat, true);
		}

		/// <summary>
		/// Adds one config row per stat. dread and att raise both min and max by the same amount,
		/// and unrecognised stat sids are ignored.
		/// </summary>
		private void UpdateByArtefact(ArtefactsUpgradesConfig config, int rare)
		{
			foreach (ArtefactsUpgradesConfig.UpdateInfo info in config.data)
			{
				switch (info.sid)
				{
					case "dread":
						_incStat.dreadMin += info.count[rare];
						_incStat.dreadMax += info.count[rare];
						break;
					case "att":
						_incStat.attackMin += info.count[rare];
						_incStat.attackMax += info.count[rare];
						break;
					case "acc":
						_incStat.accuracy += info.count[rare];
						break;
					case "armor":
						_incStat.armor += info.count[rare];
						break;
					case "dodge":
						_incStat.dodge += info.count[rare];
						break;
					case "ward":
						_incStat.ward += info.count[rare];
						break;
					case "init":
						_incStat.initiative += info.count[rare];
						break;
					case "luck":
						_incStat.luck += info.count[rare];
						break;
					case "maxHP":
						_incStat.hp += info.count[rare];
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Serialized with the unit and shown in the features popup with battles remaining.
		/// </summary>
		public List<BuffSave> buffs = new List<BuffSave>();
	}
}
