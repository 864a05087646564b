/*
 * Fills a game-menu unit panel from one of three sources: a battle Unit, a roster UIUnit, or a
 * bare balance config. Each SetUnit path shows or hides the monster and enemy sections and writes
 * the stat labels through SetStats. It then wraps changed values in green or red rich-text tags,
 * comparing current stats with the balance config, and forces a layout rebuild. For a UIUnit, the
 * item cells become non-draggable and get callbacks that write dropped items or artefacts into the
 * stored currentUnit and call SetUnit again to redraw. OnEnable and OnDisable flip the static
 * ItemCell.needToCallOnChange flag, and OnDisable also restores cell dragging.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Garvador;
using System.Collections;
using Garvador.System;
using Garvador.Battle;
using System;
using System.Collections.Generic;

namespace Iratus.GameMenu
{
    /// <summary>
    /// Ready units representation in the game menu
    /// </summary>
    public class ReadyUnitStatWindow : StatWindow
    {




        [Header("Ready unit specific")]

        /// <summary>
        /// Type name of unit. For example Monster or enemy
        /// </summary>
        public Text unitType;

        /// <summary>
        /// Unit health
        /// </summary>
        public Text unitHP;

        /// <summary>
        /// Item slots of unit
        /// </summary>
        public ItemCell[] inventoryItems;

        /// <summary>
        /// Curio slots of unit
        /// </summary>
        public ItemCell[] artefactsItems;

        /// <summary>
        /// LayoutGroup with stats and health for rebuilding on start
        /// </summary>
        public LayoutGroup group;
        /// <summary>
        /// Enabled by the UIUnit overload of SetUnit and disabled by the balance-config overload.
        /// </summary>
        public Image background;
        /// <summary>
        /// The parent object of this label is shown or hidden together with the level number.
        /// </summary>
        public Text level;

        [Header("DescriptionScroll")]
        public Animator animatorScroll;
        /// <summary>
        /// Unit description
        /// </summary>
        public Text textUnitDesc;
        /// <summary>
        /// Reset to 0 whenever description text is assigned directly; SetDescription then sets it
        /// to 1.
        /// </summary>
        public Scrollbar scrollbar;

        [Header("Enemy Addition Info")]
        public Text textAdditionInfo;

        /// <summary>
        /// True if open
        /// </summary>
        private bool bScrollOpen = false;
        /// <summary>
        /// Set only by the UIUnit overload of SetUnit; the drop callbacks and SetNewName write
        /// through it, so that overload must have run first.
        /// </summary>
        private UIUnit currentUnit;
        /// <summary>
        /// May be null; every callback calls UpdateGems only when a portrait was passed.
        /// </summary>
        private AllyPortrait initialPortrait;



        [Header("Polimporphism")]
        public GameObject artefacts;
        public GameObject abilities;
        /// <summary>
        /// Interactable only in the UIUnit overload; both other SetUnit paths disable renaming.
        /// </summary>
        public Button renameButton;
        public InputField renameField;

        /// <summary>
        /// Monsters features. Just icon of 1 is needed to represent any so f :oop:
        /// </summary>
        [Header("Mosters Feachure")]
        public Image monsterFeature;


        /// <summary>
        /// Opens upon click on the same image
        /// </summary>
        public CAUiPopupShowing monsterFeachurePopup;

        /// <summary>
        /// Enemies features. 3 total randomly choosen from pull of all
        /// </summary>
        [Header("Enemies features")]
        public Image[] enemyFeatures;

        /// <summary>
        /// Opens upon click on the same image of features
        /// </summary>
        public CAUiPopupShowing[] enemyFeachurePopup;

        /// <summary>
        /// ReleaseFeachers hides it together with the parent of each enemyFeatures image.
        /// </summary>
        public GameObject enemyFeaturesGO;

        /// <summary>
        /// Sids for which the balance-config SetUnit shows the craft window's create button; the
        /// match is exact and case-sensitive.
        /// </summary>
        static string[] WHILELIST= { "brideOfIratus", "zombie", "darkKnight", "skeleton" };

        #region Monobehavior messages
        /// <summary>
        /// Turning the description object off and on each frame makes Unity run its disable and
        /// enable handling every frame.
        /// </summary>
        public void Update()
        {
            textUnitDesc.gameObject.SetActive(false);
            textUnitDesc.gameObject.SetActive(true);
        }
        /// <summary>
        /// Activate or recreate inventory and shows
        /// </summary>
        private void CheckForItems()
        {
            // Runs only while no cells are assigned, so the artefact cell setup below also happens
            // only in that case.
            if (inventoryItems == null || inventoryItems.Length == 0)
            {
                // With a GameMenuUIController present, the craft window's recipe cells are reused,
                // so both windows show items in the same cells.
                var gameMenuUIController = UnityEngine.Object.FindObjectOfType<GameMenuUIController>();
                if (gameMenuUIController)
                    inventoryItems = gameMenuUIController.craftWindow.recipeItems;
                else
                {
                    // Fallback: four cells built from the resource prefab, placed under the last
                    // child of this window's parent.
                    inventoryItems = new ItemCell[4];
                    var inventoryCell = Resources.Load<ItemCell>("ui/RecipeElem");
                    var parent = transform.parent;
                    parent = parent.GetChild(parent.childCount - 1);
                    for (int i = 0; i < 4; i++)
                    {
                        inventoryItems[i] = Instantiate(inventoryCell, parent);
                    }
                }
                // Artefact cells stop being draggable and route drops to
                // OverridedSetDraggableArtefactAction.
                foreach (var item in artefactsItems)
                {
                    item.dragAndDropable = false;
                    item.overridedSetDraggableAction = OverridedSetDraggableArtefactAction;
                }
                    
            }
        }

        private void Start()
        {
            InputFieldValidator.StartValidate(renameField);
        }

        /// <summary>
        /// Make sure you cant tap on stash and drag items
        /// </summary>
        private void SetHigherItems()
        {
            // Inventory cells stop being draggable, and drops on them go to
            // OverridedSetDraggableAction instead of the base handling.
            foreach (var item in inventoryItems)
            {
                item.dragAndDropable = false;
                item.overridedSetDraggableAction = OverridedSetDraggableAction;
                item.overridedSetWithBase = false;

            }
        }

        /// <summary>
        /// Close get rid of char appear animation and set cell items drag and dropable
        /// </summary>
        private void OnDisable()
        {
			// Shaders are reset only when a TorroRen instance exists.
			if (null != TorroRen.me) TorroRen.me.ResetShaders();
            // OnEnable sets this flag to false, so it stays false only while the window is active.
            ItemCell.needToCallOnChange = true;

            // inventoryItems can still be null here if no cells were assigned and CheckForItems
            // never ran.
            if (inventoryItems != null)
                foreach (var item in inventoryItems)
                {
                    item.dragAndDropable = true;
                    item.overridedSetDraggableAction = null;
                }
            // Cleared so that the next OpenScroll fires the switch trigger again.
            bScrollOpen = false;
        }

        private void OnEnable()
        {
            ItemCell.needToCallOnChange = false;
        }
        #endregion
        #region Unit setting

        /// <summary>
        /// Enables and updates the window for currently selected unit and shows its stats.
        /// </summary>
        /// <param name="unit">The currently selected unit.</param>
        public void SetUnit(Unit unit, UnitAppearScript unitAppear)
        {
            // Battle units can't be renamed from this window.
            renameButton.interactable = false;
            transform.parent.gameObject.SetActive(true);
            // The balance config supplies base values for comparison; the system config's enemy
            // flag picks the branch.
            var config = unit.GetConfigBalance();
            var sysConfig = unit.GetConfigSystem();
            this.gameObject.SetActive(true);
            // Monsters
            if (!sysConfig.enemy)
            {
                // Monster branch: abilities are always shown, and items, artefacts and level only
                // with a roster UIUnit.
                abilities.SetActive(true);
                SetAbilities(sysConfig, unit.currentStat, config.sid);
                if (unit.uiUnit != null)
                {
                    artefacts.SetActive(true);
                    SetItemsAndArtefacts(unit.uiUnit);
                    level.transform.parent.gameObject.SetActive(true);
                    level.text = unit.uiUnit.GetLevel().ToString();
                }
                else
                {
                    // Without a UIUnit the artefact panel is hidden and the level label reads a
                    // fixed "1".
                    artefacts.SetActive(false);
                    level.transform.parent.gameObject.SetActive(true);
                    level.text = "1";
                }

                // uiUnit may be null here; SetMonsterFeachure hides the popup when no feature text
                // comes back.
                SetMonsterFeachure(sysConfig.sid, unit.uiUnit);
                if (null != textAdditionInfo)
                    textAdditionInfo.gameObject.SetActive(false);
                // SetDescription, called after the branch, replaces this text with the localized
                // narrative description.
                textUnitDesc.text = config.desc;
                scrollbar.value = 0;
            }
            // Enemies
            else
            {
                // Enemy branch: hides abilities, features, item cells and level, then builds the
                // enemy feature popup text.
                abilities.SetActive(false);
                ReleaseFeachers();
                ReleaseItems();
                level.transform.parent.gameObject.SetActive(false);
                SetEnemyFeachure(sysConfig, config);
                artefacts.SetActive(false);
            }
            // This overload always opens the description scroll.
            SetDescription(config, true);

            // Unit animation
            if (unitAppear)
            {
                // unitAppear may be null (the drop callbacks pass null); when given, the model is
                // built and made visible at once.
                unitAppear.CreateUnit(sysConfig);
                unitAppear.SetVisible(true);
            }

            int phymin, phymax, strmin, strmax;
            // The out values fill the two range labels; for example 3 and 5 give "3 - 5".
            unit.currentStat.GetRealDamage(out phymin, out phymax, out strmin, out strmax);
            unitHP.text = unit.GetHp() + "/" + unit.GetMaxHp();
            phyAttack.text = string.Format("{0} - {1}", phymin, phymax);
            strAttack.text = string.Format("{0} - {1}", strmin, strmax);
            
            // Falls back to the localized sid as the name when there is no roster UIUnit.
            SetStats(unit.currentStat, sysConfig, (unit.uiUnit == null) ? LocKit.Get(sysConfig.sid).text : unit.uiUnit.Name);
            // Compares max HP with the config HP; max 30 against config 25 wraps the whole
            // "hp/max" label in green.
            CheckForChangedConcreteStat(config.hp, unit.GetMaxHp(), unitHP);
            CheckForChangedValues(unit.currentStat, config);
            // Compares the physical maximum from GetRealDamage with the config's attackMax.
            CheckForChangedConcreteStat(config.attackMax, phymax, phyAttack);


            // The rebuild must come after every label is set, because the text widths decide the
            // layout; toggling the group forces it to recalculate too.
            var rt = unitHP.transform.parent as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            Canvas.ForceUpdateCanvases();
            group.enabled = false;
            group.enabled = true;
        }
        /// <summary>
        /// Stores the unit and portrait so the drop callbacks and SetNewName can use them later.
        /// </summary>
        public void SetUnit(UIUnit unit, UnitAppearScript unitAppear, AllyPortrait portrait)
        {
            renameButton.interactable = true;
            initialPortrait = portrait;
            var config = unit.balanceConfig;
            var sysConfig = Configs.UnitSystem(unit.sid);
            if (background)
                background.enabled = true;

            // When a craft window exists, its blueprints and create button are hidden; the parent
            // is activated only when no craft window is found.
            var craft = UnityEngine.Object.FindObjectOfType<CraftWindowController>();
            if (craft)
            {
                craft.HideBlueprints();
                craft.createButton.SetActive(false);
            }
               
            else
            transform.parent.gameObject.SetActive(true);
            currentUnit = unit;
            this.gameObject.SetActive(true);

            // Level is always shown for roster units.
            level.transform.parent.gameObject.SetActive(true);
            level.text = unit.GetLevel().ToString();

            // Monsters
            if (!sysConfig.enemy)
            {
                artefacts.SetActive(true);
                abilities.SetActive(true);
                SetAbilities(sysConfig, unit._stat, unit.sid);
                SetItemsAndArtefacts(unit);
                SetMonsterFeachure(unit.sid, unit);
                if (null != textAdditionInfo)
                    textAdditionInfo.gameObject.SetActive(false);
            }
            // Enemies
            else
            {
                abilities.SetActive(false);
                ReleaseFeachers();
                ReleaseItems();
                SetEnemyFeachure(sysConfig, config);
                artefacts.SetActive(false);
            }        
            // The scroll opens only for enemies here.
            SetDescription(config, sysConfig.enemy);

            // Unit animation
            if (unitAppear)
            {
                unitAppear.CreateUnit(sysConfig);
                unitAppear.SetVisible(true);
            }        
            // The int cast drops any fractional part of the health value.
            unitHP.text = ((int)unit.Health) + "/" + unit.MaxHealth;
            // Ranges come straight from the unit's current stats.
            phyAttack.text = string.Format("{0} - {1}", unit._stat.attackMin, unit._stat.attackMax);
            strAttack.text = string.Format("{0} - {1}", unit._stat.dreadMin, unit._stat.dreadMax);
            
            SetStats(unit._stat, sysConfig, unit.Name);
            CheckForChangedConcreteStat(config.hp, unit.MaxHealth, unitHP);
            CheckForChangedValues(unit._stat, config);


            var rt = unitHP.transform.parent as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            Canvas.ForceUpdateCanvases();
            group.enabled = false;
            group.enabled = true;
        }
        #endregion
        #region Stat window overrides
        /// <summary>
        /// Shows a unit from its balance config alone, with no roster or battle state; the
        /// abilityIcons parameter is not used here.
        /// </summary>
        public override void SetUnit(UnitCBalance balanceConfig, List<Sprite> abilityIcons, UnitAppearScript unitAppear)
        {
            ItemCell.needToCallOnChange = true;
            // GameMenuUIController.me must exist; the create button is shown only for sids in
            // WHILELIST.
            GameMenuUIController.me.craftWindow.createButton.SetActive(Array.Exists(WHILELIST, (u) => { return u == balanceConfig.sid;}));
            renameButton.interactable = false;
            background.enabled = false;
            level.transform.parent.gameObject.SetActive(false);
            // Restores normal dragging on the inventory cells, which must already be assigned
            // here.
            foreach (var item in inventoryItems)
            {
                item.dragAndDropable = true;
                item.overridedSetDraggableAction = null;
            }
            artefacts.SetActive(false);
            // The system config here comes from JSONLoader, while the model below is built from
            // Configs.UnitSystem.
            var sysConfig = JSONLoader.LoadMonsterSystem(balanceConfig.sid);
            SetAbilities(sysConfig, balanceConfig, balanceConfig.sid);            

            // Replaced at the end by SetDescription, which leaves the scroll closed.
            textUnitDesc.text = balanceConfig.desc;
            scrollbar.value = 0;


            phyAttack.text = string.Format("{0} - {1}", balanceConfig.attackMin, balanceConfig.attackMax);
            strAttack.text = string.Format("{0} - {1}", balanceConfig.dreadMin, balanceConfig.dreadMax);
            SetStats(balanceConfig, sysConfig, LocKit.Get(sysConfig.sid).text);
            SetMonsterFeachure(balanceConfig.sid, null);
            // Shows only the base HP, with no current value.
            unitHP.text = balanceConfig.hp + "";

            // Unlike the other overloads, unitAppear is used without a null check.
            unitAppear.CreateUnit(Garvador.Configs.UnitSystem(balanceConfig.sid));
            SetDescription(balanceConfig);

            // This overload recomputes the vertical layout directly instead of toggling the group.
            var rt = unitHP.transform.parent as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            Canvas.ForceUpdateCanvases();
            group.CalculateLayoutInputVertical();
            group.SetLayoutVertical();
        }
        #endregion
        #region Set stats of unit
        /// <summary>
        /// Looks up the key sid + "_narrative_desc" and opens the scroll only on request.
        /// </summary>
        private void SetDescription(UnitCBalance balanceConfig, bool openScroll = false)
        {
            string desc = LocKit.Get(balanceConfig.sid + "_narrative_desc").text;
            textUnitDesc.text = desc;
            scrollbar.value = 1f;
            if (openScroll)
                OpenScroll();
        }
        /// <summary>
        /// Renders monster skills sprites + hint tags
        /// </summary>
        private void SetAbilities(UnitCSystem sysConfig, UnitStat stat, string unitSid)
        {
            // abilityId counts only entries with a name or icon, so empty entries don't use a
            // slot; abilities beyond the skills array are skipped, and unused slots are left as
            // they were.
            int abilityId = 0;
            foreach (var ability in sysConfig.abilities)
            {
                if (!string.IsNullOrEmpty(ability.name) || !string.IsNullOrEmpty(ability.icon))
                {
                    var icon = SpritesLoader.LoadAbilityIcon(ability.icon);
                    if (skills.Length > abilityId)
                    {
                        skills[abilityId].transform.parent.gameObject.SetActive(true);
                        skills[abilityId].sprite = icon;
                        abilityHints[abilityId].stat = stat;
                        abilityHints[abilityId].unitSid = unitSid;
                    }
                    abilityId++;
                }
            }
        }

        /// <summary>
        /// Set the appropriate skills on the panel.
        /// </summary>
        private void SetEnemyAbilities(UnitCSystem sysConfig, UnitStat stat, string unitSid)
        {
            // Uses numbered generic icons instead of each ability's own icon; the second
            // qualifying ability loads "common/2 skill", and unused slots are hidden afterwards.
            int abilityId = 0;
            foreach (var ability in sysConfig.abilities)
            {
                if (!string.IsNullOrEmpty(ability.name) || !string.IsNullOrEmpty(ability.icon))
                {
                    var icon = SpritesLoader.LoadAbilityIcon("common/" + (abilityId + 1) + " skill");
                    if (skills.Length > abilityId)
                    {
                        skills[abilityId].transform.parent.gameObject.SetActive(true);
                        skills[abilityId].sprite = icon;
                        abilityHints[abilityId].stat = stat;
                        abilityHints[abilityId].unitSid = unitSid;
                    }
                    abilityId++;
                }
            }
            for (; abilityId < skills.Length; abilityId++)
            {
                skills[abilityId].transform.parent.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Set unit features for userdefined
        /// </summary>
        private void SetMonsterFeachure(string sid, UIUnit unit)
        {
            // Everything is hidden first, so the popup appears only when UIUnit.GetFeachuresPopup
            // returns non-empty text.
            ReleaseFeachers();
            var features = UIUnit.GetFeachuresPopup(sid, unit);
            if (features.IsNullOrEmpty())
            {
                return;
            }

            monsterFeachurePopup.desc = features;
            monsterFeature.transform.parent.gameObject.SetActive(true);
        }
        /// <summary>
        /// Monster features set
        /// </summary>
        private void SetEnemyFeachure(UnitCSystem sysConfig, UnitCBalance balanceConfig)
        {
            // The popup is shown even with no features, and then holds an empty description.
            ReleaseFeachers();
            monsterFeature.transform.parent.gameObject.SetActive(true);
            monsterFeachurePopup.desc = string.Empty;
            int i = 0;
            if (!sysConfig.features.IsNullOrEmpty())
            {
                for (; i < sysConfig.features.Length; i++)
                {
                    // Each feature adds its name, a blank line, its description and a dash
                    // separator line.
                    monsterFeachurePopup.desc += LocKit.Get(sysConfig.features[i]).text + "\n\n" + LocKit.Get(sysConfig.features[i] + "_desc").text + "\n------------\n\n";
                }
            }

            // Strips the trailing separator; TrimEnd would also strip any newlines or dashes that
            // end the last description itself.
            monsterFeachurePopup.desc = monsterFeachurePopup.desc.TrimEnd('\n', '-');
        }
        #region Item and Artefacts setting
        /// <summary>
        /// Items pack into the first cells because i grows only for non-empty items, while j grows
        /// for every artefact slot; items [null, X] put X in cell 0, but artefacts [null, Y] put Y
        /// in cell 1.
        /// </summary>
        private void SetItemsAndArtefacts(UIUnit uiUnit)
        {
            CheckForItems();
            SetHigherItems();
            int i = 0;
            int j = -1;
            // Runs after CheckForItems so the cells exist before they are cleared.
            ReleaseItems();
            // Items are drawn chained while the "transplantation" talent is closed.
            var pvpActive = !GameData.Instance().IsTalantOpen("transplantation");
            //inventory items
            foreach (var item in uiUnit.items)
            {
                if (item == null || string.IsNullOrEmpty(item.sid)) continue;
                inventoryItems[i].SetTarget(SpritesLoader.LoadRareBG(item.rare + ""), SpritesLoader.LoadRecipeInventoryElem(item.sid), SpritesLoader.LoadInventoryElem(item.sid));
                inventoryItems[i].SetChoosen(SpritesLoader.LoadRareBG(item.rare + ""), item);

                if (pvpActive)
                {
                    inventoryItems[i].SetChained();
                }
                i++;
            }
            //artefacts set
            foreach (var artefact in uiUnit.artefacts)
            {
                j++;
                if (artefact == null || string.IsNullOrEmpty(artefact.sid)) continue;
                artefactsItems[j].SetTarget(SpritesLoader.LoadRareBG(artefact.rare + ""), null, SpritesLoader.LoadInventoryElem(artefact.sid));
                artefactsItems[j].SetChoosen(SpritesLoader.LoadRareBG(artefact.rare + ""), artefact);
            }
        }
        #endregion
        /// <summary>
        /// The type label is the localized "Enemy" or "Monster" key, chosen by the system config's
        /// enemy flag.
        /// </summary>
        private void SetStats(UnitStat _stat, UnitCSystem sysConfig, string name)
        {
            unitName.text = name;
            unitType.text = LocKit.Get(sysConfig.enemy ? "Enemy" : "Monster").text;
            unitHP.enabled = true;
            accuracy.text = _stat.accuracy.ToString();
            luck.text = _stat.luck.ToString();
            armor.text = _stat.armor.ToString();
            dodge.text = _stat.dodge.ToString();
            ward.text = _stat.ward.ToString();
            initiative.text = _stat.initiative.ToString();
        }
        #region Check for changed stats
        /// <summary>
        /// Set green if upper stat, red if under
        /// </summary>
        private void CheckForChangedValues(UnitStat _currentStat, UnitStat _baseStat)
        {
            // Only the max end of each attack range is compared.
            CheckForChangedConcreteStat(_baseStat.attackMax, _currentStat.attackMax, phyAttack);
            CheckForChangedConcreteStat(_baseStat.dreadMax, _currentStat.dreadMax, strAttack);
            CheckForChangedConcreteStat(_baseStat.accuracy, _currentStat.accuracy, accuracy);
            CheckForChangedConcreteStat(_baseStat.luck, _currentStat.luck, luck);
            CheckForChangedConcreteStat(_baseStat.armor, _currentStat.armor, armor);
            CheckForChangedConcreteStat(_baseStat.dodge, _currentStat.dodge, dodge);
            CheckForChangedConcreteStat(_baseStat.ward, _currentStat.ward, ward);
            CheckForChangedConcreteStat(_baseStat.initiative, _currentStat.initiative, initiative);
        }
        /// <summary>
        /// Wraps whatever text the label already holds, so it must run after the label is set; base
        /// 10 and current 12 give "&lt;color=green&gt;12&lt;/color&gt;", and equal values leave the
        /// text unchanged.
        /// </summary>
        private void CheckForChangedConcreteStat(int baseValue, int currentValue, Text textComponent)
        {
            if (baseValue != currentValue)
            {
                if (currentValue > baseValue)
                    textComponent.text = "<color=green>" + textComponent.text + "</color>";
                else
                    textComponent.text = "<color=red>" + textComponent.text + "</color>";
            }
        }
        #endregion
        #endregion
        #region Debuild
        /// <summary>
        /// Disables all features
        /// </summary>
        private void ReleaseFeachers()
        {
            // Hides the monster feature, every enemy feature slot and their container.
            monsterFeature.transform.parent.gameObject.SetActive(false);
            foreach (var feature in enemyFeatures)
            {
                feature.transform.parent.gameObject.SetActive(false);
            }
            enemyFeaturesGO.SetActive(false);
        }
        #region item overrides
        /// <summary>
        /// A drop is accepted only when the cell already holds an item with the same sid and the
        /// "transplantation" talent is open; the item is then stored at the cell's sibling index
        /// and the window is redrawn.
        /// </summary>
        private bool OverridedSetDraggableAction(Item item, ItemCell cell)
        {
            if (cell.item != null && cell.item.sid == item.sid && GameData.Instance().IsTalantOpen("transplantation"))
            {
                currentUnit.SetItem(item, cell.transform.GetSiblingIndex());
                cell.SetTarget(SpritesLoader.LoadRareBG(item.rare + ""), SpritesLoader.LoadRecipeInventoryElem(item.sid), SpritesLoader.LoadInventoryElem(item.sid));
                cell.SetChoosen(SpritesLoader.LoadRareBG(item.rare + ""), item);
                if (initialPortrait)
                {
                    initialPortrait.UpdateGems();
                }
                SetUnit(currentUnit, null, initialPortrait);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Non-artefacts are rejected; index points at the other artefact cell, so dropping on cell
        /// 0 checks artefacts[1] and refuses a duplicate sid.
        /// </summary>
        private bool OverridedSetDraggableArtefactAction(Item item, ItemCell cell)
        {
            if (item.isArtefact)
            {
                var index = (cell == artefactsItems[0]) ? 1 : 0;
                if (currentUnit.artefacts[index] != null && currentUnit.artefacts[index].sid == item.sid)
                    return false;
                var slotId = cell.transform.GetSiblingIndex();
                
                // An artefact already in the slot is removed from the unit before the new one is
                // stored.
                if (cell.item != null)
                    currentUnit.SetArtefact(null, slotId);
                cell.SetTarget(SpritesLoader.LoadRareBG(item.rare + ""), null, SpritesLoader.LoadInventoryElem(item.sid));
                cell.SetChoosen(SpritesLoader.LoadRareBG(item.rare + ""), item);

                currentUnit.SetArtefact(item, slotId);
                if (initialPortrait)
                {
                    initialPortrait.UpdateGems();
                }
                SetUnit(currentUnit, null, initialPortrait);
                return true;
            }
            return false;
        }


        /// <summary>
        /// When a drag starts from an occupied cell, the artefact is removed from the unit, and the
        /// window redraws once images[1] stops being active; images needs at least two entries.
        /// </summary>
        private object OverridedGetDraggableAction(ItemCell cell, Image[] images, bool forAnim)
        {
            if (cell.item != null)
            {
                currentUnit.SetArtefact(null, cell.transform.GetSiblingIndex());
                if (initialPortrait)
                {
                    initialPortrait.UpdateGems();
                }
                StartCoroutine(CheckWhileDrag(images[1]));
                
            }
            return cell.GetItemBase(images, forAnim);
        }
        private IEnumerator CheckWhileDrag(Image flag)
        {
            // Waits until the flag image is no longer active and enabled, then redraws once.
            yield return new WaitWhile(() => { return flag.isActiveAndEnabled; });
            SetUnit(currentUnit, null, initialPortrait);
        }
#endregion
        /// <summary>
        /// Set default sprites for artefact and item cells
        /// </summary>
        public void ReleaseItems()
        {
            // Inventory cells are hidden, and artefact cells are reset to the rarity "1"
            // background with no icons.
            foreach (var cell in inventoryItems)
            {
                cell.Hide();
            }
            foreach (var cell in artefactsItems)
            {
                cell.SetTarget(SpritesLoader.LoadRareBG("1"), null, null);
            }

        }
        #region Unit description opening
        /// <summary>
        /// Fires the trigger only when closed, because every "switch" trigger flips the scroll.
        /// </summary>
        public void OpenScroll()
        {
            if(!bScrollOpen)
                animatorScroll.SetTrigger("switch");
            bScrollOpen = true;
        }
        public void OnButtonScrollDesc()
        {
            // The trigger and the stored flag flip together so they stay in step.
            animatorScroll.SetTrigger("switch");
            bScrollOpen = !bScrollOpen;
        }
        #endregion
        #endregion

        public void CheckInventory()
        {
            // Switches the first Inventory found in the scene.
            FindObjectOfType<Inventory>().SwitchInventory();
        }

        public void SetNewName(string text)
        {
            // Empty names are ignored; currentUnit must have been set by the UIUnit overload.
            if (text.IsNullOrEmpty())
                return;
            currentUnit.Name = text;
        }

    }
}
