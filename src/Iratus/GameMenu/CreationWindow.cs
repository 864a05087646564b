/*
 * Crafts allied units from blueprint recipes. Init loads the creation blueprints and caches scene
 * objects. UpdateWindowByBlueprint sets currentActiveRecipe, which SetItem, CanCreate, Create,
 * AutoBuild and SetInventoryFilter all read, so it must run before them. Selecting a blueprint
 * also loads that unit's configs once into a cache and fills the stat window. Create checks the
 * recipe against a whitelist and the placed items; if the allies controller has room, it logs the
 * craft and plays the appear animation that adds the unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvador;

namespace Iratus.GameMenu
{
    public class CreationWindow : ICraftWindow
    {
        private List<Blueprint> blueprints;
        private Blueprint currentActiveRecipe;

        private StatWindow unitCreationStatWindow;
        /// <summary>
        /// Cache keyed by unit sid. Each entry holds the balance config at index 0 and the system
        /// config at index 1, the order UpdateWindowByBlueprint relies on when casting.
        /// </summary>
        private Dictionary<string, object[]> configs;
        private UnitAppearScript unitAppear;
        private AlliesMenuController alliesController;

        /// <summary>
        /// Only recipes whose sid is listed here can be filled or crafted; SetItem and Create both
        /// return false for any other sid.
        /// </summary>
        private static string[] WHILELIST = {
            "brideOfIratus" ,
            "zombie", 
            "darkKnight", 
            "skeleton" 
        };

        public void Init (BlueprintsWindows windows, CraftWindowController controller)
        {
            configs = new Dictionary<string, object[]> ();
            blueprints = JSONLoader.LoadBlueprints (CraftWindowController.Group.Creation);
            unitCreationStatWindow = windows.unitStatsWindow;

            unitCreationStatWindow.gameObject.SetActive (true);
            windows.alchemyWindow.Hide ();
            windows.blueprintsLeftMenu.gameObject.SetActive (true);

            unitAppear = UnityEngine.Object.FindObjectOfType<UnitAppearScript> ();
            alliesController = UnityEngine.Object.FindObjectOfType<AlliesMenuController> ();

            controller.ShowBlueprints ();
            controller.unitDesc.SetActive (true);
        }

        /// <summary>
        /// Loads a sid's two configs only on the first request and returns the cached array
        /// afterwards; an empty sid yields null.
        /// </summary>
        private object[] GetConfig (string sid)
        {
            if(sid == string.Empty)
            {
                return null;
            }

            object[] config;

            if (configs.TryGetValue (sid, out config))
            {
                return config;
            }

            config = new object[] {
                JSONLoader.LoadMonsterBalance (sid),
                JSONLoader.LoadMonsterSystem (sid)
            };

            configs.Add (sid, config);

            return config;
        }

        public void SetBlueprints (UnitInScroll[] units)
        {
            int i = 0;

            foreach (var unit in units)
            {
                // Slots beyond the blueprint list, or for non-craftable blueprints, get the
                // placeholder form using the first blueprint's sprite.
                if (blueprints.Count > i && blueprints[i].isCraftable)
                {
                    unit.SetTarget (
                        SpritesLoader.LoadAllyBlueprintSprite (blueprints [i].sid),
                        false, null, "", "", true);
                }
                else
                {
                    unit.SetPlace(SpritesLoader.LoadAllyBlueprintSprite (blueprints[0].sid));
                }

                i++;
            }
        }

        public void UpdateWindowByBlueprint (int blueprintIndex, ItemCell[] cells)
        {
            currentActiveRecipe = blueprints [blueprintIndex];

            int i = 0;

            var config = GetConfig (currentActiveRecipe.sid);

            // The system config supplies the ability icons, which are shown alongside the unit's
            // balance stats.
            var system = config [1] as UnitCSystem;

            var abilityTroops = new List<UnityEngine.Sprite> ();

            foreach(var ability in system.abilities)
            {
                abilityTroops.Add (SpritesLoader.LoadAbilityIcon (ability.icon));
            }

            foreach (var cell in cells)
            {
                // One cell per recipe ingredient, in recipe order; any extra cells are hidden.
                if (currentActiveRecipe.items.Length > i)
                {
                    cell.SetTarget (SpritesLoader.LoadRareBG("1"),
                        SpritesLoader.LoadRecipeInventoryElem (currentActiveRecipe.items[i]),
                        SpritesLoader.LoadInventoryElem (currentActiveRecipe.items[i]));
                }
                else
                {
                    cell.Hide ();
                }

                i++;
            }

            unitCreationStatWindow.SetUnit (config[0] as UnitCBalance, abilityTroops, unitAppear);
        }

        public bool Create (Item[] items)
        {
            if (!Array.Exists (WHILELIST, u => u == currentActiveRecipe.sid))
            {
                return false;
            }

            if (!CanCreate (items))
            {
                return false;
            }

            UIUnit newUnit = new UIUnit (currentActiveRecipe.sid);

            // Copies the first four placed items onto the new unit by slot index, so items must
            // hold at least four entries or indexing throws.
            for (int i = 0; i < 4; ++i)
            {
                newUnit.SetItem (items [i], i);
            }

            // The ally limit is checked after the unit object is built. When there is no room,
            // nothing is logged or animated and false is returned.
            bool canCreate = alliesController.CanAddAlly();

            if (canCreate)
            {
                ALog.CraftMinionLog (newUnit.sid);

				UnitCSystem system = Configs.UnitSystem (newUnit.sid);
				GameStatistic.Instance().UpdateGameProgressInfo();
				GameStatistic.Instance().SendMinionsCraft(system.statisticId);

                SoundManager.PlaySet (null, ISoundGiver.me.GetSound ("craft_monster"));
                SoundManager.PlaySet (null, ISoundGiver.me.GetSound ("Creating_" + currentActiveRecipe.sid));
                // The ally is added from the animation callback at the appear effect's position,
                // so it joins only when the animation calls back.
                unitAppear.StartAnimation (() => alliesController.AddAllyWithAnim (newUnit, unitAppear.parts.transform.position));
            }

            return canCreate;
        }

        public void FadeIn () { }

        public bool SetItem (Item item, Item[] items, ItemCell[] recipeItems)
        {
            if (item == null)
            {
                return false;
            }

            if (!Array.Exists (WHILELIST, u => u == currentActiveRecipe.sid))
            {
                return false;
            }

            // Indices of matching recipe slots that are already taken, kept for the upgrade pass
            // below.
            List<int> addedItems = new List<int> ();

            // First pass: place the item in the first empty slot whose recipe entry matches its
            // sid.
            for (int i = 0; i < currentActiveRecipe.items.Length; i++)
            {
                if (currentActiveRecipe.items [i] == item.sid)
                {
                    if(items[i] == null)
                    {
                        recipeItems [i].SetChoosen (SpritesLoader.LoadRareBG (item.rare.ToString ()), item);
                        return true;
                    }
                    else
                    {
                        addedItems.Add (i);
                    }
                }
            }

            // Second pass: if every matching slot is taken, replace the first one holding a lower
            // rarity. For example, a rarity-1 item is replaced by a rarity-3 one; equal or higher
            // rarities are left alone and false is returned.
            foreach (var index in addedItems)
            {
                if (items [index].rare < item.rare)
                {
                    recipeItems [index].SetChoosen (SpritesLoader.LoadRareBG (item.rare.ToString ()), item);
                    return true;
                }
            }

            return false;
        }

        public bool IsAvalaible()
        {
            return true;
        }

        /// <summary>
        /// Matches each recipe entry to a distinct placed item with that sid, removing each match
        /// so one item cannot cover two entries. A recipe needing two items of the same sid
        /// therefore fails with only one placed. Slot positions do not matter.
        /// </summary>
        public bool CanCreate (Item[] items)
        {
            List<Item> itemsList = items.ToList ();
            
            foreach(var item in currentActiveRecipe.items)
            {
                int index = itemsList.FindIndex (mi => mi != null && mi.sid == item);

                if (index == -1)
                {
                    return false;
                }

                itemsList.RemoveAt (index);
            }

            return true;
        }

        public List<Item> AutoBuild (Inventory inventory, ItemCell[] recipeItems)
        {
            List<Item> usedItems = new List<Item> ();

            // Only empty cells within the recipe length are filled. For each, the highest-rarity
            // inventory item of the needed sid that has not already been chosen is picked.
            for(int i = 0; i < recipeItems.Length && i < currentActiveRecipe.items.Length; i++)
            {
                if(recipeItems[i].item != null)
                {
                    continue;
                }

                var available = inventory.Where (it => it.sid == currentActiveRecipe.items [i]).ToList();

                available.Sort ((it1, it2) => -it1.rare + it2.rare); // desc

                if(available.Count() == 0)
                {
                    continue;
                }

                var item = available.FirstOrDefault (it => !usedItems.Contains (it));

                usedItems.Add (item);
            }

            return usedItems;
        }

        public void SetInventoryFilter (Inventory inventory)
        {
            // Reads currentActiveRecipe, so this must run after a blueprint has been selected.
            inventory.SetRecipeFilter (true, currentActiveRecipe.items.ToList ());
        }

        public void SelectActiveBlueprints(UnitInScroll[] windows, List<Item> items)
        {
            int i = 0;

            foreach (var window in windows)
            {
                if (blueprints.Count > i && blueprints[i].isCraftable)
                {
                    // Craftability of each listed blueprint is decided from the given items;
                    // missing or non-craftable blueprints are left unchanged.
                    window.SetCraftable (CheckForAvalaibleRecipe.CanCraftMinion (blueprints[i], items));
                }

                i++;
            }
        }
    }
}
