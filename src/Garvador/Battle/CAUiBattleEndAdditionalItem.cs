/*
 * Runs the post-battle bonus pick, in which the player chooses one of three item cards. Init
 * spawns the prefab and calls _Init, which reads the drop generator's best item and offers it in
 * the middle slot, flanked by two random items of the same kind and rarity. If there is no best
 * item, the panel hides itself and calls onClose at once. The Spine "In" animation plays first,
 * and its completion enables the card colliders and switches to a looping idle. A click on a card
 * plays "Out_all", zooms a copy of the chosen card, and adds that item to the saved item list;
 * onClose runs when the out animation completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Iratus.GameMenu;
using Garvador.Map;
using Garvador.System;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Garvador.Battle {
    public class CAUiBattleEndAdditionalItem : MonoBehaviour {
        public SpecialEventElement[]cells;
        /// <summary>
        /// Callback passed to Init; it runs when the out animation completes, or immediately when
        /// there is nothing to offer.
        /// </summary>
        Action onClose;
        static CAUiBattleEndAdditionalItem me;

        public ItemsCountSetter countSetter;
        List<Item>items;
        /// <summary>
        /// The parent argument is not used here; the prefab is instantiated with no parent and then
        /// centred by _Init.
        /// </summary>
        public static void Init(Transform parent, Action onClose) {
            GameObject go=Res.Instance().InstPref("ui/endBattleAdditionalItem", Vector3.zero, null);
            go.GetComponent<CAUiBattleEndAdditionalItem>()._Init(onClose);
        }
        void _Init(Action onClose) {
            var dropGenerator = TorroRen.me.dropGenerator;
            var btb = dropGenerator.bestItem;
            // With no best item there is nothing to choose from, so the renderers are switched off
            // and the caller continues straight away.
            if (btb == null) {
                Array.ForEach(GetComponentsInChildren<MeshRenderer>(), (rend) => rend.enabled = false);
                onClose();
                return;
            }
            SkeletonAnimation anim = GetComponentInChildren<SkeletonAnimation>();
            anim.Initialize(true);
            anim.AnimationName="In";
            // When "In" ends, clicks are allowed and the skeleton restarts on the looping "loop"
            // animation.
            anim.AnimationState.Complete += (tr) => {
                Array.ForEach(cells,(c)=> c.GetComponent<Collider2D>().enabled=true);
                anim.loop=true;
                anim.AnimationName="loop";
                anim.Initialize(true);
                Array.ForEach(cells,(c)=>{
                    Array.ForEach(c.GetComponentsInChildren<Collider2D>(),col=>col.enabled=true);
                });
            };
            // Colliders stay off during the intro so a card cannot be picked before the "In"
            // animation finishes.
            Array.ForEach(cells,(c)=>{
                Array.ForEach(c.GetComponentsInChildren<Collider2D>(),col=>col.enabled=false);
            });
            // Cards are deactivated at the end of this method and reactivated later through this
            // deferred GLOBAL.Invoke call.
            GLOBAL.Invoke(() => {
                Array.ForEach(cells, (cell) => cell.gameObject.SetActive(true));
            },1);

            transform.localPosition=Vector3.zero;
            this.onClose=onClose;
            List<string> sids;
            // Alternatives are drawn from the same pool as the best item, either artefacts or
            // ordinary items.
            if (btb.isArtefact) {
                sids=Item.ARTEFACTS.ToList();
            }else{
                sids=Item.ITEMS.ToList();
            }
            sids.Remove(btb.sid);
            // Random removal leaves exactly two alternatives, which assumes the pool held at least
            // two sids besides the best one.
            while(sids.Count>2){
                sids.RemoveRandom();
            }
            int rare=btb.rare;
            // Order matters: index 1 is always the best item, so card i shows items[i] and
            // OnItemClick(i) awards items[i].
            items=new List<Item>{ItemGenerator.Generate(sids[0],rare),btb,ItemGenerator.Generate(sids[1],rare)};
            Sprite back= SpritesLoader.LoadInventoryElem("slot");
            for (int i = 0; i < 3; i++) {
                var bb=Res.Instance().GetSprite("icons/items/craft_item_back_rar"+rare);
                var s = Res.Instance().GetSprite("icons/items/craft_item_" + items[i].sid);

                cells[i].Init(back,bb, s, items[i].GetHeader(), items[i].GetDescrition());

            }
            // The prefab reference is replaced by a live copy under the HUD, so the field holds
            // the instance from here on.
            countSetter = Instantiate(countSetter, CAUiHud.me.transform);
            countSetter.SetCount();
            CAUiPopupInfo.SetCanvas(GetComponentInChildren<Camera>(), GetComponentInChildren<Canvas>().transform);
            CAUiPopupInfo.me.transform.localScale = Vector3.one / 2;
            Array.ForEach(cells, (cell) => cell.gameObject.SetActive(false));

        }
        /// <summary>
        /// Called with a card index from 0 to 2; colliders are disabled right away so that a second
        /// pick cannot add another item.
        /// </summary>
        public void OnItemClick(int index) {

                SkeletonAnimation anim = GetComponentInChildren<SkeletonAnimation>();
                anim.loop=false;
                anim.AnimationName="Out_all";
                anim.AnimationState.Complete += (tr) => { onClose(); };
                Array.ForEach(cells, (c) => {
                    Array.ForEach(c.GetComponentsInChildren<Collider2D>(), col => col.enabled = false);
                });

                // The zoom length is taken from the end time of the "Out_all" track entry, so the
                // effect ends together with the animation.
                StartCoroutine(ZoomIn(cells[index].transform, anim.AnimationState.Tracks.Items[0].AnimationEnd));
                // The original card is hidden, and the zooming copy stands in for it.
                cells[index].gameObject.SetActive(false);

                CAUiPopupInfo.me.Hide();
                GLOBAL.Invoke(() => {
                    Array.ForEach(cells, (cell) => cell.gameObject.SetActive(false));
                }, 1);
                GameData.Instance().data.allItems.Add(items[index]);
        }
        /// <summary>
        /// Each frame the copy's scale grows and its alpha shrinks by the same share of time, so
        /// over the full duration the scale rises by 1 and the alpha falls by 1. For example, with
        /// time 2 and frames of 0.02 s, each step adds 0.01 over roughly 100 frames.
        /// </summary>
        IEnumerator ZoomIn(Transform pref, float time) {
            Transform instance = GameObject.Instantiate(pref, pref.parent);
            // The copied BoneFollower is removed so the copy is no longer positioned by the
            // skeleton bone and can scale freely.
            GameObject.Destroy(instance.GetComponentInChildren<BoneFollower>());
            float currentTime=0;
            SpriteRenderer[] renderers = instance.GetComponentsInChildren<SpriteRenderer>();
            // Sorting order is raised by 50 so the copy draws above the other cards.
            Array.ForEach(renderers, (r) => r.sortingOrder += 50);
            while (time>currentTime) {
                float changeScale = Time.smoothDeltaTime / time;
                instance.localScale += Vector3.one * changeScale;
                Array.ForEach(renderers, (r) => r.color -= new Color(0, 0, 0, changeScale));
                currentTime+=Time.smoothDeltaTime;
                yield return null;
            }
        }
    }
}
