/*
 * An equipment window with one IratusItemCell per item type, working against a shared Inventory.
 * While enabled, it takes over the inventory's item placement, so an Iratus item sent from the
 * inventory flies into the cell of its type. Any item displaced from a cell goes back to the
 * inventory. On disable, it clears that override and, one second later, switches the inventory
 * back, unless the window is reopened first.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Iratus.GameMenu
{
    public class IratusWindow : MonoBehaviour
    {
        public Garvador.IratusItemCell[] cells;
        public Inventory inventory;

        private Coroutine coroutine;

        public void Start()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i].Init(RemoveItem);
            }
        }

        private void RemoveItem(Garvador.Item item)
        {
            inventory.AddIratusItem(item as Garvador.IratusItem, true);
            
            return;
        }

        public void OnEnable()
        {
            // A pending SwitchBack is stopped, so reopening within the second cancels the switch
            // back.
            if (coroutine != null)
            {
                inventory.StopCoroutine(coroutine);
            }

            inventory.OpenInventory();

            inventory.overridedTrySetItem = FillItem;
            
            Load();
        }

        public void OnDisable()
        {
            // The coroutine runs on the inventory because coroutines on this object stop once it
            // is deactivated.
            coroutine = inventory.StartCoroutine(SwitchBack());

            gameObject.SetActive(false);

            inventory.overridedTrySetItem = null;
        }

        bool FillItem(Garvador.Item it)
        {
            if (!(it is Garvador.IratusItem) || DragAndDropController.Instance.nowDrag)
                return false;
            Garvador.IratusItem _item = it as Garvador.IratusItem;
            var cell = Array.Find(cells, c => c.type == _item.type);
            object _obj = _item;
            
            cell.BaseSetByDrag(ref _obj, _item, false);

            // A changed _obj means the cell already held an item, and that item is returned to the
            // inventory.
            if (_obj != _item)
                inventory.AddIratusItem(_obj as Garvador.IratusItem, true);

            if (cell)
            {
                // Animates the item from its inventory cell to the slot using the slot's own drag
                // methods, then takes it out of the inventory.
                DragAndDropController.Instance.StartDragAnimation(inventory.GetCellPos(it),
                    cell.transform.position, cell.dragWindowSize, cell.GetItemForDrag, (ref object obj, bool _bool) => cell.SetItemByDrag(ref obj, true));
                
                inventory.SpendIratusItem(_item);

                return true;
            }
            return false;
        }

        void Load()
        {
            // Every cell is first reset to its empty slot art, named after its type in lower case,
            // so cells with no equipped item show as empty.
            ReleaseCells();
            foreach(Garvador.IratusItem item in Garvador.GameData.Instance().data.equipedItems)
            {
                Garvador.IratusItemCell cell = Array.Find(cells, c => c.type == item.type);

                cell.SetTarget(SpritesLoader.LoadRareBG("1"),
                               SpritesLoader.LoadIratusItemSlot(item.type.ToString().ToLower()),
                               SpritesLoader.LoadIratusItem(item.sid));
                cell.SetChoosen(SpritesLoader.LoadRareBG("1"), item);
            }
        }

        void ReleaseCells()
        {
            Array.ForEach(cells, c => c.SetTarget(SpritesLoader.LoadRareBG("1"),
                               SpritesLoader.LoadIratusItemSlot(c.type.ToString().ToLower()),
                               null));
        }

        IEnumerator SwitchBack() {
            yield return new WaitForSeconds(1);

            inventory.SwitchInventoryToIratus(false);
        }
    }
}
