/*
 * Runs the map's special-event screens: fountain, grave, treasure chest, artefact altar and
 * sacrifice altar. Each Open method activates its object, plays the Spine "In" animation followed
 * by a loop, and in most cases fills cells with the offered choices. Each button handler plays an
 * exit animation and grants the chosen reward. Random picks for the grave, treasure and altar are
 * written to CAMapGame's additional-info string on the first open and read back on later opens, so
 * reopening shows the same choices. The fields sids and items carry these picks from the Open call
 * to its button handler, and interactable makes the handlers ignore clicks outside the window
 * between the opening and exit animations.
 */
using Iratus;
using Iratus.GameMenu;
using Garvador;
using Garvador.Battle;
using Garvador.Map;
using Garvador.System;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Animation = Spine.Animation;
using Debug = UnityEngine.Debug;
using Event = Spine.Event;
using Object = UnityEngine.Object;

namespace Garvador.Map
{
    public class CASpecialEventController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        /// <summary>
        /// JSON shape stored as additional info: OpenTreasure fills only iratusItems and OpenAltar
        /// fills only items.
        /// </summary>
        [Serializable]
        public class SaveData
        {
            public List<Item> items;
            public List<IratusItem> iratusItems;
        }

        [Serializable]
        public class AllyCell
        {
            public Image ally;
            public Image highlitedAlly;
        }
        /// <summary>
        /// Static handle to the last instance whose Awake ran.
        /// </summary>
        public static CASpecialEventController me;

        public GameObject altar;
        public GameObject fountain;
        public GameObject treasure;
        public GameObject grave;
        public GameObject sacrificeAltar;
        public GameObject sacrificeButton;

        public SpecialEventElement[] cells;
        public SpecialEventElement[] altarCells;
        public SpecialEventElement[] allies;
        public SpecialEventElement[] sacrificeCells;
        public AllyPortraitNonUI sacrificeCell;
        public GameObject globalRaycastBlocker;
        public GameObject sacrificeRaycastBlocker;

