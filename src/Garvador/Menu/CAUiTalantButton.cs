/*
 * Draws and drives one talent node on the talent screen. Init places the node's parent object
 * under the given container, and UpdateStatus sets its interactable state, chain overlay, tint and
 * the connector lines to each talent listed in its config's request. OnButton tries to open the
 * talent through GameData and, on success, asks ScTalants.me to refresh every node and the tier
 * graphics. Lines are looked up through ScTalants.me and placed on its line panel, so that static
 * must be set before any node updates.
 */
using Garvador;
using Iratus.GameMenu;
using Garvador.System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvador.Menu
{
    public class CAUiTalantButton : AHintable
    {

        public GameObject chain;

        TalantConfig talantConfig;
        Image image;
        Button button;

        /// <summary>
        /// Line objects this node created; UpdateStatus destroys them before drawing new ones, so
        /// repeated refreshes never stack copies.
        /// </summary>
        List<GameObject> listLines = new List<GameObject>();

        public override bool shouldHint => true;

        /// <summary>
        /// The component sits on a child of the node: name, icon, position and parent are set on
        /// the parent object, while the Button is read from this object. UpdateStatus runs last, so
        /// lines reach only nodes already registered with ScTalants.
        /// </summary>
        public void Init(TalantConfig _config, Transform _parent, Sprite icon, Vector2 pos)
        {
            talantConfig = _config;
            base.transform.parent.gameObject.name = "talant " + _config.sid;
            image = base.transform.parent.GetComponent<Image>();
            image.sprite = icon;

            RectTransform rt = base.transform.parent.GetComponent<RectTransform>();
            rt.SetParent(_parent);
            rt.localScale = Vector3.one;
            button = base.GetComponent<Button>();

            rt.anchoredPosition = pos;

            UpdateStatus();
        }

        public void UpdateStatus()
        {
            // Unavailability overrides every GameData state, so the node stays locked even if it
            // is already opened.
            if (talantConfig.temporalyUnavalaible)
            {
                button.interactable = false;
                chain.SetActive(true);
            }
            else
            {
                if (GameData.Instance().IsTalantOpen(talantConfig.sid))
                {
                    button.interactable = true;
                    var buttonColors = button.colors;
                    // An opened node stays interactable, and its chain still shows when
                    // IsTalantCanBeOpen fails for it.
                    chain.SetActive(!GameData.Instance().IsTalantCanBeOpen(talantConfig.sid));
                    var disableColor = new Color(0.5f, 0.5f, 0.5f, 0f);
                    buttonColors.normalColor = disableColor;
                    buttonColors.highlightedColor = disableColor;
                    buttonColors.pressedColor = disableColor;
                    button.colors = buttonColors;
                }
                else if (GameData.Instance().IsTalantCanBeOpen(talantConfig.sid) &&
                    GameData.Instance().GetTalantOpenTier(talantConfig.tree) >= talantConfig.tier)
                {
                    chain.SetActive(false);
                    button.interactable = true;

                    var buttonColors = button.colors;
                    buttonColors.normalColor = new Color(1, 1, 1, 1);
                    buttonColors.highlightedColor = new Color(1, 1, 1, 0.5f);
                    buttonColors.pressedColor = new Color(1, 1, 1, 0);
                    button.colors = buttonColors;
                }
                else
                {
                    button.interactable = false;
                    chain.SetActive(true);
                }
            }
  

            ReleaseLines();
            if (talantConfig.request != null)
            {
                foreach (var s in talantConfig.request)
                {
                    // Request entries equal to "demo" draw no line.
                    if (s != "demo")
                    {
                        PushLine(s);
                    }
                }
            }
        }

        public void ReleaseLines()
        {
            for (int i = 0; i < listLines.Count; i++)
            {
                Destroy(listLines[i]);
            }
            listLines.Clear();
        }

        /// <summary>
        /// Draws a bar from this node to the node with sid _to. The pivot is top-centre and the
        /// height is the distance, so rotating by the direction angle plus 90 degrees makes it hang
        /// toward the target; e.g. a target straight to the right gives 0 + 90 = 90, turning the
        /// downward bar to point right.
        /// </summary>
        void PushLine(string _to)
        {
            var btnTo = ScTalants.me.GetTalantButtonBySid(_to);

            // A target with no registered button gets no line here; a later UpdateStatus, once it
            // exists, draws it.
            if (btnTo == null)
                return;

            Vector2 to = btnTo.transform.parent.GetComponent<RectTransform>().anchoredPosition;
            Vector2 from = transform.parent.GetComponent<RectTransform>().anchoredPosition;

            Vector2 from2 = to - from;
            float magnitude = from2.magnitude;
            from2.Normalize();
            float angle = Mathf.Atan2(from2.y, from2.x) * Mathf.Rad2Deg + 90;
            GameObject line = new GameObject("line to " + _to);
            line.transform.SetParent(ScTalants.me.panelForLines.transform);
            listLines.Add(line);

            line.transform.localPosition = Vector3.zero;
            var img = line.AddComponent<Image>();
            // Off so the bar does not intercept clicks meant for the buttons.
            img.raycastTarget = false;

            var rt = line.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(22, magnitude);
            rt.anchoredPosition = from;
            rt.localScale = Vector3.one;
            rt.localEulerAngles = new Vector3(0, 0, angle);

            // Tree-coloured sprite only when the required talent is open and this tree's unlocked
            // tier reaches this node's tier; otherwise the shared inactive sprite.
            if (GameData.Instance().IsTalantOpen(_to) &&
                GameData.Instance().GetTalantOpenTier(talantConfig.tree) >= talantConfig.tier)
            {
                img.sprite = SpritesLoader.LoadTalantLine(talantConfig.tree);
            }
            else
            {
                img.sprite = SpritesLoader.LoadTalantLine("inactive");
            }

        }

        /// <summary>
        /// Sounds and refreshes happen only when the tier is reached and GameData.TalantOpen
        /// returns true.
        /// </summary>
        public void OnButton()
        {
            GameMenuUIController.me.CrashIdleTime();
            if (GameData.Instance().GetTalantOpenTier(talantConfig.tree) >= talantConfig.tier)
            {
                if (GameData.Instance().TalantOpen(talantConfig.sid))
                {
                    SoundManager.PlaySet(null, ISoundGiver.me.GetSound("iratus_new_ability"));
                    SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Learning a Skill"));
                    ScTalants.me.UpdateStatus();
                    ScTalants.me.UpdateGraphics(talantConfig);
                }
            }
            else Debug.Log("Talant tier dont open");
            // Clears UI selection so the clicked button does not keep its selected state; the
            // points label updates whether or not opening succeeded.
            EventSystem.current.SetSelectedGameObject(null);
            ScTalants.me.UpdateTalantsPoint();
        }

        protected override string GetHintHeader()
        {
            return LocKit.Get(talantConfig.name).text;
        }

        /// <summary>
        /// For an unopened talent, one red line per unmet condition (prerequisites, tier,
        /// talantsPoint not above the tier), then the unavailable notice, a blank line if any
        /// warning was added, the description, and a blue mana-cost line when Configs.Magic has an
        /// entry for this sid.
        /// </summary>
        protected override string GetHintDesc()
        {
            string desc = string.Empty;

            if (!(GameData.Instance().IsTalantOpen(talantConfig.sid)))
            {
                if (!GameData.Instance().IsTalantCanBeOpen(talantConfig.sid))
                {
                    desc += $"<color=#ff0000ff>{LocKit.Get("reqTalDontOpen")}</color>\n";
                }
                if (GameData.Instance().GetTalantOpenTier(talantConfig.tree) < talantConfig.tier)
                {
                    desc += $"<color=#ff0000ff>{LocKit.Get("tierDontOpen")}</color>\n";
                }
                if (GameData.Instance().data.talantsPoint <= talantConfig.tier)
                {
                    desc += $"<color=#ff0000ff>{LocKit.Get("talPointsOver")}</color>\n";
                }
            }
            if (talantConfig.temporalyUnavalaible) desc += $"<color=#ff0000ff>{LocKit.Get("unavalaibleTal_desc")}</color>\n";
            if (!ArrayUtils.IsNullOrEmpty(desc)) desc += "\n";

            desc += LocKit.Get(talantConfig.desc).text;
            var magic = Configs.Magic(talantConfig.sid);
            if(magic != null)
                desc +=$"\n\n<color=#218DECFF>{string.Format(LocKit.Get("manaCost").text, magic.cost)}</color>";
            return desc;
        }
    }
}
