/*
 * Drives the victory and defeat splash that appears after a battle. Start registers the static
 * instance, begins the Spine "Win_In" intro, and moves the shared UI canvas onto layer 29 with
 * this splash's camera. Init fills in the caption, the player units (up to four) and, on victory,
 * the list of reward cards. Update grows the panel, darkens the background, and runs a small state
 * machine: a short wait, then units appear one by one, then reward cards appear one by one, then
 * it idles. OnBtnClose either loads the "main" scene or, after a victory with mapIndex of 0 or
 * more, opens the bonus item pick and restores the canvas's normal camera and layer.
 */
using UnityEngine;
using System.Collections.Generic;
using Garvador.System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Garvador.Map;
using Spine;
using Spine.Unity;
using System.Linq;

namespace Garvador.Battle {
    public class CAuiBattleEndSplash : MonoBehaviour {

        private enum EAnimState {
            StartWait,
            ProcessShowUnit,
            ProcessShowItems,
            Idle,
        }
        /// <summary>
        /// Set in Start; the reward cards use it for hover popups, so it must exist before they are
        /// hovered.
        /// </summary>
        public static CAuiBattleEndSplash me;
        public Camera uCamera;
        public GameObject uCanvas;
        public SkeletonAnimation skeletonAnimation;
        public SpriteRenderer spriteFon;
        public GameObject goItemContent;
        public GameObject popupFon;
        public Text popupText;
        public Text caption;
        public CAUiBattleEndUnit[] units;

        /// <summary>
        /// Background alpha, which rises from 0 to a cap of 0.8.
        /// </summary>
        float fonAlpha;
        EAnimState animState = EAnimState.StartWait;

        /// <summary>
        /// Delay in seconds before the first unit appears.
        /// </summary>
        private float fTimeWaitLeft = 0.3f;
        private float fTimeToNextUnitShow;
        private int iNextUnit;

        // Use this for initialization
        void Start() {
            me = this;
            uTransform = transform;
            fScale = 0;
            // The scale set in the scene is kept as the target, then the panel starts at zero
            // scale and grows in Update.
            fTargetScale = uTransform.localScale.x;
            uTransform.localScale = Vector3.zero;

            skeletonAnimation.gameObject.SetActive(true);
            skeletonAnimation.gameObject.transform.localScale = Vector3.one;
            skeletonAnimation.AnimationState.SetAnimation(0, "Win_In", false);
            skeletonAnimation.AnimationState.Complete += SpineOnAnimationComplete;

            uCanvas.gameObject.SetActive(true);
            // The shared UI canvas and every child, including inactive ones, are moved to layer 29
            // and drawn by this splash's camera; OnBtnClose reverses both changes.
            int LAYER_UI=29;
            TorroRen.me.uiConstCanvas.gameObject.layer = LAYER_UI;
            Transform[] uTransforms = TorroRen.me.uiConstCanvas.GetComponentsInChildren<Transform>(true);
            foreach (Transform uTransform in uTransforms) {
                uTransform.gameObject.layer = LAYER_UI;
            }
            TorroRen.me.uiConstCanvas.GetComponent<Canvas>().worldCamera = uCamera;

            CAUiPopupInfo.SetCanvas(uCamera,TorroRen.me.uiConstCanvas);
        }

        private void SpineOnAnimationComplete(TrackEntry trackEntry) {
            // Compares the track entry's string form with the animation name; after "Win_In"
            // finishes, "Win_Idle" loops.
            string animationName = trackEntry.ToString();
            if (animationName == "Win_In") {
                skeletonAnimation.AnimationState.SetAnimation(0, "Win_Idle", true);
            }
        }

