/*
 * Manages the player's inventory panel. It holds common items and Iratus items in two separate
 * lists and fills a grid of child InventoryElemSetter cells from them, filtering or graying that
 * grid through toggle-driven flags. Every add and removal goes through the onAddItem and
 * onDeleteItem delegates built in LoadInventory; these update the lists, then refresh the grid and
 * the menu's item counter. Start must run before other calls, since it creates the cells, the
 * lists, the delegates and the scrollbar reference. Items also leave the inventory when they are
 * placed into the craft window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Iratus.GameMenu;
using Garvador;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Iratus
{
    public class Inventory : MonoBehaviour, IEnumerable<Item>
    {
        /// <summary>
        /// Common items. LoadInventory rebuilds this list empty before the saved items are replayed
        /// into it.
        /// </summary>
        public List<Item> currentItems;
        public List<Item> iratusItems;
        /// <summary>
        /// Replaced, not extended, in LoadInventory, so anything subscribed earlier is dropped.
        /// </summary>
        public Action<Item> onAddItem;
        public Action<Item> onDeleteItem;
        public CraftWindowController craftController;
        public Animator InventoryAnim;
        public InventoryElemSetter elemPrefab;
        public int startInventoryCapacity;
        /// <summary>
        /// Cells added per grid row. It must be positive, or SetUpInventoryView never stops adding
        /// rows.
        /// </summary>
        public int elemsInARow = 4;
        public float scrollSpeed;
        public bool b_isInventoryOpen { get; private set; }

        /// <summary>
        /// The sorted list last given to Sort(List). The name and rarity filters remove entries
        /// from this very list, so enumerating the inventory yields only the items that passed
        /// them.
        /// </summary>
        private List<Item> viewedElements;
        private int rarityFilter;
        /// <summary>
        /// Sid chosen in the item toggles, or "uniq" to match every artefact.
        /// </summary>
        private string itemFilter;
        /// <summary>
        /// Sids that stay in full colour while the recipe flag is set; other items are grayed, not
        /// hidden.
        /// </summary>
        private List<string> sidFilter;
        private FilterMode filter;

        /// <summary>
        ///     Группа тоглов фильтра по рарности
        /// </summary>
        public ToggleGroup rarityToggles;

        /// <summary>
        ///     Группа тоглов фильтра по предмету
        /// </summary>
        public ToggleGroup itemsFilter;

        public ToggleGroup iratusItemsToggles;

        private Scrollbar scroll;

        /// <summary>
        /// Bit flags that combine freely. MaxBit is only the upper bound for the scan in Filter.
        /// </summary>
        [Flags]
        private enum FilterMode
        {
            None = 0,
            Recipe = 1,
            Rarity = 1 << 1,
            Name = 1 << 2,
            IratusItems = 1 << 3,
            MaxBit = 1 << 4
        }

        // Use this for initialization
        private void Start()
        {
            b_isInventoryOpen = false;
            // Cells are made first so the first Sort has somewhere to place items.
            SetUpInventoryView();
            LoadInventory(GameData.Instance().data.allItems);
            scroll = GetComponentInParent<ScrollRect>().verticalScrollbar;
        }

        private void LoadInventory(List<Item> items)
        {
            // Plain assignment installs the list routing as the first handler. Iratus items and
            // common items never share a list.
            onAddItem = item =>
                {
                    if (item == null) return;
                    if (item is IratusItem)
                        iratusItems.Add(item);
                    else
                        currentItems.Add(item);
                };
            var uiController = GameMenuUIController.me;
            Action<Item> sortAction = null;
            // Sorting handler that unhooks itself while Sort runs, so an add raised during the
            // sort cannot recurse into it. Re-adding it moves it to the end of the invocation
            // list.
            sortAction = it =>
                {
                    onAddItem -= sortAction;
                    Sort();
                    onAddItem += sortAction;
                };


            onDeleteItem += item =>
                {
                    if (item is IratusItem)
                        iratusItems.Remove(item);
                    else
                        currentItems.Remove(item);
                };
            // The method group converts to Action<Item>, so it binds Sort(Item). That overload
            // only empties the one cell holding the removed item and moves that cell to the end;
            // it does not lay out the grid again.
            onDeleteItem += Sort;
            // The lists must exist before the replay below, since onAddItem writes into them.
            currentItems = new List<Item>();
            iratusItems = new List<Item>();
            if (items == null) items = new List<Item>();
            // Saved items are replayed before the sort and counter handlers are attached, so
            // loading sorts once here instead of once per item.
            foreach (var item in items) AddItem(item);
            Sort();
            uiController.SetInventoryCount(null);
            onAddItem += sortAction;
            onAddItem += uiController.SetInventoryCount;
            onDeleteItem += uiController.SetInventoryCount;
        }

        private void SetUpInventoryView()
        {
            while (transform.childCount < 24) AddRow();
        }

        private void AddRow()
        {
            for (var c = 0; c < elemsInARow; ++c)
            {
                var elem = Instantiate(elemPrefab, transform);
                elem.SetPlace();
                elem.Init(OnSetElemByDrag);
            }
        }

        private List<Item> Filter(List<Item> fullList)
        {
            // With no flags set, the list passes through untouched.
            if (filter == FilterMode.None) return fullList;

            // Iratus mode ignores the passed list and works on a copy of iratusItems; the name and
            // rarity flags have no effect in this mode.
            if ((filter & FilterMode.IratusItems) == FilterMode.IratusItems)
            {
                var viewedItems = iratusItems.ToList();
                IratusItemFilter(viewedItems);
                return viewedItems;
            }


            // Scans the bits from high to low; with MaxBit at 16 the loop visits 8, 4, 2 and 1.
            // For filter Name|Rarity (6), bits 8 and 1 hit the default branch, 4 runs ItemFilter
            // and 2 runs RareFilter. The Recipe bit never removes anything.
            for (var bit = (int) FilterMode.MaxBit / 2; bit > 0; bit >>= 1)
                switch (filter & (FilterMode) bit)
                {
                    case FilterMode.Name:
                        ItemFilter(fullList);
                        break;
                    case FilterMode.Rarity:
                        RareFilter(fullList);
                        break;
                    default:
                        continue;
                }

            return fullList;
        }

        private void RareFilter(List<Item> viewedItems)
        {
            var i = 0;
            // Removes in place, advancing the index only past kept items. Null entries are always
            // dropped.
            while (i < viewedItems.Count)
                if (viewedItems[i] != null && viewedItems[i].rare == rarityFilter) ++i;
                else viewedItems.RemoveAt(i);
        }

        private void ItemFilter(List<Item> viewedItems)
        {
            var i = 0;
            while (i < viewedItems.Count)
            {
                if (viewedItems[i] != null)
                {
                    if (viewedItems[i].sid == itemFilter)
                    {
                        ++i;
                        continue;
                    }
                    // The "uniq" choice keeps every artefact, matching the bucket GetItemsCount
                    // reports under that key.
                    if (viewedItems[i].isArtefact && itemFilter == "uniq")
                    {
                        ++i;
                        continue;
                    }
                }
                viewedItems.RemoveAt(i);
            }
        }

        private IratusItem.Type iratusFiltered;

        private void IratusItemFilter(List<Item> viewedItems)
        {
            // Type Null means no artefact type is chosen, so every Iratus item stays.
            if (iratusFiltered == IratusItem.Type.Null) return;
            var i = 0;
            while (i < viewedItems.Count)
                if ((viewedItems[i] as IratusItem).type == iratusFiltered) ++i;
                else viewedItems.RemoveAt(i);
        }

        /// <summary>
        ///     Добавить новый предмет
        /// </summary>
        /// <param name="item">Добавляемый предмет  </param>
        /// <remarks>
        ///     Предмет ставится в первый пустой слот.
        /// </remarks>
        private void AddNewItemInView(Item item)
        {
            // Scans cells in sibling order and fills the first inactive one. When every cell is
            // active, the item is not shown.
            for (var i = 0; i < transform.childCount; ++i)
            {
                var temp = transform.GetChild(i).GetComponent<InventoryElemSetter>();
                if (temp.isActive) continue;
                // The recipe flag is tested first, so sidFilter is read only while that flag is
                // set.
                SetInventoryElem(temp, item,
                    (filter & FilterMode.Recipe) == FilterMode.Recipe && !sidFilter.Contains(item.sid));
                return;
            }
        }

        private void ReleaseView()
        {
            for (var i = 0; i < transform.childCount; ++i)
            {
                var temp = transform.GetChild(i).GetComponent<InventoryElemSetter>();
                // Gives every cell the same SetPlace call that AddRow applies to new cells, before
                // ReworkView refills them.
                temp.SetPlace();
            }
        }

        /// <summary>
        ///     Расставить предмет в соответствии со списком
        /// </summary>
        /// <remarks>
        ///     Если текущих элементов меньше, чем отображается в нашем инвентаре, то что-то пошло по...
        ///     A вот если их больше, то здравствуй вьюпорт
        /// </remarks>
        private void ReworkView()
        {
            var list = Filter(viewedElements);

            var count = 0;
            foreach (var item in list)
            {
                // Items outside sidFilter are grayed only while the recipe flag is on.
                var recipe = (filter & FilterMode.Recipe) == FilterMode.Recipe && !sidFilter.Contains(item.sid);
                // Grows the grid one row at a time when items outnumber cells. With 24 cells and 4
                // per row, the 25th item adds cells 24 to 27 and goes in cell 24.
                if (transform.childCount <= count)
                    for (var c = 0; c < elemsInARow; ++c)
                    {
                        var temp = Instantiate(elemPrefab, transform);
                        temp.Init(OnSetElemByDrag);
                        temp.SetPlace();
                    }

                // The count-th child gets the item; cells past the last item are not touched here.
                var elem = transform.GetChild(count).GetComponent<InventoryElemSetter>();
                SetInventoryElem(elem, item, recipe);
                count++;
            }
        }

        private void HighliteItems(List<string> itemSid)
        {
            // Only stores the list; graying still depends on the recipe flag that SetRecipeFilter
            // sets.
            sidFilter = itemSid;
        }

        public void OpenInventory()
        {
            // canOpen lets other code block opening; closing never checks it.
            if (!b_isInventoryOpen && canOpen)
            {
                SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_open_inventory"));
                rarityToggles.SetAllTogglesOff();
                itemsFilter.SetAllTogglesOff();
                // Resets the scrollbar to value 1 each time the panel opens.
                scroll.value = 1;
                InventoryAnim.Play("In");
                b_isInventoryOpen = true;
            }
        }

        public void CloseInventory()
        {
            if (b_isInventoryOpen)
            {
                InventoryAnim.Play("Out");
                b_isInventoryOpen = false;
            }
        }

        public void SwitchInventory()
        {
            if (b_isInventoryOpen)
                CloseInventory();
            else
                OpenInventory();
        }

        public void CustomScroll(BaseEventData data)
        {
            // Only the sign of the wheel delta is used, so each event moves the bar by a fixed
            // scrollSpeed step, and Mathf.Sign returns 1 for a zero delta. The event data must be
            // a PointerEventData.
            scroll.value += Mathf.Sign((data as PointerEventData).scrollDelta.y) * scrollSpeed;
        }

        private void AddCommonItem(Item item)
        {
            // A common item already held, by List.Contains equality, is not added twice.
            if (currentItems.Contains(item)) return;
            onAddItem(item);
        }

        /// <summary>
        ///     Добавить предмет в инвентарь
        /// </summary>
        /// <param name="item">Добавляемый предмет</param>
        public void AddItem(Item item)
        {
            if (item == null) return;
            if (item is IratusItem)
                AddIratusItem(item as IratusItem);
            else
                AddCommonItem(item);
        }

        /// <summary>
        ///     Добавление артефакта
        /// </summary>
        /// <param name="item">Добавляемый артефакт</param>
        public void AddIratusItem(IratusItem item, bool isRewrite = true)
        {
            // Non-consumable Iratus items are unique by sid, while consumables of type Item may be
            // held several times.
            if (iratusItems.Any(it => it.sid == item.sid) && item.type != IratusItem.Type.Item) return;
            onAddItem(item);
        }

        /// <summary>
        ///     Потратить предмет
        /// </summary>
        /// <param name="item">Используемый предмет</param>
        /// <returns>
        ///     Если такого предмета нет, то метод вернёт null, иначе вернёт переданный предмет
        /// </returns>
        public Item SpendItem(Item item)
        {
            // Routes by runtime type; both paths return null when the item is not held.
            if (item is IratusItem)
                return SpendIratusItem(item);
            return SpendCommonItem(item);
        }

        /// <summary>
        ///     Удалить предмет
        /// </summary>
        /// <param name="item">Удаляемый предмет</param>
        /// <returns>
        ///     Если предмет успешно удалён, то метод вернёт его, иначе null
        /// </returns>
        public Item SpendCommonItem(Item item)
        {
            if (currentItems.Contains(item))
            {
                // Raises the delete handlers, which remove the item from its list, reset its cell
                // and update the counter.
                onDeleteItem(item);
                return item;
            }
            return null;
        }

        /// <param name="item">The artefact which we need to remove off</param>
        /// <summary>
        ///     Remove an artefact
        /// </summary>
        public Item SpendIratusItem(Item item)
        {
            if (iratusItems.Contains(item))
            {
                onDeleteItem(item);
                return item;
            }
            return null;
        }

        public Dictionary<string, int> GetItemsCount()
        {
            var list = currentItems.ToList();
            // Artefacts are counted together under "uniq" rather than by sid. With two "a" items
            // and one artefact, the result is {a: 2, uniq: 1}.
            var count = list.Where(it => it.isArtefact).Count();
            list.RemoveAll(it => it.isArtefact);
            Dictionary<string, int> dic =
                list.GroupBy(s => s.sid).ToDictionary(g => g.Key, g => g.Count());
            dic.Add("uniq", count);
            return dic;
        }

        public List<Item> GetSave()
        {
            // Common items come first, then Iratus items, in a new list on each call.
            var list = new List<Item>(currentItems);
            list.AddRange(iratusItems);
            return list;
        }

        public void Sort()
        {
            ReleaseView();
            // Works on a copy, so sorting and filtering never reorder or shrink currentItems.
            Sort(currentItems.ToList());
        }

        public void Sort(List<Item> items)
        {
            // Uses Item's default comparer and sorts the given list in place before it becomes
            // viewedElements.
            items.Sort();
            viewedElements = items;
            ReworkView();
        }

        /// <summary>
        /// Empties only the cell showing this exact item and moves it to the last sibling. When no
        /// cell shows the item, nothing changes.
        /// </summary>
        public void Sort(Item item)
        {
            for (var i = 0; i < transform.childCount; ++i)
            {
                var curTrans = transform.GetChild(i);
                var elem = curTrans.GetComponent<InventoryElemSetter>();
                if (elem.item != item) continue;
                elem.SetPlace();
                curTrans.SetAsLastSibling();
                break;
            }
        }

        public void SetInventoryElem(InventoryElemSetter elem, Item item, bool needGray)
        {
            // In Iratus mode, cells get no rarity background and load the Iratus sprite instead of
            // the common one.
            var isArtefact = (filter & FilterMode.IratusItems) == FilterMode.IratusItems;
            // Each cell gets TrySetItem and SpendItem as its callbacks.
            elem.SetElem(
                isArtefact ? null : item.rare.ToString().LoadRareBG(),
                isArtefact ? item.sid.LoadIratusItem() : item.sid.LoadInventoryElem(),
                item, TrySetItem, SpendItem, needGray);
        }

        internal bool canOpen = true;

        public Func<Item, bool> overridedTrySetItem;

        public bool TrySetItem(Item item)
        {
            // A non-null override replaces the whole default path, including the drag check and
            // the spend.
            if (overridedTrySetItem == null)
            {
                // Refused while another drag is in progress.
                if (DragAndDropController.Instance.nowDrag) return false;
                var pos = GetCellPos(item);
                // The sentinel from GetCellPos means no cell shows the item, so there is nothing
                // to animate from.
                if (pos.x == -10000) return false;
                var result = craftController.TrySetItem(item);
                if (result)
                {
                    // After the craft window accepts the item, the cell now holding it becomes the
                    // drag target.
                    var cell = Array.Find(craftController.GetComponentsInChildren<ItemCell>(), _cell =>
                        _cell.item != null && _cell.item == item);
                    DragAndDropController.Instance.StartDragAnimation(
                        pos,
                        cell.transform.position,
                        cell.dragWindowSize,
                        cell.GetItemForDrag,
                        (ref object obkect, bool _bool) =>
                        {
                            return cell.SetItemByDrag(ref obkect, _bool);
                        });
                    // Spending comes after the animation starts because pos was read from the
                    // inventory cell, which the delete handlers reset.
                    SpendItem(item);
                }
                
                return result;
            }
            return overridedTrySetItem(item);
        }

        public Vector2 GetCellPos(Item item)
        {
            // Returns the world position of the cell showing the item, or (-10000, -10000) when
            // none does.
            var elem = Array.Find(GetComponentsInChildren<InventoryElemSetter>(), _elem => _elem.item == item);
            if (elem) return elem.transform.position;
            return new Vector2(-10000, -10000);
        }

        private void OnSetElemByDrag(Item item)
        {
            // Callback given to every cell through Init. An item dropped onto a cell goes back
            // through AddItem and its duplicate checks.
            AddItem(item);
        }

        public IEnumerator<Item> GetEnumerator()
        {
            // Drops null and empty-sid entries from viewedElements itself before enumerating it.
            viewedElements.RemoveAll(i => i == null || i.sid.IsNullOrEmpty());
            return viewedElements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            viewedElements.RemoveAll(i => i == null || i.sid.IsNullOrEmpty());
            return viewedElements.GetEnumerator();
        }

        public void SetAnimationToActive(Animator anim)
        {
            anim.SetBool("active", true);
        }

        public void SetAnimationToInactive(Animator anim)
        {
            anim.SetBool("active", false);
        }

        /// <summary>
        ///     Выставить фильтр сортировки по рарности
        /// </summary>
        public void SetRarityFilter()
        {
            if (!rarityToggles.AnyTogglesOn())
            {
                filter &= ~FilterMode.Rarity;
                rarityToggles.SetAllTogglesOff();
            }
            else
            {
                // Rarity toggle names must be integers; the first active toggle gives the rarity
                // to keep.
                rarityFilter = int.Parse(rarityToggles.ActiveToggles().First().name);
                filter |= FilterMode.Rarity;
            }
            Sort();
        }

        /// <summary>
        ///     Выставить фильтр сортировки по рецепту
        /// </summary>
        public void SetRecipeFilter(bool filterOn, List<string> sids)
        {
            if (filterOn)
            {
                // The recipe flag grays items rather than hiding them, so the grid still shows
                // every item.
                filter |= FilterMode.Recipe;
                sidFilter = sids;
            }
            else
            {
                filter &= ~FilterMode.Recipe;
                sidFilter = null;
            }
            Sort();
        }

        public void SwitchInventoryToIratus(bool isOn)
        {
            if (isOn)
                filter |= FilterMode.IratusItems;
            else filter &= ~FilterMode.IratusItems;
            Sort();
            // In Iratus mode, the rarity and item toggles are hidden and the artefact type toggles
            // are shown. iratusFiltered keeps its value across switches.
            rarityToggles.gameObject.SetActive(!isOn);
            itemsFilter.gameObject.SetActive(!isOn);
            iratusItemsToggles.gameObject.SetActive(isOn);
        }

        /// <summary>
        ///     Выставить фильтр для артефактов
        /// </summary>
        public void SetIratusItemFilter()
        {
            if (iratusItemsToggles.AnyTogglesOn())
            {
                // Toggle names must match a Type member name exactly, such as Weapon or Ring.
                iratusFiltered =
                    (IratusItem.Type) Enum.Parse(typeof(IratusItem.Type), iratusItemsToggles.ActiveToggles().First().name);
            }
            else
            {
                iratusFiltered = IratusItem.Type.Null;
            }
            Sort();
        }

        public void UpdateItems()
        {
            Sort();
        }

        /// <summary>
        ///     Выставить фильтр сортировки по конкретному предмету
        /// </summary>
        public void SetItemFilter()
        {
            if (!itemsFilter.AnyTogglesOn())
            {
                // itemFilter keeps its old value, but it is ignored once the flag is cleared.
                filter &= ~FilterMode.Name;
            }
            else
            {
                itemFilter = itemsFilter.ActiveToggles().First().name;
                filter |= FilterMode.Name;
            }
            Sort();
        }
    }
}
