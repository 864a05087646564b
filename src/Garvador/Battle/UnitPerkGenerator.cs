/*
 * Builds weighted pools of convention–action pairs for random perk drops and creates new UnitPerk
 * instances from them. A lazily created singleton pairs every convention with every action it
 * allows and scores each pair. It then sorts each pair into a banned, green, blue or epic list
 * using thresholds from dropConfig. The three allowed lists are flattened into arrays where each
 * pair appears as many times as its chance. Generate picks one entry uniformly for the requested
 * rarity and returns a perk holding only the two sids. DebugGenerationToFile writes a separate
 * report with fixed thresholds.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Garvador.System;

namespace Garvador.Battle
{
	public class UnitPerkGenerator
	{
		/// <summary>
		/// Set by the constructor and read by the static Generate.
		/// </summary>
		private static UnitPerkGenerator me;

		/// <summary>
		/// One candidate pair. chance is copied from the convention and is the pair's weight in the
		/// pools.
		/// </summary>
		class PerkGenParam
		{
			// config
			public PerkConvetionCfg conv;
			public PerkActionCfg action;

			// calc
			public int chance = 1;

			public PerkGenParam( PerkConvetionCfg _conv, PerkActionCfg _action )
			{
				conv = _conv;
				action = _action;
				chance = _conv.chance;
			}
		}

		/// <summary>
		/// Each pool holds every pair repeated chance times, so a uniform pick is a weighted one:
		/// chances 1 and 3 give odds of 1/4 and 3/4.
		/// </summary>
		PerkGenParam[] genArrayGreen;
		PerkGenParam[] genArrayBlue;
		PerkGenParam[] genArrayEpic;


		/// <summary>
		/// The banned lists are used only by the dump.
		/// </summary>
		List<PerkGenParam> listBannedTresh = new List<PerkGenParam>();
		List<PerkGenParam> listBannedOp = new List<PerkGenParam>();
		List<PerkGenParam> listBannedCombination = new List<PerkGenParam>();
		List<PerkGenParam> listGreen = new List<PerkGenParam>();
		List<PerkGenParam> listBlue = new List<PerkGenParam>();
		List<PerkGenParam> listEpic = new List<PerkGenParam>();

		/// <summary>
		/// Builds the lists and pools without writing the dump.
		/// </summary>
		private UnitPerkGenerator()
		{
			me = this;

			MakeListes( false );
		}

		public static UnitPerkGenerator Instance()
		{
			if ( me == null )
			{
				me = new UnitPerkGenerator();
			}
			return me;
		}

		/// <summary>
		/// Classification order: a pair whose convention is in the action's banConv is banned
		/// first. Then come trash below banTrash and op above banOp. The rest go to epic above
		/// blueMax, blue above greenMax, and green otherwise. Example with greenMax 4 and blueMax
		/// 5: qualities 2 and 1.5 with multiplier 1.2 give 4.2, so the pair is blue.
		/// </summary>
		void MakeListes( bool _debugDump )
		{
			List<PerkConvetionCfg> conventions = Configs.Instance().listPerksConvention;
			List<PerkActionCfg> actions = Configs.Instance().listPerksAction;

			DropConfig dropConf = Configs.Instance().dropConfig;
			foreach ( PerkConvetionCfg conv in conventions )
			{
				foreach ( PerkActionCfg act in actions )
				{
					// A null actionTypes accepts every action; otherwise the action's type must be
					// listed.
					if ( conv.actionTypes != null )
					{
						if ( Array.IndexOf( conv.actionTypes, act.type ) < 0 )
						{
							continue;
						}
					}

					float totalQ = conv.qMultipler * ( conv.quality + act.quality );

					PerkGenParam param = new PerkGenParam( conv, act );

					if ( act.banConv != null )
					{
						if ( Array.IndexOf( act.banConv, conv.sid ) >= 0 )
						{
							listBannedCombination.Add( param );
							continue;
						}
					}

					if ( totalQ < dropConf.banTrash )
					{
						listBannedTresh.Add( param );
						continue;
					}

					if ( totalQ > dropConf.banOp )
					{
						listBannedOp.Add( param );
						continue;
					}

					if ( totalQ > dropConf.blueMax )
					{
						listEpic.Add( param );
					}
					else if ( totalQ > dropConf.greenMax )
					{
						listBlue.Add( param );
					}
					else
					{
						listGreen.Add( param );
					}
				}
			}

			List<PerkGenParam> genArrayPool = new List<PerkGenParam>();
			// Capacity is only a preallocation guess of ten copies per pair; the list still grows
			// if the chances are larger.
			genArrayPool.Capacity = listGreen.Count * 10;
			foreach ( PerkGenParam p in listGreen )
			{
				// A chance of zero or less adds no copies, so that pair can never drop.
				for ( int i = 0; i < p.chance; i++ )
				{
					genArrayPool.Add( p );
				}
			}
			genArrayGreen = genArrayPool.ToArray();
			// Clear must come before the next Capacity assignment, because setting Capacity below
			// Count throws.
			genArrayPool.Clear();

			genArrayPool.Capacity = listBlue.Count * 10;
			foreach ( PerkGenParam p in listBlue )
			{
				for ( int i = 0; i < p.chance; i++ )
				{
					genArrayPool.Add( p );
				}
			}
			genArrayBlue = genArrayPool.ToArray();
			genArrayPool.Clear();

			genArrayPool.Capacity = listEpic.Count * 10;
			foreach ( PerkGenParam p in listEpic )
			{
				for ( int i = 0; i < p.chance; i++ )
				{
					genArrayPool.Add( p );
				}
			}
			genArrayEpic = genArrayPool.ToArray();
			genArrayPool.Clear();

			if ( _debugDump )
			{
				// Written one level above the data folder. count runs on across sections, so every
				// index in the file is unique.
				using ( StreamWriter file = new StreamWriter( Application.dataPath + "/../PartGeneratorDump.txt", false ) )
				{
					file.WriteLine( "Green: " + listGreen.Count );
					file.WriteLine( "Blue: " + listBlue.Count );
					file.WriteLine( "Epic: " + listEpic.Count );
					file.WriteLine( "Banned Tresh: " + listBannedTresh.Count );
					file.WriteLine( "Banned Op: " + listBannedOp.Count );
					file.WriteLine( "Banned Combination: " + listBannedCombination.Count );
					int count = 0;

					file.WriteLine( "\n---------------------------------------------------------------------------------------------------" );
					foreach ( PerkGenParam p in listGreen )
					{
						file.WriteLine( "[GREEN " + count + "]  " + ( ( p.conv.quality + p.action.quality ) * p.conv.qMultipler ) + "  (" + p.conv.quality + "+" + p.action.quality + ")*" + p.conv.qMultipler + "   " + LocKit.Get( p.conv.desc ).text
							+ " " + LocKit.Get( p.action.desc ).text );
						count++;
					}

					file.WriteLine( "\n---------------------------------------------------------------------------------------------------" );
					foreach ( PerkGenParam p in listBlue )
					{
						file.WriteLine( "[BLUE " + count + "]  " + ( ( p.conv.quality + p.action.quality ) * p.conv.qMultipler ) + "  (" + p.conv.quality + "+" + p.action.quality + ")*" + p.conv.qMultipler + "   " + LocKit.Get( p.conv.desc ).text
							+ " " + LocKit.Get( p.action.desc ).text );
						count++;
					}

					file.WriteLine( "\n---------------------------------------------------------------------------------------------------" );
					foreach ( PerkGenParam p in listEpic )
					{
						file.WriteLine( "[EPIC " + count + "]  " + ( ( p.conv.quality + p.action.quality ) * p.conv.qMultipler ) + "  (" + p.conv.quality + "+" + p.action.quality + ")*" + p.conv.qMultipler + "   " + LocKit.Get( p.conv.desc ).text
							+ " " + LocKit.Get( p.action.desc ).text );
						count++;
					}

					file.WriteLine( "\n---------------------------------------------------------------------------------------------------" );
					foreach ( PerkGenParam p in listBannedTresh )
					{
						file.WriteLine( "[BANNED_TRASH " + count + "]  " + ( ( p.conv.quality + p.action.quality ) * p.conv.qMultipler ) + "  (" + p.conv.quality + "+" + p.action.quality + ")*" + p.conv.qMultipler + "   " + LocKit.Get( p.conv.desc ).text
							+ " " + LocKit.Get( p.action.desc ).text );
						count++;
					}

					file.WriteLine( "\n---------------------------------------------------------------------------------------------------" );
					foreach ( PerkGenParam p in listBannedOp )
					{
						file.WriteLine( "[BANNED_OP " + count + "]  " + ( ( p.conv.quality + p.action.quality ) * p.conv.qMultipler ) + "  (" + p.conv.quality + "+" + p.action.quality + ")*" + p.conv.qMultipler + "   " + LocKit.Get( p.conv.desc ).text
							+ " " + LocKit.Get( p.action.desc ).text );
						count++;
					}

					file.WriteLine( "\n---------------------------------------------------------------------------------------------------" );
					foreach ( PerkGenParam p in listBannedCombination )
					{
						file.WriteLine( "[BANNED_COMB " + count + "]  " + ( ( p.conv.quality + p.action.quality ) * p.conv.qMultipler ) + "  (" + p.conv.quality + "+" + p.action.quality + ")*" + p.conv.qMultipler + "   " + LocKit.Get( p.conv.desc ).text
							+ " " + LocKit.Get( p.action.desc ).text );
						count++;
					}

					file.Close();
				}
			}
		}

		/// <summary>
		/// _rare 3 picks blue, 4 picks epic and any other value picks green. The chosen pool must
		/// not be empty, because reading index 0 of an empty array throws. The returned perk has
		/// one action and needs Init before use.
		/// </summary>
		public static UnitPerk Generate( int _rare )
		{
			Instance();

			UnitPerk randPerk = new UnitPerk();
			PerkGenParam[] selectedArray = me.genArrayGreen;
			switch ( _rare )
			{
				case 3:
					selectedArray = me.genArrayBlue;
					break;
				case 4:
					selectedArray = me.genArrayEpic;
					break;
			}
			int iArray = UnityEngine.Random.Range( 0, selectedArray.Length );
			PerkGenParam param = selectedArray[iArray];
			randPerk.convetion = param.conv.sid;
			randPerk.actions = new string[1];
			randPerk.actions[0] = param.action.sid;

			return randPerk;
		}

		/// <summary>
		/// Standalone report that uses fixed bounds instead of dropConfig: banned at 1.5 or below
		/// and above 6, epic above 5, blue above 4. It ignores banConv and chance. Example: 4.5
		/// counts as blue and 1.5 as banned.
		/// </summary>
		public static void DebugGenerationToFile()
		{
			List<PerkConvetionCfg> conventions = Configs.Instance().listPerksConvention;
			List<PerkActionCfg> actions = Configs.Instance().listPerksAction;
			int count = 0;
			using ( StreamWriter file = new StreamWriter( Application.dataPath + "/../../abilityDump.txt", false ) )
			{
				int bannedCount = 0;
				int greenCount = 0;
				int blueCount = 0;
				int epicCount = 0;
				foreach ( PerkConvetionCfg conv in conventions )
				{
					file.WriteLine( LocKit.Get( conv.desc ).text + "\nQuality: " + conv.quality );
					foreach ( PerkActionCfg act in actions )
					{
						if ( conv.actionTypes != null )
						{
							if ( Array.IndexOf( conv.actionTypes, act.type ) < 0 )
							{
								continue;
							}
						}

						float totalQ = conv.qMultipler * ( conv.quality + act.quality );
						if ( totalQ <= 1.5f || totalQ > 6f )
						{
							bannedCount++;
							continue;
						}

						file.WriteLine( "[" + count + "]  quality: " + totalQ + " (" + conv.quality + "+" + act.quality + ") * " + conv.qMultipler + " " + LocKit.Get( conv.desc ).text + " " + LocKit.Get( act.desc ).text );
						count++;

						if ( totalQ > 5f )
						{
							epicCount++;
						}
						else if ( totalQ > 4f )
						{
							blueCount++;
						}
						else
						{
							greenCount++;
						}
					}
					file.WriteLine( "-------------------------------------------------------------------------------------------------" );
				}
				file.WriteLine( "Banned: " + bannedCount );
				file.WriteLine( "Green: " + greenCount );
				file.WriteLine( "Blue: " + blueCount );
				file.WriteLine( "Epic: " + epicCount );
			}
			Debug.Log( "DebugGenerationToFile " + count + " perks" );
		}
	}
}
