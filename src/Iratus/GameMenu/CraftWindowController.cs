/*
 * Runs the alchemy crafting screen. Init creates the blueprint buttons and ingredient cells once,
 * and ChangeGroup swaps in the ICraftWindow for a group, which fills the blueprint list and cells.
 * Items move between inventoryData and the recipe cells, and each change refreshes the create
 * button, labelled Craft when the window's CanCreate accepts the current items and Fill otherwise.
 * Create either crafts, consuming the cell items, or asks the window for an auto-build sequence
 * and feeds it to the inventory one animated drag at a time. Switching groups, picking a blueprint
 * and disabling the object all return cell items to the inventory first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Garvador;
using Garvador.System;
using static Iratus.GameMenu.CraftWindowController;

namespace Iratus.GameMenu
{
    public class CraftWindowController : MonoBehaviour
    {
        private BlueprintsWindows windows;
        public Inventory inventoryData;
        public enum Group {Creation, Transmutation, Distillation, Calcination, Extraction, None}
        public Group currentGroup { get; private set; }
        private ICraftWindow currentWindow;
        private UnitInScroll[] unitsInScroll;
        public ItemCell[] recipeItems { get; private set; }

        public UnitInScroll leftScrollPrefab;

        public ItemCell ingridientPrefab;

        /// <summary>
        /// Rebuilt on each read from the cells in order, with null for an empty cell, so positions
        /// match recipeItems.
        /// </summary>
        private Item[] choosenItems => recipeItems.Select((cell) =>  cell.item).ToArray();

        public Animator blueprintsAnim;
        [Space]
        public GameObject createButton;
        [Space]
        public int changeWindowAnimationLength;
        private bool b_blueprintsWindowShown;
        public int blueprintCapacity;
        public int ingridientCapacity;

        [Space]
        public Text windowName;
        public GameObject unitDesc;

        public DragAndDropController controller;
        /// <summary>
        /// True while the drag controller is animating; TrySetItem and Create refuse to act during
        /// it.
        /// </summary>
        private bool b_animationStarted => controller.nowDrag;

        /// <summary>
        /// Must run before any other call: the cells, buttons and controller reference used later
        /// are set up here.
        /// </summary>
        public void Init(BlueprintsWindows windows)
        {
            currentGroup = Group.None;
            this.windows = windows;
            controller = DragAndDropController.Instance;
            SetUpBlueprintView();
            SetupRecipeView();
        }

        private void SetupRecipeView()
        {
            List<ItemCell> ingridients = new List<ItemCell>();
            for (int i = 0; i < ingridientCapacity; i++)
            {
                ItemCell newIngridient = Instantiate(ingridientPrefab, windows.recipeMenu);
                // A cell hands an item back to the inventory through this callback, and each state
                // change relabels the create button.
                newIngridient.Init(delegate (Item item) { inventoryData.AddItem(item); });
                newIngridient.onChangeState += CheckForButton;
                ingridients.Add(newIngridient);

            }
            recipeItems = ingridients.ToArray();
        }

        private  void SetUpBlueprintView()
        {
            List<UnitInScroll> unitsInScroll = new List<UnitInScroll>();
            for (int i = 0; i < blueprintCapacity; i++)
            {
                // Each listener captures its own copy of the index; capturing the loop variable
                // would share one variable across all listeners.
                int currentCount = i;
                UnitInScroll unitInScroll = Instantiate(leftScrollPrefab, windows.blueprintsLeftMenu);
                unitInScroll.button.onClick.AddListener(delegate { UpdateByBlueprint(currentCount); });
                unitsInScroll.Add(unitInScroll);
            }
            this.unitsInScroll = unitsInScroll.ToArray();
            windows.activeElement.SetAsLastSibling();
        }

        /// <summary>
        /// Returns current cell items to the inventory before the window loads the blueprint's
        /// recipe, then filters the inventory and moves the highlight under the clicked entry.
        /// Relies on currentWindow set by ChangeGroup.
        /// </summary>
        private void UpdateByBlueprint(int index)
        {
            ResetChoosenItems(true);
            currentWindow.UpdateWindowByBlueprint(index, recipeItems);
            currentWindow.SetInventoryFilter(inventoryData);
            UpdateActiveBlueprintElement(windows.blueprintsLeftMenu.GetChild(index));
        }

        /// <summary>
        /// Returns false while an animation runs or with no window open; otherwise the window
        /// decides whether the item takes a cell.
        /// </summary>
        public bool TrySetItem(Item item)
        {
            if (b_animationStarted)
            {
                return false;
            }
            if (currentWindow == null)
                return false;
            bool dropped = currentWindow.SetItem(item, choosenItems, recipeItems);
            CheckForButton();
            return dropped;
        }

        /// <summary>
        /// Cell items go back to the inventory before the group is checked, so an unavailable,
        /// unforced group returns with the previous window kept but its cells emptied.
        /// </summary>
        public void ChangeGroup(Group group, bool force = false)
        {
            createButton.gameObject.SetActive(true);
            ResetChoosenItems(true);
            ICraftWindow window = null;
            switch (@group)
            {
                case Group.Creation:
                    {
                        window = new CreationWindow();
                        break;
                    }
                case Group.Distillation:
                    {
                        window = new Distillation();
                        break;
                    }
                case Group.Transmutation:
                    {
                        window = new Transmutation();
                        break;
                    }
                case Group.Calcination:
                    {
                        window = new Calcination();
                        break;
                    }
                case Group.Extraction:
                    {
                        window = new Extraction();
                        break;
                    }
            }
            if (!window.IsAvalaible() && !force)
                return;

            // The title key is the lowercased group name plus "_name": Group.Distillation reads
            // "distillation_name".
            windowName.text = LocKit.Get(group.ToString().ToLower() + "_name", false).text;
            window.Init(windows, this);
            currentWindow = window;
            currentGroup = group;
            window.SetBlueprints(unitsInScroll);
            window.UpdateWindowByBlueprint(0, recipeItems);
            // Redirects each cell's drop and pick-up through this controller so the button label
            // follows every change.
            foreach (ItemCell cell in recipeItems)
            {
                cell.overridedSetDraggableAction = OverridedSetItemInCell;
                cell.overridedSetWithBase = true;
                cell.overridedGetDraggableAction = OverridedGetItemInCell;
            }
            CheckForButton();
            UpdateByBlueprint(0);
            currentWindow.SelectActiveBlueprints(unitsInScroll, inventoryData.currentItems);
        }

        /// <summary>
        /// With a valid recipe, a successful Create clears the cells without returning items, since
        /// they were consumed. Otherwise the window proposes a sequence; null means nothing can be
        /// filled.
        /// </summary>
        public void Create()
        {
            if (b_animationStarted)
                return;
            if (currentWindow.CanCreate(choosenItems))
            {
                GameMenuUIController.me.CrashIdleTime();
                if (currentWindow.Create(choosenItems.ToArray()))
                {
                    ResetChoosenItems(false);
                }
            }
            else
            {
                List<Item> itemSequence = currentWindow.AutoBuild(inventoryData, recipeItems);
                if (itemSequence == null)
                    return;
                StartCoroutine(Fill(itemSequence));
            }
            CheckForButton();
        }

        /// <summary>
        /// Shortens drag animations to 0.2 s, sends each item to the inventory in turn and waits
        /// for its animation to finish before the next, then restores the old speed and sorts the
        /// inventory.
        /// </summary>
        private IEnumerator Fill(List<Item> items)
        {
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_fill"));
            float oldSpeed = controller.customAnimationDuration;
            controller.customAnimationDuration = 0.2f;
            while (items.Count != 0)
            {
                inventoryData.TrySetItem(items[0]);
                items.RemoveAt(0);
                yield return new WaitWhile(() => b_animationStarted);
            }
            controller.customAnimationDuration = oldSpeed;
            inventoryData.Sort();
        }

        public void CheckForButton()
        {
            if (currentWindow.CanCreate(choosenItems))
                createButton.GetComponentInChildren<Text>(true).text = LocKit.Get("Craft", false).text;
            else
                createButton.GetComponentInChildren<Text>(true).text = LocKit.Get("Fill", false).text;
        }

        /// <summary>
        /// Copies the inventory's items into a new list by enumerating inventoryData.
        /// </summary>
        public List<Item> GetSave()
        {
            List<Item> items = new List<Item>();
            foreach (Item item in inventoryData)
            {
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// needToReturn puts cell items back in the inventory; false only discards them from the
        /// cells, as after crafting. Does nothing before a window is open, and afterwards refreshes
        /// the button and blueprint highlights.
        /// </summary>
        private void ResetChoosenItems(bool needToReturn)
        {
            if (currentWindow != null)
            {
                foreach (ItemCell cell in recipeItems)
                {
                    if (cell.item != null)
                    {
                        if (needToReturn)
                        {
                            inventoryData.AddItem(cell.item);
                        }
                        cell.SetUnchoosen();
                    }
                }
                CheckForButton();
                currentWindow.SelectActiveBlueprints(unitsInScroll, inventoryData.currentItems);
            }
        }

        private void UpdateActiveBlueprintElement(Transform target)
        {
            windows.activeElement.SetParent(target);
            windows.activeElement.anchoredPosition = Vector3.zero;
        }

        private bool OverridedSetItemInCell(Item newItem, ItemCell itemCell)
        {
            CheckForButton();
            return true;
        }

        private object OverridedGetItemInCell(ItemCell arg1, Image[] arg2, bool forAnim)
        {
            object res = arg1.GetItemBase(arg2, forAnim);
            CheckForButton();
            return res;
        }

        /// <summary>
        /// Checks group names in enum order and opens the first whose lowercased name is an open
        /// talent; id matches the enum value because names come back in value order.
        /// </summary>
        public void OpenFirstAvalaibleResourceCraftWindow()
        {
            int id = 0;
            foreach(string craftWindow in Enum.GetNames(typeof(Group)))
            {
                if (GameData.Instance().IsTalantOpen(craftWindow.ToLower()))
                {
                    OpenCraftWindow(id);
                    return;
                }
                id++;
            }
            // With nothing open, Calcination is forced open behind a dialog whose OK closes this
            // window.
            OpenCraftWindow((int)Group.Calcination, true);
            ScUiModalDialog.Init(transform.root).Show(LocKit.Get("alchemyNotAvalaible", false).text, "OK", string.Empty, delegate () { FindObjectOfType<GameMenuUIController>().CloseWindow(gameObject); }, null);
        }

        public void OpenCraftWindow(int group, bool force)
        {
            ChangeGroup((Group)group, force);
            inventoryData.OpenInventory();
        }

        public void OpenCraftWindow(int group)
        {
            OpenCraftWindow(group, false);
        }

        /// <summary>
        /// Returns cell items to the inventory, drops the window and group, and removes the cell
        /// overrides set in ChangeGroup.
        /// </summary>
        private void OnDisable()
        {
            if(currentWindow != null)
                ResetChoosenItems(true);
            currentWindow = null;
            currentGroup = Group.None;
            HideBlueprints();
            foreach (ItemCell cell in recipeItems)
            {
                cell.overridedSetDraggableAction = null;
                cell.overridedGetDraggableAction = null;
                cell.overridedSetWithBase = false;
            }
        }

        /// <summary>
        /// The shown flag keeps the Out animation from replaying; hiding also turns off the
        /// inventory's recipe filter.
        /// </summary>
        public void HideBlueprints()
        {
            if (b_blueprintsWindowShown)
            {
                inventoryData.SetRecipeFilter(false, null);
                blueprintsAnim.Play("Out");
                b_blueprintsWindowShown = false;
            }
        }

        /// <summary>
        /// Plays In only when the panel is not already shown.
        /// </summary>
        public void ShowBlueprints()
        {
            if (!b_blueprintsWindowShown)
            {
                blueprintsAnim.Play("In");
                b_blueprintsWindowShown = true;
            }
        }
    }
}
