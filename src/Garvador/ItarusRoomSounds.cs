using UnityEngine;

namespace Garvador
{
	/// <summary>
	/// Registers the room's interface sounds and voice lines with the ISoundGiver base. The names
	/// are lookup keys: ItemCell fetches "ui_slot_fill" by this exact string, so renaming an entry
	/// breaks every lookup that uses it.
	/// </summary>
	public class ItarusRoomSounds : ISoundGiver
	{
		protected override void Init()
		{
			// The instance is pushed onto _me before any entry is added, so the registration below
			// is attached to this giver.
			_me.Push(this);
			string text = "ui_button_click_generic";
			int num = 0;
			// Click, slot-fill and fill sounds go to the UISounds mixer group. The menu, panel,
			// crafting and map sounds go to OtherSounds, so each set follows its own group's
			// volume.
			Sound.MixerGroup uisounds = Sound.MixerGroup.UISounds;
			base.AddEntry(text, num, uisounds);
			string text2 = "ui_bring_up_menu";
			int num2 = 0;
			Sound.MixerGroup uisounds2 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text2, num2, uisounds2);
			string text3 = "ui_slot_fill";
			int num3 = 0;
			Sound.MixerGroup uisounds3 = Sound.MixerGroup.UISounds;
			base.AddEntry(text3, num3, uisounds3);
			string text4 = "ui_popup_close";
			int num4 = 0;
			Sound.MixerGroup uisounds4 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text4, num4, uisounds4);
			string text5 = "ui_slide_information";
			int num5 = 0;
			Sound.MixerGroup uisounds5 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text5, num5, uisounds5);
			string text6 = "ui_open_inventory";
			// This is the only entry registered with -1 instead of 0. Keep that value if the entry
			// is moved or copied.
			int num6 = -1;
			Sound.MixerGroup uisounds6 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text6, num6, uisounds6);
			string text7 = "ui_open_equip";
			int num7 = 0;
			Sound.MixerGroup uisounds7 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text7, num7, uisounds7);
			string text8 = "ui_open_abil";
			int num8 = 0;
			Sound.MixerGroup uisounds8 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text8, num8, uisounds8);
			string text9 = "ui_open_alchemy";
			int num9 = 0;
			Sound.MixerGroup uisounds9 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text9, num9, uisounds9);
			string text10 = "ui_portal_activate";
			int num10 = 0;
			Sound.MixerGroup uisounds10 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text10, num10, uisounds10);
			string text11 = "ui_open_portal";
			int num11 = 0;
			Sound.MixerGroup uisounds11 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text11, num11, uisounds11);
			string text12 = "ui_select_map";
			int num12 = 0;
			Sound.MixerGroup uisounds12 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text12, num12, uisounds12);
			string text13 = "ui_fill";
			int num13 = 0;
			Sound.MixerGroup uisounds13 = Sound.MixerGroup.UISounds;
			base.AddEntry(text13, num13, uisounds13);
			string text14 = "craft_monster";
			int num14 = 0;
			Sound.MixerGroup uisounds14 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text14, num14, uisounds14);
			string text15 = "iratus_new_ability";
			int num15 = 0;
			Sound.MixerGroup uisounds15 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text15, num15, uisounds15);
			string text16 = "craft_transmutation";
			int num16 = 0;
			Sound.MixerGroup uisounds16 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text16, num16, uisounds16);
			string text17 = "map_chose_cell";
			int num17 = 0;
			Sound.MixerGroup uisounds17 = Sound.MixerGroup.OtherSounds;
			base.AddEntry(text17, num17, uisounds17);
			// Voice lines are added by event name plus a folder path. All the undead-crafting
			// lines share a single path, so renaming that folder means changing all of these
			// entries.
			string eventName = "Creating_banshee";
			string path = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num18 = 0;
			base.AddVoiceEntry(eventName, path, num18);
			string eventName2 = "Creating_boneGolem";
			string path2 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num19 = 0;
			base.AddVoiceEntry(eventName2, path2, num19);
			string eventName3 = "Creating_brideOfIratus";
			string path3 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num20 = 0;
			base.AddVoiceEntry(eventName3, path3, num20);
			string eventName4 = "Creating_darkKnight";
			string path4 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num21 = 0;
			base.AddVoiceEntry(eventName4, path4, num21);
			string eventName5 = "Creating_ghoul";
			string path5 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num22 = 0;
			base.AddVoiceEntry(eventName5, path5, num22);
			string eventName6 = "Creating_lich";
			string path6 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num23 = 0;
			base.AddVoiceEntry(eventName6, path6, num23);
			string eventName7 = "Creating_lostSoul";
			string path7 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num24 = 0;
			base.AddVoiceEntry(eventName7, path7, num24);
			string eventName8 = "Creating_mummy";
			string path8 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num25 = 0;
			base.AddVoiceEntry(eventName8, path8, num25);
			string eventName9 = "Creating_shade";
			string path9 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num26 = 0;
			base.AddVoiceEntry(eventName9, path9, num26);
			string eventName10 = "Creating_skeleton";
			string path10 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num27 = 0;
			base.AddVoiceEntry(eventName10, path10, num27);
			string eventName11 = "Creating_headHunter";
			string path11 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num28 = 0;
			base.AddVoiceEntry(eventName11, path11, num28);
			string eventName12 = "Creating_zombie";
			string path12 = "Room Iratus Voice Lines/UNDEAD CRAFTING";
			int num29 = 0;
			base.AddVoiceEntry(eventName12, path12, num29);
			// The remaining voice lines are grouped by the panel path they belong to: alchemy
			// table, map, item panel and skill panel.
			string eventName13 = "Idling on the alchemy table";
			string path13 = "ALCHEMY TABLE";
			int num30 = 0;
			base.AddVoiceEntry(eventName13, path13, num30);
			string eventName14 = "Using the alchemy table";
			string path14 = "ALCHEMY TABLE";
			int num31 = 0;
			base.AddVoiceEntry(eventName14, path14, num31);
			string eventName15 = "Picking up resources";
			string path15 = "IRATUS MAP";
			int num32 = 0;
			base.AddVoiceEntry(eventName15, path15, num32);
			string eventName16 = "Equipping an item";
			string path16 = "ITEM PANEL";
			int num33 = 0;
			base.AddVoiceEntry(eventName16, path16, num33);
			string eventName17 = "Idling on the Item Panel";
			string path17 = "ITEM PANEL";
			int num34 = 0;
			base.AddVoiceEntry(eventName17, path17, num34);
			string eventName18 = "Idling on Main Room Screen";
			string path18 = "SKILL PANEL";
			int num35 = 0;
			base.AddVoiceEntry(eventName18, path18, num35);
			string eventName19 = "Idling on the Skill Panel";
			string path19 = "SKILL PANEL";
			int num36 = 0;
			base.AddVoiceEntry(eventName19, path19, num36);
			string eventName20 = "Learning a Skill";
			string path20 = "SKILL PANEL";
			int num37 = 0;
			base.AddVoiceEntry(eventName20, path20, num37);
		}
	}
}