        /// <summary>
        /// Set by StartInitialAnimation and cleared by StartEndAnimation; every button handler
        /// returns at once while it is false, so a second click during an exit does nothing.
        /// </summary>
        bool interactable;
        /// <summary>
        /// Grave: one unit id per allies cell. Treasure: one item id per cells entry. Indexes match
        /// the button index.
        /// </summary>
        List<string> sids;
        /// <summary>
        /// Altar artefacts by altarCells index; OnSacrificeAltarButton replaces the list with the
        /// generated ingredients.
        /// </summary>
        List<Item> items;
        private void Awake()
        {
            me = this;
        }
        /// <summary>
        /// Plays "In" once, and on its first completion switches to the looping loopName animation
        /// and clears the completion handlers. It also moves the label renderer to the "fx" layer
        /// at order 290. interactable becomes true immediately, not when "In" ends.
        /// </summary>
        SkeletonAnimation StartInitialAnimation(GameObject parent, string loopName)
        {
            parent.SetActive(true);
            var animation = parent.GetComponentInChildren<SkeletonAnimation>();
            animation.Initialize(true);
            animation.AnimationName = "In";
            animation.AnimationState.Complete += delegate {
                animation.loop = true;
                animation.AnimationName = loopName;
                animation.AnimationState.ClearComplete();
            };
            {
                var text = parent.GetComponentInChildren<TextMesh>().GetComponent<Renderer>();
                text.sortingLayerName = "fx";
                text.sortingOrder = 290;
            }
            interactable = true;
            return animation;
        }
        /// <summary>
        /// Plays a one-shot exit animation and stops every child particle system. When the
        /// animation completes, it hides the event object, removes the global raycast blocker,
        /// resets the name to "In" for the next open and reports the end through
        /// CAMapGame.me.OnEventEnd.
        /// </summary>
        SkeletonAnimation StartEndAnimation(GameObject parent, string animationName)
        {
            var animation = parent.GetComponentInChildren<SkeletonAnimation>();
            animation.loop = false;
            animation.AnimationName = animationName;
            animation.Initialize(true);
            animation.AnimationState.Complete += delegate {
                parent.SetActive(false);
                globalRaycastBlocker.SetActive(false);
                animation.AnimationName = "In";
                CAMapGame.me.OnEventEnd();
            };
            Array.ForEach(GetComponentsInChildren<ParticleSystem>(), p => p.Stop());
            interactable = false;
            return animation;
        }
        public void OpenFountain()
        {
            globalRaycastBlocker.SetActive(true);
            fountain.SetActive(true);
            // The fountain's colliders are enabled only when the intro completes, so a choice
            // cannot be clicked during "In".
            StartInitialAnimation(fountain, "Idle").AnimationState.Complete += delegate {
                Array.ForEach(fountain.GetComponentsInChildren<BoxCollider2D>(), c => c.enabled = true);
            };
        }
        public void OpenGrave()
        {
            globalRaycastBlocker.SetActive(true);
            var gAnimation = StartInitialAnimation(grave, "Idle");
            string saveInfo = CAMapGame.me.GetAdditionalInfo();
            // Empty saved info means a first visit: it picks distinct random ids from non-enemy
            // units with a craftable Creation blueprint, plus "vampire". allSids must hold at
            // least allies.Length distinct ids, or the loop never ends.
            if (ArrayUtils.IsNullOrEmpty(saveInfo)) {
                sids = new List<string>();
                Dictionary<string, Blueprint> blueprints = JSONLoader.LoadBlueprints(CraftWindowController.Group.Creation).ToDictionary(k => k.sid);

                List<string> allSids = (from s in Configs.GetUnitList()
                                        where !s.enemy && blueprints.ContainsKey(s.sid) && blueprints[s.sid].isCraftable
                                        select s.sid).ToList();
                allSids.Add("vampire");
                while (sids.Count < allies.Length) {
                    string sid = ArrayUtils.GetRandom(allSids);
                    if (sids.Contains(sid)) {
                        continue;
                    }
                    sids.Add(sid);
                }
                // Saved as a '.'-joined list, for example "a.b.c", and split back on reopen; this
                // requires that ids contain no '.'.
                CAMapGame.me.AddAdditionalInfo(string.Join(".", sids.ToArray()));
            }
            else {
                sids = saveInfo.Split('.').ToList();
            }
            // Only the portrait is set on each grave cell, and sids needs at least allies.Length
            // entries.
            for (int i = 0; i < allies.Length; i++) {
                SpecialEventElement cell = allies[i];
                string sid = sids[i];
                Sprite portrait = SpritesLoader.LoadAllyPortrait(sid);
                cell.Init(null, null, portrait, null, null);
            }
            grave.SetActive(true);
        }
        public void OpenTreasure()
        {
            string saveInfo = CAMapGame.me.GetAdditionalInfo();
            StartInitialAnimation(treasure, "loop");
            globalRaycastBlocker.SetActive(true);
            List<IratusItem> iratusItems = new List<IratusItem>();
            if (ArrayUtils.IsNullOrEmpty(saveInfo)) {
                List < IratusItem > equipedItem = GameData.Instance().data.equipedItems.ToList();
                equipedItem.AddRange(FindObjectOfType<Inventory>().iratusItems.Cast<IratusItem>());
                // Only non-Item-type pieces already owned (equipped or in the inventory) reduce
                // the count below.
                equipedItem.RemoveAll(i => i.type == IratusItem.Type.Item);

                List < string > iratus = IratusItem.ITEMS;

                // Offer size = unowned non-Item-type ids plus all Item-type ids, clamped to 0..3.
                // With 5 non-Item ids of which 4 are owned, and 2 Item ids: 5 - 4 + 2 = 3.
                int count = Mathf.Clamp(iratus.Count(i => IratusItem.GetItemType(i) != IratusItem.Type.Item) - equipedItem.Count
                                            + iratus.Count(i => IratusItem.GetItemType(i) == IratusItem.Type.Item),0,3);
                while(iratusItems.Count < count)
                {
                    IratusItem item = IratusItem.GetRandomItem();
                    // The candidate is redrawn when its sid is already picked, so the offered
                    // items are distinct.
                    if (iratusItems.Any(it => it.sid == item.sid)) {
                        continue;
                    }
                    iratusItems.Add(item);
                }
                saveInfo = JsonUtility.ToJson(new SaveData()
                {
                    iratusItems = iratusItems
                });
                CAMapGame.me.AddAdditionalInfo(saveInfo);
            }else {
                iratusItems = JsonUtility.FromJson<SaveData>(saveInfo).iratusItems;
            }
            Debug.Log("Treasure items: " + saveInfo);

            for (int i = 0; i < iratusItems.Count; i++) {
                SpecialEventElement cell = cells[i];
                cell.Init(SpritesLoader.LoadInventoryElem("slot"), SpritesLoader.LoadRareBG("1"), 
                    SpritesLoader.LoadIratusItem(iratusItems[i].sid), iratusItems[i].GetHeader(), iratusItems[i].GetDescrition());
            }
            // OnTreasureButton rebuilds the reward from these ids.
            sids = iratusItems.Select(s => s.sid).ToList();
            treasure.SetActive(true);
        }
        public void OpenAltar()
        {
            string saveInfo = CAMapGame.me.GetAdditionalInfo();
            Debug.Log(saveInfo);
            StartInitialAnimation(altar, "loop");
            globalRaycastBlocker.SetActive(true);
            if (ArrayUtils.IsNullOrEmpty(saveInfo))
            {
                List<string> artefactIds = new List<string>();
                string[] allArtefacts = Item.ARTEFACTS;
                // Each pick excludes the ids already chosen, giving three distinct artefacts.
                for (int i = 0; i < 3; i++) {
                    artefactIds.Add(ArrayUtils.GetRandomExcept(allArtefacts, artefactIds, false));
                }
                items = new List<Item>();
                // Rarity 3 on the first map (mapIndex 0), 4 on any later map.
                int rare = GameData.Instance().data.mapIndex == 0 ? 3 :4;
                for (int i = 0; i < artefactIds.Count;i++) {
                    Item item = ItemGenerator.Generate(artefactIds[i], rare);
                    items.Add(item);
                }
                CAMapGame.me.AddAdditionalInfo(JsonUtility.ToJson(new SaveData()
                {
                    items = items
                }));
            }
            else
            {
                items = JsonUtility.FromJson<SaveData>(saveInfo).items;
            }
            for (int i = 0; i < items.Count; i++)
            {
                Item item = items[i];
                SpecialEventElement cell = altarCells[i];
                cell.Init(SpritesLoader.LoadInventoryElem("slot"),
                    SpritesLoader.LoadRareBG(item.rare.ToString()), 
                    SpritesLoader.LoadInventoryElem(item.sid),
                    item.GetHeader(), item.GetDescrition());
                // Cells start hidden and are shown together half a second later by the Invoke
                // below.
                cell.gameObject.SetActive(false);
            }
            GLOBAL.Invoke(() => Array.ForEach(altarCells, c => c.gameObject.SetActive(true)), 0.5f);
            altar.SetActive(true);
        }

