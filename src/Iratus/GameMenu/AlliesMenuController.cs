/*
 * Keeps a 16-slot roster of allied units split into four squads of four, shows it through
 * AllyPortrait children, and tracks which squad goes to battle. Init builds the portraits from the
 * saved unit list through LoadAllies. After that, portrait callbacks write changes back into the
 * slot array, and every SquadNum assignment republishes the chosen squad's units to
 * GLOBAL.Instance.UnitsForBattle. After a battle, units that stayed out of it are healed by a
 * share of their max health. GetSave turns the slots back into the saved array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Garvador;
using Garvador.System;
using UnityEngine.EventSystems;
using Garvador.Battle;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace Iratus.GameMenu
{
    public class AlliesMenuController : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// One portrait per slot, in child order; SetAlliesView and the heal code index it 0–15, so
        /// at least 16 are expected.
        /// </summary>
        private AllyPortrait[] allyPortraits;
        /// <summary>
        /// Portrait sprites keyed by unit sid, filled lazily by GetSprite.
        /// </summary>
        private Dictionary<string, Sprite> avatars;
        public UnityEngine.UI.Button[] squadChoosers;
        public RectTransform choosenSquadViewer;
        /// <summary>
        /// Flat slot array: squad p owns indices p*4 to p*4+3, so squad 2 is slots 8–11. Empty
        /// slots are null.
        /// </summary>
        Garvador.UIUnit[] allies = new UIUnit[16];
        public Animator squadSelectorsAnim;
        /// <summary>
        /// Gates the SquadNum setter; separate from isInitialized, which only stops Init from
        /// running twice.
        /// </summary>
        private bool alreadyInit = false;
        /// <summary>
        /// Units paired with their portraits to heal after a battle; it stays null until
        /// FindUnitsForHeal first runs, and LoadAllies reads that null to decide whether to
        /// schedule the heal.
        /// </summary>
        private List<KeyValuePair<UIUnit, AllyPortrait>> unitsForHeal;
        private bool isInitialized = false;
        
        public int SquadNum
        {
            get { return GameData.Instance().data.squad; }
            // Writes are dropped before init and for values outside 0–3; a valid write stores the
            // squad, republishes its units for battle and sets the fromGLOBAL flag.
            set
            {
                if (!alreadyInit)
                    return;
                if (value< 4 && value >= 0)
                {
                    GameData.Instance().data.squad = value;
                    GLOBAL.Instance.UnitsForBattle = GetPack(value);
                    GameData.Instance().data.fromGLOBAL = true;
                }
            }
        }

        /// <summary>
        /// Runs once: collects the portraits, creates the sprite cache, then loads the roster.
        /// </summary>
        public void Init()
        {
            if(!isInitialized)
            {
                allyPortraits = GetComponentsInChildren<AllyPortrait>();
                isInitialized = true;
                avatars = new Dictionary<string, Sprite>();
                LoadAllies();
                alreadyInit = true;
            }
        }

        /// <summary>
        /// Returns false without animating when every squad is empty; otherwise plays In and keeps
        /// the current squad if it has units, else selects the first squad that does.
        /// </summary>
        public bool OpenSquadSelectors()
        {
            if (!HasUnits())
                return false;
            squadSelectorsAnim.enabled = true;
            squadSelectorsAnim.Play("In");
            if (PackHasUnits(SquadNum))
                SetSquad(SquadNum);
            else
                for (int x = 0; x < 4; x++)
                {
                    if (PackHasUnits(x))
                    {
                        SetSquad(x);
                        break;
                    }
                }
            return true;
        }

        public bool HasUnit(string sid)
        {
            return Array.Exists(allies, (ally) => { return ally != null && ally.sid == sid; });
        }

        public void SwitchAnimController()
        {
            squadSelectorsAnim.enabled = false;
        }

        public void OnMapClose()
        {
            squadSelectorsAnim.enabled = true;
            squadSelectorsAnim.Play("Out");
        }

        /// <summary>
        /// Empty squads are refused; the highlight moves onto the matching chooser, so
        /// squadChoosers needs an entry for each index 0–3.
        /// </summary>
        public void SetSquad(int squadNum)
        {
            if (!PackHasUnits(squadNum))
            {
                return;
            }
            SquadNum = squadNum;
            choosenSquadViewer.position = squadChoosers[squadNum].transform.position;
        }

        public bool HasUnits()
        {
            for (int i = 0; i < 4; i++)
            {
                if (PackHasUnits(i))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads slots pack*4 to pack*4+3 directly, so pack must be 0–3.
        /// </summary>
        public bool PackHasUnits(int pack)
        {
            int startPosition = pack * 4;
            for (int i = 0; i < 4; i++)
            {
                if (allies[i + startPosition] != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds ressurection × MaxHealth, capped at the missing health. Example: MaxHealth 100,
        /// Health 40, factor 0.3 gives 30 (Health 70); factor 1 gives clamp(100, 0, 60) = 60, a
        /// full heal. Null and full-health units are skipped; the number shown is truncated to an
        /// int.
        /// </summary>
        public void HealUnit(UIUnit _unit, AllyPortrait _portrait, float ressurection)
        {
            if (_unit == null || _unit.Health == _unit.MaxHealth)
                return;
            float hp = Mathf.Clamp(ressurection * _unit.MaxHealth, 0, _unit.MaxHealth - _unit.Health);
            _unit.Health += hp;
            PlayFxString(_portrait.transform.position, ((int)hp).ToString(), "fx/HealthNumbers");
            _portrait.SetElem(_unit);
        }

        public void PlayFxString(Vector3 pos,string _text, string _prefab)
        {
            GameObject go = Res.Instance().InstPref(_prefab);
            var text = go.GetComponent<CADmgNumbers>();
            text.SetText(string.Empty + _text);
            Renderer rendererText = text.textMesh.GetComponent<Renderer>();
            rendererText.sortingLayerName = "fx";
            rendererText.sortingOrder = 9999;
            Camera cam = Array.Find(Camera.allCameras, (Camera camera) => camera.name == "CameraMapUI");
            rendererText.gameObject.SetActive(false);
            Transform tr = go.transform;
            tr.localEulerAngles = Vector3.zero;
            // Offset from the map UI camera: for pos (1,2,3) and camera (0,0,-10), pos minus
            // (0,9,-11) is (1,-7,14), so the result is (1,-7,4).
            tr.position = pos - new Vector3(0, 9, -11) + cam.transform.position;
            tr.localScale = Vector3.one;

            Transform trPS = go.GetComponentInChildren<ParticleSystem>().transform;
            trPS.localScale /= 4f;
            trPS.localPosition = new Vector3(0, 8, 0);
            Renderer rendererPS = trPS.GetComponent<Renderer>();
            // One above the text's 9999, so the particles sort over the number.
            rendererPS.sortingOrder = 10000;
        }

        Sprite GetSprite(string sid)
        {
            Sprite s;
            if (avatars.TryGetValue(sid, out s))
                return s;
            s = SpritesLoader.LoadAllyPortrait(sid);
            avatars.Add(sid, s);
            return s;
        }

        /// <summary>
        /// Rebuilds slots and portraits from the saved allUnits array, keeping positions: null
        /// entries and units with an empty sid become null slots. Returns before changing anything
        /// when the saved array is null.
        /// </summary>
        public void LoadAllies()
        {
            UIUnit[] units = GameData.Instance().data.allUnits;
            List<UIUnit> ally = new List<UIUnit>();

            if (units == null)
                return;

            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] != null && !string.IsNullOrEmpty(units[i].sid))
                    ally.Add(units[i]);
                else
                    ally.Add(null);
            }
            // Blocks the SquadNum writes made by portrait callbacks during the rebuild; it is set
            // back to true before CheckSquad, whose switch to a squad with units must land.
            alreadyInit = false;
            SetAlliesView(ally);
            // A nonzero battleResultToMap marks a return from battle. The heal is scheduled only
            // while unitsForHeal is still null, that is on the first such load, and fires 0.5 s
            // later, after FindUnitsForHeal below has filled the list.
            if (GameData.Instance().data.battleResultToMap != 0)
            {
                if (unitsForHeal == null)
                    GLOBAL.Invoke(HealAllUnits, 0.5f);
                FindUnitsForHeal(ally);
            }
            alreadyInit = true;
            CheckSquad();
        }

        /// <summary>
        /// Collects occupied slots whose unit is not in UnitsForBattle, paired with the portrait at
        /// the same index. If UnitsForBattle is null the list stays empty, so the scheduled heal
        /// does nothing.
        /// </summary>
        void FindUnitsForHeal(List<UIUnit> units)
        {
            unitsForHeal = new List<KeyValuePair<UIUnit, AllyPortrait>>();
            List<UIUnit> packUnits = GLOBAL.Instance.UnitsForBattle;
            if (packUnits == null)
                return; //not after battle
            int limit = 16;
            for (int i = 0; i < limit; i++)
            {
                if (units.Count > i)
                    if (units[i] != null) //don't null filtering earlier because later we use idx explicit
                        if (!packUnits.Contains(units[i]))
                            unitsForHeal.Add(new KeyValuePair<UIUnit, AllyPortrait>(units[i], allyPortraits[i]));
            }
        }

        /// <summary>
        /// Heals each collected unit by the configured fraction, then replaces UnitsForBattle with
        /// an empty list.
        /// </summary>
        void HealAllUnits()
        {
            float ressurectionPercent = Configs.Instance().dropConfig.hpRessurection;
            foreach (KeyValuePair<UIUnit, AllyPortrait> kvp in unitsForHeal)
            {
                HealUnit(kvp.Key, kvp.Value, ressurectionPercent);
            }
            GLOBAL.Instance.UnitsForBattle = new List<UIUnit>();
        }

        /// <summary>
        /// Fully heals the squad's four slots, with empty ones skipped by HealUnit, then writes the
        /// roster back to the save.
        /// </summary>
        public void HealSquad(int squadNum)
        {
            int startLimit = (squadNum + 1) * 4;
            int startIdx = squadNum * 4;
            for (int i = startIdx; i < startLimit; i++)
            {
                HealUnit(allies[i], allyPortraits[i], 1f);
            }
            GameData.Instance().data.allUnits = GetSave();
        }

        /// <summary>
        /// Squad 1, position 2 maps to slot 6.
        /// </summary>
        public bool AddAlly(UIUnit unit, int packNum, int allyNum)
        {
            return AddAlly(unit, packNum * 4 + allyNum);
        }

        public bool AddAlly(UIUnit unit, int allyNum)
        {
            if (allyNum < 16)
            {
                allies[allyNum] = unit;
                return true;
            }
            return false;
        }

        void SetAlliesView(List<UIUnit> units)
        {
            for (int i = 0; i < 16; i++)
            {
                allyPortraits[i].Init(OnPanelChange, true);
                if (units.Count > i && units[i] != null)
                    allyPortraits[i].SetElem(units[i]);
                else
                    allyPortraits[i].SetPlace();
            }
        }

        /// <summary>
        /// Portrait callback: stores the slot's new unit and reassigns SquadNum to itself so the
        /// setter republishes the current squad's units. Returns the unit's avatar, or the "empty"
        /// sprite for a vacated slot.
        /// </summary>
        Sprite OnPanelChange(UIUnit unit, int index)
        {
            AddAlly(unit, index);
            SquadNum = SquadNum;
            if(unit != null)
                return GetSprite(unit.sid);
            return GetSprite("empty");
        }

        public bool CanAddAlly()
        {
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (allies[i] == null)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hands the unit to the portrait of the first null slot; the slot array itself is not
        /// written here.
        /// </summary>
        public bool AddAlly(UIUnit unit)
        {
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (allies[i] == null)
                    {
                        allyPortraits[i].SetElem(unit);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same slot search as AddAlly, then animates a drag from startPosition to that portrait
        /// using its drag size and get/set callbacks.
        /// </summary>
        public bool AddAllyWithAnim(UIUnit unit, Vector2 startPosition)
        {
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (allies[i] == null)
                    {
                        AllyPortrait portrait = allyPortraits[i];
                        allyPortraits[i].SetElem(unit);
                        DragAndDropController.Instance.StartDragAnimation(startPosition, (Vector2)portrait.transform.position, portrait.dragWindowSize, portrait.GetItemForDrag, portrait.SetItemByDrag);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null for packs outside 0–3; otherwise the pack's occupied slots in order, which may be
        /// an empty list.
        /// </summary>
        public List<UIUnit> GetPack(int packNum)
        {
            if (packNum < 0 || packNum >= 4)
                return null;
            List<UIUnit> units = new List<UIUnit>();
            int startIdx = packNum * 4;
            for (int i = 0; i < 4; i++)
            {
                if (allies[startIdx + i] != null)
                    units.Add(allies[startIdx + i]);
            }
            return units;
        }

        /// <summary>
        /// Copies all 16 slots, nulls included, so slot positions survive a save and reload.
        /// </summary>
        public UIUnit[] GetSave()
        {
            List<UIUnit> pack = new List<UIUnit>();
            foreach (UIUnit unit in allies)
            {
                pack.Add(unit);
            }
            return pack.ToArray();
        }

        public void OnPointerClick(PointerEventData eventData)
        {

        }

        /// <summary>
        /// If the current squad is empty, switches to the first squad with units, and closes the
        /// map when no squad has any.
        /// </summary>
        public void CheckSquad()
        {
            if(!PackHasUnits(SquadNum))
            {
                for (int i = 0; i < 4; i++)
                {
                    if (PackHasUnits(i))
                    {
                        SetSquad(i);
                        return;
                    }
                }
                GameMenuUIController.me.CloseMap();
            }
        }
    }
}
