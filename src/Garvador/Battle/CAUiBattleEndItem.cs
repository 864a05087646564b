/*
 * Renders one reward icon on the battle-end screen and shows its tooltip through
 * CAuiBattleEndSplash while the pointer hovers over it. A card is either a real Item, with an icon
 * and a rarity background, or one of the HardCode special rewards. Special rewards use fixed
 * sprites and localized texts and carry no item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Garvador.System;

namespace Garvador.Battle {
    public class CAUiBattleEndItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

        /// <summary>
        /// Null for every HardCode kind other than None, so only the None branches read it.
        /// </summary>
        private Item item;

        /// <summary>
        /// None means a normal item; the other values select fixed artwork and localized tooltips.
        /// </summary>
        public enum HardCode { None, Vampire, MegaResource, Blueprint_BrideOfIratus, Blueprint_DarkKnight }
        HardCode hardcode;

        public Image itemImage, imageBack;
        public Text textCount;
        public GameObject countFon;

        /// <summary>
        /// Resets the scale because the element is reparented into a layout after it is
        /// instantiated.
        /// </summary>
        public void Init(Item _item, HardCode _hc) {
            transform.localScale = Vector3.one;
            hardcode = _hc;
            item = _item;



            if (_hc == HardCode.Vampire) {
                itemImage.sprite = Res.Instance().GetSprite("icons/items/vampire");
            } else if (_hc == HardCode.MegaResource) {
                itemImage.sprite = Res.Instance().GetSprite("icons/items/craft_item_soul");
                // The mega-resource card shows a number badge with the amount restored after the
                // battle, and it hides the rarity background.
                textCount.text = "" + TorroRen.me.GetRestoreMegaResourceAfterBattle();
                textCount.gameObject.SetActive(true);
                countFon.SetActive(true);
                imageBack.enabled = false;
            } else if(_hc==HardCode.Blueprint_BrideOfIratus) {
                itemImage.sprite = Res.Instance().GetSprite("ui/Portrait_craft/craft_brueprint_brideofiratus");
            }else if (_hc == HardCode.Blueprint_DarkKnight) {
                itemImage.sprite = Res.Instance().GetSprite("ui/Portrait_craft/craft_brueprint_darkKnight");
            } else {
                // Iratus items use a separate icon folder; both paths append the item sid.
                if (item is IratusItem) {
                    itemImage.sprite = Res.Instance().GetSprite("icons/items/Iratus/iratus_item_" + item.sid);
                } else {
                    itemImage.sprite = Res.Instance().GetSprite("icons/items/craft_item_" + item.sid);
                }
                // The background sprite is chosen by rarity number, for example rare 2 gives
                // craft_item_back_rar2.
                imageBack.sprite = Res.Instance().GetSprite("icons/items/craft_item_back_rar" + item.rare);
            }
        }
        #region IPointerEnterHandler implementation
        public void OnPointerEnter(PointerEventData eventData) {
            if (hardcode == HardCode.Vampire) {
                CAuiBattleEndSplash.me.ShowPopup(LocKit.Get("drop_Vampire").text, "");
            }else if(hardcode == HardCode.MegaResource){
                // The localized text is a format string whose placeholder is filled with the
                // restored amount.
                string text = string.Format(LocKit.Get("drop_MegaResource").text, TorroRen.me.GetRestoreMegaResourceAfterBattle());
                CAuiBattleEndSplash.me.ShowPopup(text, "");
            }else if(hardcode == HardCode.Blueprint_BrideOfIratus) {
                CAuiBattleEndSplash.me.ShowPopup(LocKit.Get("drop_BlueprintBrideOfIratus").text, "");
            } else if (hardcode == HardCode.Blueprint_DarkKnight) {
                CAuiBattleEndSplash.me.ShowPopup(LocKit.Get("drop_BlueprintDarkKnight").text, "");
            } else {

                // Normal items show their own header and description.
                CAuiBattleEndSplash.me.ShowPopup(item.GetHeader(), item.GetDescrition());
            }
        }
        #endregion
        #region IPointerExitHandler implementation

        public void OnPointerExit(PointerEventData eventData) {
            CAuiBattleEndSplash.me.HidePopup();
        }

        #endregion
    }
}
