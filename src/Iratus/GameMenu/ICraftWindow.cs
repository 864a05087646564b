using System.Collections.Generic;
using Garvador;

namespace Iratus.GameMenu
{
    /// <summary>
    /// One recipe group of the alchemy screen, driven by CraftWindowController.
    /// </summary>
    public interface ICraftWindow
    {
        void Init(BlueprintsWindows additionalWindows, CraftWindowController controller);

        void SetBlueprints(UnitInScroll[] items);

        void UpdateWindowByBlueprint(int blueprintIndex, ItemCell[] cells);

        void SetInventoryFilter(Inventory inventory);

        /// <summary>
        /// Puts item into the recipe cells; false when the window refuses it.
        /// </summary>
        bool SetItem(Item item, Item[] items, ItemCell[] recipeItems);

        bool IsAvalaible();

        bool CanCreate(Item[] items);

        bool Create(Item[] items);

        /// <summary>
        /// Items to move from the inventory to fill the recipe; null when nothing can be filled.
        /// </summary>
        List<Item> AutoBuild(Inventory inventory, ItemCell[] recipeItems);

        void SelectActiveBlueprints(UnitInScroll[] windows, List<Item> items);
    }
}
