/*
 * Debug panel that, once a cheat flag is set, lets the player add items, Iratus items, allies,
 * mana, souls and talent points and place chosen events on the map. Init runs once from Start and
 * builds the item buttons and dropdown options that the click handlers later read back by index or
 * by option text. Item buttons turn a name into an Item with a rarity taken from the active toggle
 * and an optional perk from the two perk dropdowns, and hand it to the craft window's inventory.
 * The map handler rewrites the node data of a neighbouring map cell according to the chosen event
 * type.
 */
using Garvador.Battle;
using Iratus.GameMenu;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
    public class DebugUI : MonoBehaviour
    {
        public GameObject debugUI;
        public Transform buttons;
        public Transform iratusItemsButtons;
        public ToggleGroup toggle;
        public Toggle isArtefactToggle;

        public Iratus.GameMenu.CraftWindowController craftController;
        public Iratus.Inventory inventory;
        public Iratus.GameMenu.AlliesMenuController alliesController;

        /// <summary>
        /// Set by Init; IratusButtonClicked indexes it with each cloned button's position.
        /// </summary>
        private List<string> items;

        public InputField mapGenIndex;

        public Dropdown convDropdown;
        public Dropdown perkDropdown;
        public Dropdown mapEventType;
        public Dropdown battles;
        public Dropdown events;

        public void OpenDebug()
        {
            // activeInHierarchy is also false while a parent is inactive; in that case the panel
            // is switched on locally.
            if (debugUI.activeInHierarchy)
            {
                debugUI.SetActive(false);
            }
            else
            {
                debugUI.SetActive(true);
            }
        }

        void Start()
        {
            // Without the cheat flag Init never runs and this object's button is made
            // non-interactive, so the panel can't be opened from it.
            if (CACheatCode.cheatActived)
            {
                Init();
            }
            else
            {
                GetComponent<Button>().interactable = false;
            }
        }

        private void Init()
        {
            // One child of buttons is wired and labelled for each entry of itemNames.
            for (int i = 0; i < GLOBAL.Instance.itemNames.Count; i++)
            {
                // Wiring goes through AddListenerHelper so each listener captures its own index
                // parameter rather than the shared loop variable.
                AddListenerHelper(i);

                // buttons needs at least itemNames.Count children, each with a Text on its first
                // child.
                buttons.GetChild(i).transform.GetChild(0).GetComponent<Text>().text = GLOBAL.Instance.itemNames[i];
            }

            items = IratusItem.ITEMS;

            // The first child serves as a template: it is cloned once per Iratus item and then
            // destroyed, so after Init it no longer exists.
            var first = iratusItemsButtons.GetChild(0).GetComponent<Button>();
            for (int i = 0; i < items.Count; i++)
            {
                var copy = Instantiate(first, iratusItemsButtons);
                // Per-iteration copy so each click passes its own button's index.
                var index = i;
                copy.onClick.AddListener(() => { IratusButtonClicked(index); });
                copy.GetComponentInChildren<Text>().text = items[i];
            }

            Destroy(first.gameObject);

            var list = new List<string>();

            // Option 0 is None; ButtonClicked treats value 0 in either perk dropdown as no chosen
            // perk.
            list.Add("None");
            list.AddRange(Configs.Instance().listPerksConvention.Select(c => c.sid));

            convDropdown.ClearOptions();
            convDropdown.AddOptions(list);

            list = new List<string>();
            list.Add("None");
            list.AddRange(Configs.Instance().listPerksAction.Select(c => c.sid));

            perkDropdown.ClearOptions();
            perkDropdown.AddOptions(list);

            battles.ClearOptions();
            // Battles and events are listed by sid; OnPutEventButtonClicked reads the selected
            // text back as that sid.
            battles.AddOptions(Configs.ListBattles().Select(b => b.sid).ToList());

            events.ClearOptions();
            // Events whose status is NotMain are left out.
            events.AddOptions(Configs.ListEvents().Where(e => e.status != MapEventConfig.MapEventStatus.NotMain).Select(e => e.sid).ToList());
        }


        void Update()
        {
            // Each frame any Canvas found under these dropdowns, such as that of an open option
            // list, is put on the fx sorting layer.
            CheckDropdownCanvas(convDropdown);
            CheckDropdownCanvas(perkDropdown);
            CheckDropdownCanvas(battles);
            CheckDropdownCanvas(events);
            CheckDropdownCanvas(mapEventType);
        }

        private void CheckDropdownCanvas(Component parent)
        {
            Canvas cvs = parent.GetComponentInChildren<Canvas>();
            if (cvs)
                cvs.sortingLayerName = "fx";
        }

        public void AddMana()
        {
            GLOBAL.Instance.AddMana(100);
        }

        public void AddSoul()
        {
            GameData.Instance().data.megaResourceIratus += 10;
            // Updates the menu's counter text to the new value.
            GameMenuUIController.me.RAMPAGETEXT111.text = GameData.Instance().data.megaResourceIratus.ToString();
        }

        private void AddListenerHelper(int index)
        {
            buttons.GetChild(index).GetComponent<Button>().onClick.AddListener(() => { ButtonClicked(index); });
        }

        public void IratusButtonClicked(int index)
        {
            IratusItem item = new IratusItem();

            item.sid = items[index];
            item.type = IratusItem.GetItemType(items[index]);

            inventory.AddIratusItem(item, true);
        }
        public void GetVampire()
        {
            alliesController.AddAlly(UIUnit.CreateUnit("vampire",true));
        }
        public void ButtonClicked(int index)
        {
            // The rarity is the active toggle's GameObject name parsed as an integer, so each
            // toggle in the group must be named with a number.
            int rare = int.Parse(toggle.ActiveToggles().FirstOrDefault().name);

            Item item;

            if (isArtefactToggle.isOn)
            {
                // Artefact mode swaps the name for its merged-artefact sid.
                item = new Item() { sid = Item.GetMergedArtefact(GLOBAL.Instance.itemNames[index]), rare = rare };
            }
            else
            {
                item = new Item() { sid = GLOBAL.Instance.itemNames[index], rare = rare };
            }

            // If either perk dropdown is at None, a random perk is generated only for rarity above
            // 1: rarity 1 gives no perks, rarity 3 one generated perk.
            if (convDropdown.value == 0 || perkDropdown.value == 0)
            {
                if (rare > 1)
                {
                    item.perks = new UnitPerk[] { UnitPerkGenerator.Generate(rare) };
                }
            }
            else
            {
                // Both dropdowns set: one perk built from the chosen convention and action sids.
                item.perks = new UnitPerk[]
                {
                    new UnitPerk()
                    {
                        convetion=convDropdown.options[convDropdown.value].text,
                        actions=new string[] {perkDropdown.options[perkDropdown.value].text }
                    }
                };

                Debug.Log("Create perk: " + item.perks[0].convetion + " " + item.perks[0].actions[0]);
            }

            // Goes to the craft window's inventory data, not to the Iratus inventory the other
            // handlers use.
            craftController.inventoryData.AddItem(item);
        }

        public void AddIratusItem()
        {
            IratusItem item = IratusItem.GetRandomItem();

            inventory.AddIratusItem(item, true);
        }

        public void AddTalPoints()
        {
            GameData.Instance().data.talantsPoint += 100;
        }

        public void GetSpecifiedPerk()
        {
        }

        public void OnPutEventButtonClicked()
        {
            // Opens the map first, then edits the data of the cell returned by GetNeighbourCell.
            Iratus.GameMenu.GameMenuUIController.me.OpenMap(true);
            Map.CAMapElement element = Map.CAMapGame.me.GetNeighbourCell();

            Map.MapEData data = element.nodeData;

            switch (mapEventType.options[mapEventType.value].text)
            {
                // Battle sets the battle sid as triggerValue and that battle config's icon sid as
                // additionalData.
                case "Battle":
                    data.trigger = "battle";
                    data.triggerValue = battles.options[battles.value].text;
                    data.additionalData = Configs.Battle(battles.options[battles.value].text).iconSid;

                    break;

                case "Event":
                    // Event sets the event sid and leaves additionalData as it was.
                    data.trigger = "event";
                    data.triggerValue = events.options[events.value].text;
                    break;

                default:
                    // Any other type becomes a trigger named by the lower-cased option text;
                    // triggerValue keeps its old value and additionalData is cleared.
                    data.trigger = mapEventType.options[mapEventType.value].text.ToLower();
                    data.additionalData = string.Empty;
                    break;
            }

            // The cell's content is shown and the cell activated so the new event appears on the
            // map.
            element.ShowContent(true);

            element.SetActive(true);
        }
    }
}
