/*
 * A slot that accepts only Iratus items of its own type and keeps GameData's equipped list in step
 * with what it shows. Dropping a matching item equips it. For book_of_wisdom, the drop instead
 * adds two talent points and leaves the slot empty. Taking an item out by drag or click removes it
 * from the equipped list before the base behaviour runs.
 */
using UnityEngine.UI;

namespace Garvador
{
    public class IratusItemCell : ItemCell
    {
        public IratusItem.Type type;

        public override bool BaseSetByDrag(ref object dragObject, Item itemCellObject, bool fromAnim)
        {
            IratusItem _item = itemCellObject as IratusItem;
            if (_item != null && _item.type == type)
            {

                // The previous occupant. If there is one, it is handed back through dragObject and
                // false is returned, so the caller keeps holding it.
                var existItem = item;
                SetTarget(SpritesLoader.LoadRareBG("1"), inactiveSprite, SpritesLoader.LoadIratusItem(itemCellObject.sid));
                if (_item.sid == "book_of_wisdom")
                {
                    // The book is never equipped. It removes the previous item from the equipped
                    // list instead.
                    GameData.Instance().data.equipedItems.Remove(existItem as IratusItem);
                    GameData.Instance().data.talantsPoint += 2;
                            
                    SetChoosen(SpritesLoader.LoadRareBG("1"), null);
                }
                else
                {
                    GameData.Instance().EquipIratusItem(_item);

                    SetChoosen(SpritesLoader.LoadRareBG("1"), itemCellObject);
                }

                SoundManager.PlaySet(null, ISoundGiver.me.GetSound("ui_slot_fill"));

                Iratus.GameMenu.GameMenuUIController.me.CrashIdleTime();

                if (existItem != null)
                {
                    dragObject = existItem;
                    return false;
                }
                return true;
            }
            return false;
        }

        public override object GetItemBase(Image[] dragImage, bool forAnim)
        {
            GameData.Instance().data.equipedItems.Remove(item as IratusItem);

            return base.GetItemBase(dragImage, forAnim);
        }

        public override void OnClick(Item item)
        {
            GameData.Instance().data.equipedItems.Remove(item as IratusItem);

            base.OnClick(item);
        }
    }
}