        public void OpenSacrificeAltar()
        {
            sacrificeAltar.SetActive(true);
            sacrificeButton.SetActive(true);
            sacrificeRaycastBlocker.SetActive(true);
            // The cell calls OnSetAllyToSacrificeAltar when an ally is placed or removed, and uses
            // the sprite it returns.
            sacrificeCell.Init(OnSetAllyToSacrificeAltar);
            sacrificeCell.SetPlace();
            {
                var text = sacrificeAltar.transform.GetChild(1).GetComponent<TextMesh>().GetComponent<Renderer>();
                text.sortingLayerName = "fx";
                text.sortingOrder = 290;
            }
            StartInitialAnimation(sacrificeAltar, "Idle");
            // Ingredient cells stay hidden until a sacrifice happens.
            Array.ForEach(sacrificeCells, c => c.gameObject.SetActive(false));
            sacrificeCell.gameObject.SetActive(true);
        }
        public void OnAltarButton(int index)
        {
            if (!interactable) return;
            // The chosen cell is hidden and replaced by a ZoomIn clone that lasts as long as the
            // "Out" animation on track 0. All cells are hidden after one second, and items[index]
            // goes to the inventory.
            SkeletonAnimation anim = StartEndAnimation(altar, "Out");
            StartCoroutine(ZoomIn(altarCells[index].transform, anim.AnimationState.Tracks.Items[0].AnimationEnd));
            altarCells[index].gameObject.SetActive(false);

            GLOBAL.Invoke(() => Array.ForEach(altarCells, c => c.gameObject.SetActive(false)), 1f);
            Inventory inventory = FindObjectOfType<Inventory>();
            Item item = items[index];
            inventory.AddItem(item);
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Picking up resources"));
        }
        public void OnFountainButton(bool isHp)
        {
            if (!interactable) return;
            StartEndAnimation(fountain, "Out");
            Array.ForEach(fountain.GetComponentsInChildren<BoxCollider2D>(), c => c.enabled = false);
            // isHp heals the current squad; otherwise it adds maximumItarusMana to the mana.
            if (isHp)
            {
                AlliesMenuController a = GameMenuUIController.me.alliesController;

                a.HealSquad(a.SquadNum);

            }
            else
            {
                Garvador.GLOBAL.Instance.AddMana(GLOBAL.Instance.maximumItarusMana);
            }

        }
        public void OnTreasureButton(int index)
        {
            if (!interactable) return;
            SkeletonAnimation anim = StartEndAnimation(treasure, "Out_all");
            StartCoroutine(ZoomIn(cells[index].transform, anim.AnimationState.Tracks.Items[0].AnimationEnd));
            cells[index].gameObject.SetActive(false);

            GLOBAL.Invoke(() => Array.ForEach(cells, c => c.gameObject.SetActive(false)), 1f);
            Inventory inventory = FindObjectOfType<Inventory>();
            // The reward is a new IratusItem built from the id, with rarity 0 and its type looked
            // up from the id.
            IratusItem item = new IratusItem()
            {
                sid = sids[index],
                rare = 0,
                type = IratusItem.GetItemType(sids[index])
            };
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Picking up resources"));
            inventory.AddItem(item);
        }
        public void OnGraveButton(int index)
        {
            if (!interactable) return;
            SkeletonAnimation anim = StartEndAnimation(grave, "Out");
            // The unit is created at once, but the visual hand-off waits for the "choice" Spine
            // event in the exit animation.
            UIUnit unit = UIUnit.CreateUnit(sids[index], false, false);
            anim.AnimationState.Event += delegate (TrackEntry tr, Event ev)
            {
                if (ev.Data.Name == "choice") {
                    float dA = 0.55f;
                    AlliesMenuController allies = GameMenuUIController.me.alliesController;
                    // A copy of the chosen portrait, without its BoneFollower so it no longer
                    // tracks the bone, stands in for the hidden original. After dA (0.55 s) the
                    // copy is destroyed, and the ally is added with an animation starting from the
                    // cell's offset relative to the grave's parent.
                    GameObject spawnedAlly = Instantiate(this.allies[index], this.allies[index].transform.parent).gameObject;
                    Destroy(spawnedAlly.GetComponent<BoneFollower>());
                    this.allies[index].gameObject.SetActive(false);
                    DragAndDropController.Instance.TemporaryChangeDuration(1.2f, dA + 1.2f);
                    GLOBAL.Invoke(() =>
                    {
                        Destroy(spawnedAlly);
                        allies.AddAllyWithAnim(unit, (Vector2)this.allies[index].transform.GetChild(0).position - (Vector2)grave.transform.parent.position);
                    }, dA);
                }
            };
        }
        public void OnSacrificeAltarButton()
        {
            if (!interactable) return;
            // The sacrifice-specific blocker is swapped for the global one, which
            // StartEndAnimation removes when the exit completes.
            sacrificeRaycastBlocker.SetActive(false);
            globalRaycastBlocker.SetActive(true);
            sacrificeButton.SetActive(false);
            UIUnit unit = sacrificeCell.unit;
            if (unit != null)
            {
                Array.ForEach(sacrificeCells, c => c.gameObject.SetActive(true));
                SkeletonAnimation anim = sacrificeAltar.GetComponentInChildren<SkeletonAnimation>();

                // Completion handlers are cleared so that only the one added below runs when
                // "Sacrifice" ends.
                anim.AnimationState.ClearComplete();
                anim.loop = false;
                anim.AnimationName = "Sacrifice";
                anim.AnimationState.Complete += delegate {
                    anim.loop = true;
                    anim.AnimationState.ClearComplete();
                    anim.AnimationName = "Sacrifice_Idle";

                    ParticleSystem ps = sacrificeAltar.transform.GetChild(0).GetChild(2).GetComponentInChildren<ParticleSystem>();
                    ps.Play();
                    sacrificeCell.gameObject.SetActive(false);
                    // After "Sacrifice", the altar idles with particles playing until the next
                    // left click, which starts the "Out_Sacrifice" exit.
                    StartCoroutine(WaitForClick(delegate {
                        StartEndAnimation(sacrificeAltar, "Out_Sacrifice");
                        ps.Stop();
                    }));
                };
                anim.AnimationState.Event += delegate (TrackEntry tr, Event ev)
                {
                    ParticleSystem ps = sacrificeAltar.transform.GetChild(0).GetChild(0).GetComponentInChildren<ParticleSystem>();
                    ps.Play();
                    sacrificeCell.hoverPortrait.enabled = false;
                };
                UIUnit jUnit = unit;
                Inventory inventory = GameMenuUIController.me.inventory;
                items = new List<Item>();
                // Each of the unit's first four items becomes its merged artefact at the same
                // rarity. The artefact is shown in sacrificeCells[i] and added to the inventory
                // now, before any animation ends. The unit must have at least four items.
                for (int i = 0; i < 4; i++)
                {
                    Item item = jUnit.items[i];
                    Item ingredient = ItemGenerator.Generate(Item.GetMergedArtefact(item.sid), item.rare);
                    items.Add(ingredient);
                    sacrificeCells[i].Init(SpritesLoader.LoadInventoryElem("slot"),
                    SpritesLoader.LoadRareBG(ingredient.rare.ToString()),
                    SpritesLoader.LoadInventoryElem(ingredient.sid),
                    ingredient.GetHeader(), ingredient.GetDescrition());
                    inventory.AddItem(ingredient);
                }
            }
            else
            {
                // With no ally placed, the altar leaves directly through "Out_Empty".
                StartEndAnimation(sacrificeAltar, "Out_Empty");
            }
        }
        IEnumerator WaitForClick(Action onClick)
        {
            // Checked once per frame and resumes on the first frame with a left mouse press;
            // onClick then runs once.
            yield return new WaitUntil(delegate { return Input.GetMouseButtonDown(0); });
            onClick();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            DragAndDropController.Instance.OnEndDrag(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only a left-button drag is started, while drag and end-drag events are forwarded
            // whatever the button.
            if (eventData.button == PointerEventData.InputButton.Left) {
                DragAndDropController.Instance.OnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            DragAndDropController.Instance.OnDrag(eventData);
        }
        /// <summary>
        /// Clones pref under the same parent, frees the clone from its bone and draws it 50 orders
        /// higher. Each frame the clone grows in scale and loses alpha by frame time / time. For
        /// time 0.8, after about 0.8 s a scale of 1 reaches about 2 and alpha goes from 1 to about
        /// 0, and then the clone is destroyed.
        /// </summary>
        IEnumerator ZoomIn(Transform pref, float time)
        {
            Transform instance = Instantiate(pref, pref.parent);
            Destroy(instance.GetComponentInChildren<BoneFollower>());
            float currentTime = 0;
            SpriteRenderer[] renderers = instance.GetComponentsInChildren<SpriteRenderer>();
            Array.ForEach(renderers, r => r.sortingOrder += 50);
            while(time > currentTime)
            {
                float dA = Time.smoothDeltaTime / time;
                instance.localScale +=Vector3.one * dA;
                Array.ForEach(renderers, r => r.color -= new Color(0, 0, 0, dA));
                currentTime += Time.smoothDeltaTime;
                yield return null;
            }
            Destroy(instance.gameObject);
        }
        /// <summary>
        /// Lowers alpha on pref's own renderers over time seconds, as in ZoomIn, without cloning,
        /// scaling or destroying.
        /// </summary>
        IEnumerator FadeOut(Transform pref, float time)
        {
            float currentTime = 0;
            SpriteRenderer[] renderers = pref.GetComponentsInChildren<SpriteRenderer>();
            while (time > currentTime)
            {
                float dA = Time.smoothDeltaTime / time;
                Array.ForEach(renderers, r => r.color -= new Color(0, 0, 0, dA));
                currentTime += Time.smoothDeltaTime;
                yield return null;
            }
        }


        /// <summary>
        /// With an ally placed, the button reads "Sacrifice" and the cell shows the ally's
        /// portrait; with null it reads "Skip" and shows the "empty" portrait.
        /// </summary>
        Sprite OnSetAllyToSacrificeAltar(UIUnit unit, int num)
        {
            if (unit != null) {
                sacrificeButton.GetComponentInChildren<TextMesh>().text = LocKit.Get("Sacrifice", false).text;
                return SpritesLoader.LoadAllyPortrait(unit.sid);
            }
            sacrificeButton.GetComponentInChildren<TextMesh>().text = LocKit.Get("Skip", false).text;
            return SpritesLoader.LoadAllyPortrait("empty");
        }
    }
}
