/*
 * Registers the sounds used on the room screen. Init first pushes this giver onto _me, then adds
 * named UI sound entries, each routed to a mixer group, and voice-line entries filed under
 * path-like categories. The entry names are plain strings that callers look up later, as ItemCell
 * does when it passes "ui_slot_fill" to GetSound, so a rename here must match the callers'
 * literals.
 */
using UnityEngine;

namespace Garvador
{
	public class ItarusRoomSounds : ISoundGiver
	{
		protected override void Init()
		{
			// The push comes before any AddEntry, so this giver is already on _me while its
			// entries are being added.
			_me.Push(this);
			// Each AddEntry takes a name, a number and a mixer group; only the click, slot-fill
			// and fill sounds go to UISounds, and every other entry goes to OtherSounds.
			AddEntry("ui_button_click_generic", 0, Sound.MixerGroup.UISounds);
			AddEntry("ui_bring_up_menu", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_slot_fill", 0, Sound.MixerGroup.UISounds);
			AddEntry("ui_popup_close", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_slide_information", 0, Sound.MixerGroup.OtherSounds);
			// This is the only entry here whose number is -1 instead of 0.
			AddEntry("ui_open_inventory", -1, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_open_equip", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_open_abil", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_open_alchemy", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_portal_activate", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_open_portal", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_select_map", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("ui_fill", 0, Sound.MixerGroup.UISounds);
			AddEntry("craft_monster", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("iratus_new_ability", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("craft_transmutation", 0, Sound.MixerGroup.OtherSounds);
			AddEntry("map_chose_cell", 0, Sound.MixerGroup.OtherSounds);
			// Voice entries take a name, a category path and 0; these twelve crafting lines share
			// one category.
			AddVoiceEntry("Creating_banshee", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_boneGolem", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_brideOfIratus", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_darkKnight", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_ghoul", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_lich", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_lostSoul", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_mummy", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_shade", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_skeleton", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_headHunter", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			AddVoiceEntry("Creating_zombie", "Room Iratus Voice Lines/UNDEAD CRAFTING", 0);
			// The remaining voice lines are split by screen category: alchemy table, map, item
			// panel and skill panel, with main room idling also filed under the skill panel.
			AddVoiceEntry("Idling on the alchemy table", "ALCHEMY TABLE", 0);
			AddVoiceEntry("Using the alchemy table", "ALCHEMY TABLE", 0);
			AddVoiceEntry("Picking up resources", "IRATUS MAP", 0);
			AddVoiceEntry("Equipping an item", "ITEM PANEL", 0);
			AddVoiceEntry("Idling on the Item Panel", "ITEM PANEL", 0);
			AddVoiceEntry("Idling on Main Room Screen", "SKILL PANEL", 0);
			AddVoiceEntry("Idling on the Skill Panel", "SKILL PANEL", 0);
			AddVoiceEntry("Learning a Skill", "SKILL PANEL", 0);
		}
	}
}
