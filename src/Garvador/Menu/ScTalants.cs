/*
 * Builds the talent screen: on enable it registers itself as the static instance and creates one
 * CAUiTalantButton per talent of each of three trees, keeping them in a list for refreshes and a
 * sid dictionary for line lookups. Node positions come from the tier rings' sizes and a 120-degree
 * sector per tree, and per-tree rune and shadow images reflect which tiers are opened and
 * unlocked.
 */
using Garvador;
using Garvador.System;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Menu
{
    public class ScTalants : MonoBehaviour
    {
        [Serializable]
        public class TreeGraphics
        {
            public Image[] tierRunes;
            public Image[] tierShadow;
            public Sprite activeLine;
            public string tree;
        }

        public static ScTalants me;

        public GameObject panelForLines;
        public Text textExpPoints;
        public List<TreeGraphics> graphics; // 3 tress
        public RectTransform[] tiers;

        public GameObject prefab;
        public Transform parent;
        List<GameObject> listGoTalants = new List<GameObject>();
        List<CAUiTalantButton> listButtonTalants = new List<CAUiTalantButton>();
        Dictionary<string, CAUiTalantButton> dictTalants = new Dictionary<string, CAUiTalantButton>();

        public void OnEnable()
        {
            // Set first: nodes created below call back through ScTalants.me while drawing their
            // lines.
            me = this;

            var sound = ISoundGiver.me.GetSound("ui_open_abil");
            SoundManager.PlaySet(null, sound);
            OpenTree("alchemy");
            OpenTree("magic");
            OpenTree("tactics");
            UpdateTalantsPoint();
        }

        public void OpenTree(string _tree)
        {
            // One flag per tier 0..3, set when any talent of that tier is open; talent tiers must
            // stay within that range.
            bool[] showTier = new bool[4] { false, false, false, false };

            TalantConfig[] talants = Configs.TalantsByTree(_tree);
            // Sector index: alchemy 0, tactics 2, any other name 1.
            int tree = _tree == "tactics" ? 2 : _tree == "alchemy" ? 0 : 1;
            foreach (var tal in talants)
            {
                PushTalant(tal, tree);
                if (GameData.Instance().IsTalantOpen(tal.sid)) showTier[tal.tier] = true;
            }
            var graph = graphics.Find((gr) => { return gr.tree == _tree; });
            var tierUnlock = GameData.Instance().GetTalantOpenTier(_tree);
            for (int i = 0; i < 4; i++)
            {
                graph.tierRunes[i].enabled = showTier[i];
                // Shadows cover every tier above the unlocked tier; e.g. unlocked tier 1 shadows
                // tiers 2 and 3.
                graph.tierShadow[i].enabled = tierUnlock < i;
            }
            // Redraws all nodes built so far, adding lines to talents that were not yet registered
            // when earlier nodes were initialized.
            UpdateStatus();
        }

        public void UpdateTalantsPoint()
        {
            textExpPoints.text = string.Empty + GameData.Instance().data.talantsPoint;
        }

        public void SetTopLevelBookmark(GameObject _g)
        {
            _g.transform.SetAsLastSibling();
            Button button = _g.GetComponent<Button>();
            var buttonColors = button.colors;

            buttonColors.normalColor = new Color(1, 1, 1, 1);
            button.colors = buttonColors;
        }

        private void PushTalant(TalantConfig _talant, int tree)
        {
            GameObject go = Res.Instance().InstPref("ui/talantButton");
            CAUiTalantButton butt = go.GetComponentInChildren<CAUiTalantButton>();
            var pos = Instantiate(go, transform);
            Destroy(pos);
            butt.Init(_talant, parent, GetSprite(_talant.sid), GetTalentCoordinates(_talant.tier, _talant.pos, tree));
            listGoTalants.Add(go);
            listButtonTalants.Add(butt);
            // A repeated sid replaces the earlier button in lookups while both stay in the refresh
            // list.
            dictTalants[_talant.sid] = butt;
        }

        private Sprite GetSprite(string sid)
        {
            return SpritesLoader.LoadTalantIcon(sid);
        }

        public void UpdateStatus()
        {
            foreach (var b in listButtonTalants)
            {
                b.UpdateStatus();
            }
            Canvas.ForceUpdateCanvases();
        }

        public CAUiTalantButton GetTalantButtonBySid(string _sid)
        {
            if (dictTalants.TryGetValue(_sid, out var cAUiTalantButton))
                return cAUiTalantButton;
            else return null;
        }

        /// <summary>
        /// Called after a talent opens; tier 3 has no next tier, hence the guard.
        /// </summary>
        internal void UpdateGraphics(TalantConfig tal)
        {
            var graph = graphics.Find((gr) => { return gr.tree == tal.tree; });
            graph.tierRunes[tal.tier].enabled = true;
            if (tal.tier < 3) graph.tierShadow[tal.tier + 1].enabled = false;

        }

        /// <summary>
        /// Radius is the average of the half-heights of rings tier and tier+1, so tiers needs an
        /// entry at tier+1. The angle is pos times 120 degrees plus 30, 150 or 270 degrees for
        /// trees 0, 1, 2; e.g. tree 0, pos 0.5 gives 60 + 30 = 90 degrees, straight up.
        /// </summary>
        private Vector2 GetTalentCoordinates(int tier, float pos, int tree)
        {
            float dist = (tiers[tier].rect.height + tiers[tier + 1].rect.height) / 4;
            float angle = Mathf.PI * 2 * pos / 3 + Mathf.PI * (1 + 4 * tree) / 6;

            Vector2 ret = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * dist;

            return ret;
        }
    }
}
