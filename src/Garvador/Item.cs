/*
 * Represents a craftable item or artefact by sid and rarity, with lookups in both directions
 * between each artefact and the raw material it is made from. CompareTo sets the inventory display
 * order. The text methods build localized headers and descriptions, adding artefact stat bonuses
 * read from the upgrade config for the item's rarity.
 */
using Garvador.Battle;
using Garvador.System;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garvador
{
	[Serializable]
	public class Item : IComparable<Item>
	{
		public const int MAX_RARE = 4;

		public int rare = 1;
		public string sid = string.Empty;

		public UnitPerk[] perks;

		private static readonly string[] _ITEMS = new string[] { "ash", "weapon", "armor", "blood", "bones", "rags", "heart", "skull" };

		/// <summary>
		/// Returns a fresh copy on each call, so callers cannot alter the shared list.
		/// </summary>
		public static string[] ITEMS
		{
			get { return _ITEMS.ToArray(); }
		}

		//название арта + его сырье
		private static readonly Dictionary<string, string> ARTEFACTS_MATCHES = new Dictionary<string, string>()
		{
			{ "misericorde", "weapon" },
			{ "steelspikes", "armor" },
			{ "blooddiamond", "blood" },
			{ "etchedbones", "bones" },
			{ "witchskinsash", "rags" },
			{ "blackheart", "heart" },
			{ "goldentooth", "skull" },
			{ "daemonicessence", "ash" },
		};

		public static string[] ARTEFACTS
		{
			get { return ARTEFACTS_MATCHES.Keys.ToArray(); }
		}

		/// <summary>
		/// Maps an artefact sid to its raw material, for example misericorde to weapon. An unknown
		/// sid logs a warning and returns null.
		/// </summary>
		public static string GetMergedItem(string artSid)
		{
			string res;
			if (ARTEFACTS_MATCHES.TryGetValue(artSid, out res))
			{
				return res;
			}
			Debug.LogWarning("Cant find an artefact matches for " + artSid);
			return null;
		}

		/// <summary>
		/// Reverse lookup from material to artefact. With no match, FirstOrDefault yields a default
		/// pair whose Key is null.
		/// </summary>
		public static string GetMergedArtefact(string artSid)
		{
			return ARTEFACTS_MATCHES.FirstOrDefault(pair => pair.Value == artSid).Key;
		}

		public bool isArtefact
		{
			get { return !sid.IsNullOrEmpty() && ARTEFACTS_MATCHES.ContainsKey(sid); }
		}

		public bool isNew
		{
			// Rarity-1 items never count as new, whatever the stored flag says.
			get { return _isNew && rare > 1; }
			set { _isNew = value; }
		}

		[SerializeField]
		private bool _isNew = true;

		/// <summary>
		/// Order is empty sids last, then new before old, then higher rarity first, then artefacts
		/// before plain items, then by sid. For rarities 3 and 1, -3 + 1 = -2, so the rarity-3 item
		/// sorts first.
		/// </summary>
		public int CompareTo(Item other)
		{
			if (string.IsNullOrEmpty(sid))
			{
				return 1;
			}

			if (string.IsNullOrEmpty(other.sid))
			{
				return -1;
			}

			if (isNew != other.isNew)
			{
				return isNew ? -1 : 1;
			}

			if (rare != other.rare)
			{
				return (-rare) + other.rare;
			}

			if (isArtefact != other.isArtefact)
			{
				return isArtefact ? -1 : 1;
			}

			return sid.CompareTo(other.sid);
		}

		public virtual string GetHeader()
		{
			return string.Format(LocKit.Get("itemHeader").text, LocKit.Get(sid).text, LocKit.Get("rare" + rare).text);
		}

		public virtual string GetDump()
		{
			return sid + "/" + rare;
		}

		public static string GetDescription(string sid)
		{
			string res = string.Empty;

			ArtefactsUpgradesConfig config = Configs.GetArtefactIncreaseConfig(sid);
			if (config != null)
			{
				foreach (ArtefactsUpgradesConfig.UpdateInfo info in config.data)
				{
					res = string.Format(LocKit.Get("artefactCraftDesc").text, LocKit.Get(info.sid).text);
				}
			}

			return res;
		}

		/// <summary>
		/// Concatenates the perk descriptions. For artefacts it then prepends one bonus line per
		/// upgrade entry, indexing count by rare - 1, so a rarity-2 artefact shows count[1].
		/// </summary>
		public virtual string GetDescrition()
		{
			string res = string.Empty;
			if (perks != null)
			{
				for (int j = 0; j < perks.Length; j++)
				{
					res += perks[j].GenDescriotion();
				}
			}
			
			if (isArtefact)
			{
				ArtefactsUpgradesConfig c = Configs.GetArtefactIncreaseConfig(sid);
				foreach (ArtefactsUpgradesConfig.UpdateInfo info in c.data)
				{
					res = string.Format("+{0} {1}\n---\n{2}", info.count[rare-1], LocKit.Get(info.sid).text, res);
				}
			}
			
			return res;
		}
	}
}