        /// <summary>
        /// Builds all content hidden; Update reveals it over time.
        /// </summary>
        public void Init(bool _bVictory) {
            bVictory = _bVictory;
            skeletonAnimation.transform.localScale = Vector3.one;
            popupFon.SetActive(false);

            List<Unit> unitsList = TorroRen.me.GetUnitsList();
            playerUnits.Clear();
            // Null and enemy units are skipped, and collection stops at four, matching the four
            // unit slots.
            for (int i = 0; i < unitsList.Count; i++) {
                Unit un = unitsList[i];
                if (un == null) {
                    continue;
                }
                if (un.IsEnemy()) {
                    continue;
                }
                playerUnits.Add(un);
                if (playerUnits.Count == 4) {
                    break;
                }
            }
            for (int i = 0; i < 4; i++) {
                units[i].gameObject.SetActive(false);
            }

            if (_bVictory) {
                caption.text = LocKit.Get("Victory").text;
                {
                    GameObject goItem = Res.Instance().InstPref("ui/endBattleElement");
                    goItem.transform.SetParent(goItemContent.transform);
                    CAUiBattleEndItem vampireItem = goItem.GetComponent<CAUiBattleEndItem>();
                    vampireItem.Init(null, CAUiBattleEndItem.HardCode.MegaResource);
                    listDropItems.Add(vampireItem);
                    goItem.SetActive(false);
                }
                for (int i = 0; i < TorroRen.me.dropGenerator.vapires.Length;i++) {
                    GameObject goItem = Res.Instance().InstPref("ui/endBattleElement");
                    goItem.transform.SetParent(goItemContent.transform);
                    CAUiBattleEndItem vampireItem = goItem.GetComponent<CAUiBattleEndItem>();
                    vampireItem.Init(null, CAUiBattleEndItem.HardCode.Vampire);
                    listDropItems.Add(vampireItem);
                    goItem.SetActive(false);
                }
                // In tutorial mode the first room adds the Bride of Iratus blueprint, and the
                // second room adds the Dark Knight blueprint.
                if (GameData.Instance().data.gameDifficulty== SaveData.GameDifficulty.Tutorial && TutorialData.Instance().data.progress==ETutorialProgress.FirstRoom) {
                    GameObject goItem = Res.Instance().InstPref("ui/endBattleElement");
                    goItem.transform.SetParent(goItemContent.transform);
                    CAUiBattleEndItem vampireItem = goItem.GetComponent<CAUiBattleEndItem>();
                    vampireItem.Init(null, CAUiBattleEndItem.HardCode.Blueprint_BrideOfIratus);
                    listDropItems.Add(vampireItem);
                    goItem.SetActive(false);
                }
                if (GameData.Instance().data.gameDifficulty == SaveData.GameDifficulty.Tutorial && TutorialData.Instance().data.progress == ETutorialProgress.TwoRoom) {
                    GameObject goItem = Res.Instance().InstPref("ui/endBattleElement");
                    goItem.transform.SetParent(goItemContent.transform);
                    CAUiBattleEndItem vampireItem = goItem.GetComponent<CAUiBattleEndItem>();
                    vampireItem.Init(null, CAUiBattleEndItem.HardCode.Blueprint_DarkKnight);
                    listDropItems.Add(vampireItem);
                    goItem.SetActive(false);
                }


                // Three passes set the display order: Iratus items first, then other artefacts,
                // then the remaining items.
                for (int i = 0; i < TorroRen.me.dropGenerator.dropItems.Count; i++) {
                    Item item = TorroRen.me.dropGenerator.dropItems[i];
                    if (!(item is IratusItem)) {
                        continue;
                    }
                    PushItem(item);
                }
                for (int i = 0; i < TorroRen.me.dropGenerator.dropItems.Count; i++) {
                    Item item = TorroRen.me.dropGenerator.dropItems[i];
                    if (!item.isArtefact) {
                        continue;
                    }
                    if (item is IratusItem) {
                        continue;
                    }
                    PushItem(item);
                }
                for (int i = 0; i < TorroRen.me.dropGenerator.dropItems.Count; i++) {
                    Item item = TorroRen.me.dropGenerator.dropItems[i];
                    if (item.isArtefact) {
                        continue;
                    }
                    if (item is IratusItem) {
                        continue;
                    }
                    PushItem(item);
                }
            } else {
                caption.text = LocKit.Get("Defeat").text;
            }
        }

        /// <summary>
        /// Adds a hidden card for a normal item; ProcessShowItems activates it later.
        /// </summary>
        void PushItem(Item item) {
            GameObject goItem = Res.Instance().InstPref("ui/endBattleElement");
            goItem.transform.SetParent(goItemContent.transform);
            CAUiBattleEndItem battleItem = goItem.GetComponent<CAUiBattleEndItem>();
            battleItem.Init(item, CAUiBattleEndItem.HardCode.None);
            listDropItems.Add(battleItem);
            goItem.SetActive(false);
        }

