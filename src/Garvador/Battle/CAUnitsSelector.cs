/*
 * Shows fading, pulsing target markers over the units an ability can hit. UpdateSelector stores
 * the target type and starts a fade out. When the alpha reaches zero, SetupSprite destroys the old
 * markers and spawns new ones, and the alpha then rises back to full and pulses. HideSelector only
 * fades the markers out. Process runs every frame, advances this state machine and writes the
 * resulting alpha into the cached sprite renderers of the markers.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Garvador.System;


namespace Garvador.Battle
{
    public class CAUnitsSelector : MonoBehaviour
    {
        /// <summary>
        /// Hided keeps alpha at zero, GoShow and the two hide states ramp alpha at showSpeed per
        /// second, and Showed pulses.
        /// </summary>
        enum EStatus
        {
            Hided,
            GoShow,
            Showed,
            GoHide,
            GoHideAndReShow,
        }

        EStatus status = EStatus.Hided;

        /// <summary>
        /// The color is white, so the markers keep their sprite colours and only the alpha changes.
        /// </summary>
        Color color = new Color(1, 1, 1, 0);

        float        fShowProcess = 0;
        /// <summary>
        /// At 5 per second, a full fade from 1 to 0, or back, takes 0.2 seconds.
        /// </summary>
        float        showSpeed = 5;

        float        showTime = 0;

        SpriteRenderer[] spRenderers;

        public List<GameObject> goObjects = new List<GameObject>();

        string targetType = string.Empty;
        // Use this for initialization
        void Start()
        {

        }


        // Update is called once per frame
        void Update()
        {
            Process(Time.smoothDeltaTime);
        }

        void Process(float dt)
        {
            switch (status)
            {
                case EStatus.Showed:
                    showTime += Time.smoothDeltaTime;
                    // Alpha swings between 0.7 and 1: at showTime 0 it is 1, and near 0.785
                    // seconds it bottoms out at 0.7.
                    fShowProcess = 0.7f + Mathf.Abs(Mathf.Cos(showTime * 2)) * 0.3f;
                    break;

                case EStatus.GoShow:
                    fShowProcess += dt * showSpeed;
                    if (fShowProcess >= 1)
                    {
                        status = EStatus.Showed;
                        // Alpha is clamped to 1 and showTime is reset, so the pulse starts at full
                        // alpha without a jump.
                        fShowProcess = 1;
                        showTime = 0;
                    }
                    break;

                case EStatus.GoHideAndReShow:
                    fShowProcess -= dt * showSpeed;
                    if (fShowProcess <= 0)
                    {
                        status = EStatus.GoShow;
                        fShowProcess = 0;
                        // Markers are rebuilt while alpha is zero, so the swap happens while they
                        // are invisible.
                        SetupSprite();
                    }
                    break;

                case EStatus.GoHide:
                    fShowProcess -= dt * showSpeed;
                    if (fShowProcess <= 0)
                    {
                        status = EStatus.Hided;
                        fShowProcess = 0;

                    }
                    break;

            }

            // Alpha is written every frame, even while idle, so markers that were just built take
            // on the current alpha at once.
            color.a = fShowProcess;

            if (spRenderers != null)
            {
                for (int i = 0; i < spRenderers.Length; i++)
                {
                    spRenderers[i].color = color;
                }
            }
        }

        public void HideSelector()
        {
            status = EStatus.GoHide;
        }

        void SetupSprite()
        {
            // Old markers are detached before Destroy. Destroy takes effect only later in the
            // frame, and without the detach the GetComponentsInChildren call at the end would
            // still collect their renderers.
            for (int i = 0; i < goObjects.Count; i++)
            {
                goObjects[i].transform.SetParent(null);
                GameObject.Destroy(goObjects[i]);
            }
            goObjects = new List<GameObject>();


            spRenderers = null;


            List<CAUnitPlace> listTargetPlaces    = new List<CAUnitPlace>();
            List<CAUnitPlace> listTargetPlacesAtk = new List<CAUnitPlace>();


            // These target types get grouped markers, where adjacent slots share one wide prefab;
            // any other type gets one marker per target unit.
            bool buffSpell = "aoe" == targetType ||
                             "rnd" == targetType ||
                             "friend1enemy2" == targetType ||
                             "withBuff" == targetType;

            if (buffSpell)
            {
                Unit[] UnitsList = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);

                foreach (Unit u in UnitsList)
                {
                    if (u == null) continue;
                    if (u.IsReleased()) continue;
                    if (u.GetHp() <= 0) continue;


                    // Units not flagged as ability targets get no marker.
                    if (!u.bAbilityTarget) continue;

                    // Enemy slots go to the attack list and friendly slots to the buff list; a
                    // unit occupying several places adds each of them.
                    if (u.IsEnemy())
                    {
                        foreach (CAUnitPlace cup in u.Places)
                        {
                            listTargetPlacesAtk.Add(cup);
                        }
                    }
                    else
                    {
                        foreach (CAUnitPlace cup in u.Places)
                        {
                            listTargetPlaces.Add(cup);
                        }
                    }
                }

                int iPrevPos = 0;
                if (listTargetPlaces.Count > 0)
                {
                    iPrevPos = listTargetPlaces[0].gamePos;
                }

                // Splits the friendly slots into runs, in list order, and starts a new run
                // whenever gamePos jumps forward by more than one. For gamePos 1, 2, 4 this gives
                // clusters [1, 2] and [4], which spawn select_buff_2 and select_buff_1.
                while (listTargetPlaces.Count > 0)
                {
                    List<CAUnitPlace> listCluster = new List<CAUnitPlace>();

                    while (listTargetPlaces.Count > 0)
                    {
                        CAUnitPlace ct = listTargetPlaces[0];
                        int iCurrX = ct.gamePos;

                        if ((iCurrX - iPrevPos) > 1)
                        {
                            // Keeping the breaking slot's position makes it the first member of
                            // the next cluster, because its difference is then zero.
                            iPrevPos = ct.gamePos;
                            break;
                        }
                        else
                        {
                            iPrevPos = ct.gamePos;
                            listTargetPlaces.RemoveAt(0);
                            listCluster.Add(ct);
                        }

                    }

                    if (listCluster.Count == 0)
                    {
                        break;
                    }

                    // The prefab name carries the cluster size, so a prefab is needed for every
                    // run length that can occur.
                    GameObject go = Res.Instance().InstPref("fx/selector/select_buff_" + listCluster.Count);
                    go.SetActive(true);
                    go.transform.SetParent(gameObject.transform, true);
                    go.transform.localScale = Vector3.one;
                    goObjects.Add(go);

                    // The marker is centred at the mean world x of the cluster's places.
                    float fAvgPos = 0;
                    for (int i = 0; i < listCluster.Count; i++)
                    {
                        fAvgPos += listCluster[i].transform.position.x;
                    }
                    fAvgPos /= listCluster.Count;

                    go.transform.localPosition = new Vector3(fAvgPos, 0, 0);
                }

                // --- RED  -------------
                iPrevPos = 0;
                if (listTargetPlacesAtk.Count > 0)
                {
                    iPrevPos = listTargetPlacesAtk[0].gamePos;
                }

                while (listTargetPlacesAtk.Count > 0)
                {
                    List<CAUnitPlace> listCluster = new List<CAUnitPlace>();

                    while (listTargetPlacesAtk.Count > 0)
                    {
                        CAUnitPlace ct = listTargetPlacesAtk[0];
                        int iCurrX = ct.gamePos;

                        // Unlike the friendly pass, this difference is absolute, so a backward
                        // jump of more than one also ends a run.
                        if (Mathf.Abs(iCurrX - iPrevPos) > 1)
                        {
                            iPrevPos = ct.gamePos;
                            break;
                        }
                        else
                        {
                            iPrevPos = ct.gamePos;
                            listTargetPlacesAtk.RemoveAt(0);
                            listCluster.Add(ct);
                        }



                    }

                    // Each attack cluster gets a prefab sized by its member count, with the same
                    // parenting and centring as the buff markers.
                    GameObject go = Res.Instance().InstPref("fx/selector/select_attack_" + listCluster.Count);
                    go.SetActive(true);
                    go.transform.SetParent(gameObject.transform, true);
                    go.transform.localScale = Vector3.one;
                    goObjects.Add(go);

                    float fAvgPos = 0;
                    for (int i = 0; i < listCluster.Count; i++)
                    {
                        fAvgPos += listCluster[i].transform.position.x;
                    }
                    fAvgPos /= listCluster.Count;

                    go.transform.localPosition = new Vector3(fAvgPos, 0, 0);
                }
            }
            else
            {
                Unit[] UnitsList = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);

                foreach (Unit u in UnitsList)
                {
                    if (!u.bAbilityTarget) continue;


                    GameObject go;

                    if (u.IsEnemy())
                    {
                        go = Res.Instance().InstPref("fx/selector/select_attack_1");
                    }
                    else
                    {
                        go = Res.Instance().InstPref("fx/selector/select_buff_1");
                    }

                    go.SetActive(true);
                    go.transform.SetParent(gameObject.transform, true);
                    go.transform.localScale = Vector3.one;
                    goObjects.Add(go);

                    // In this branch there is one marker per targetable unit, placed at the x of
                    // its drawer transform.
                    float fAvgPos = u.drawer.uTransform.position.x;


                    go.transform.localPosition = new Vector3(fAvgPos, 0, 0);
                }
            }

            // Inactive children are included, and this is the set that Process recolours from now
            // on.
            spRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
        }

        public void UpdateSelector(string _t)
        {
            targetType = _t;
            // The current markers fade out first; SetupSprite runs only when alpha reaches zero.
            status = EStatus.GoHideAndReShow;
        }

    }
}