        void Update() {

            // The scale grows at 10 per second; with a target of 1 the panel reaches full size in
            // about 0.1 s.
            if (fTargetScale != fScale) {
                fScale += Time.smoothDeltaTime * 10;
                if (fScale > fTargetScale) {
                    fScale = fTargetScale;
                }
                uTransform.localScale = new Vector3(fScale, fScale, fScale);
            }
            fonAlpha += Time.smoothDeltaTime * 1.5f;
            if (fonAlpha >= 0.8f) {
                fonAlpha = 0.8f;
            }

            spriteFon.color = new Color(0, 0, 0, fonAlpha);

            // Idle and unknown states do nothing; ProcessShowItems is reached only after the units
            // have shown.
            switch(animState){
                case EAnimState.StartWait:
                    fTimeWaitLeft -= Time.smoothDeltaTime;
                    if (fTimeWaitLeft <= 0) {
                        animState = EAnimState.ProcessShowUnit;
                    }
                    break;
                case EAnimState.ProcessShowItems:
                    ProcessShowItems();
                    break;
                case EAnimState.ProcessShowUnit:
                    ProcessUnitShowAnim();
                    break;
            }
        }

        private int iNextItem;
        private float fTimeToNextItem;


        /// <summary>
        /// The timer starts at 0, so the first card appears on the first tick, and each following
        /// card appears 0.1 s later; this state is entered only when the list is not empty.
        /// </summary>
        void ProcessShowItems() {
            fTimeToNextItem -= Time.smoothDeltaTime;
            if (fTimeToNextItem <= 0) {
                listDropItems[iNextItem].gameObject.SetActive(true);
                fTimeToNextItem = 0.1f;
                iNextItem++;
                if (iNextItem >= listDropItems.Count) {
                    animState = EAnimState.Idle;
                }
            }
        }
        public bool bVictory;	//Победа?

        List<Unit> playerUnits = new List<Unit>();

        /// <summary>
        /// The first unit shows at once, and the others follow every 0.25 s.
        /// </summary>
        void ProcessUnitShowAnim() {
            fTimeToNextUnitShow -= Time.smoothDeltaTime;
            if (fTimeToNextUnitShow <= 0) {
                // The guard covers the case of no player units; the index still advances, so the
                // state still moves on.
                if (iNextUnit < playerUnits.Count) {
                    units[iNextUnit].gameObject.SetActive(true);
                    units[iNextUnit].Init(playerUnits[iNextUnit]);
                }
                fTimeToNextUnitShow = 0.25f;
                iNextUnit++;
                // After the last unit, the screen goes to the cards if there are any, otherwise it
                // goes to Idle.
                if (iNextUnit >= playerUnits.Count) {
                    if (listDropItems.Count > 0) {
                        animState = EAnimState.ProcessShowItems;
                    } else {
                        animState = EAnimState.Idle;
                    }

                }
            }
        }

        float fScale;
        float fTargetScale;

        /// <summary>
        /// Passed to the bonus item pick as its onClose, so the main scene loads after the bonus
        /// item is chosen.
        /// </summary>
        void onCloseAddItem() {

            SceneManager.LoadScene("main");

        }
        Transform uTransform;
        List<CAUiBattleEndItem> listDropItems = new List<CAUiBattleEndItem>();

        public void OnBtnClose() {

            // A defeat or a negative mapIndex returns straight to "main"; only a victory on a map
            // offers the bonus pick.
            if (GameData.Instance().data.mapIndex < 0 || !bVictory) {

                SceneManager.LoadScene("main");

            } else {

                CAUiBattleEndAdditionalItem.Init(TorroRen.me.uiCanvas.transform, onCloseAddItem);
                gameObject.SetActive(false);
                CAUiHud.me.EnableControl();
                // Puts back the main camera and the "UI" layer that Start replaced, because this
                // splash is being hidden.
                TorroRen.me.uiConstCanvas.GetComponent<Canvas>().worldCamera = TorroRen.me.cameraMain.uCameraFinal;
                TorroRen.me.uiConstCanvas.gameObject.layer= LayerMask.NameToLayer("UI");
                foreach (Transform child in TorroRen.me.uiConstCanvas.GetComponentsInChildren<Transform>(true)) {
                    child.gameObject.layer = LayerMask.NameToLayer("UI");
                }
            }
        }

        /// <summary>
        /// CAUiPopupInfo.Show takes the text first and the header second, so the arguments are
        /// swapped here.
        /// </summary>
        public void ShowPopup(string _head, string _text){
            CAUiPopupInfo.me.Show(_text,_head);
        }

        public void HidePopup() {
            CAUiPopupInfo.me.Hide();
            popupFon.SetActive(false);
        }

    }
}
