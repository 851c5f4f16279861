/*
 * A multi-section popup panel that shows details for rewards, items, buffs, crew, ships, battle
 * opponents, plain messages and loot boxes. Each public static entry point asks
 * UIMgr.Instance.EnsurePanel for the panel instance and, inside the callback, hides every section
 * with HideAll. It then fills and activates the sections that fit the data and opens the panel.
 * Sections are serializable groups of scene references whose obj root is toggled on and off.
 * Clicking an entry in the loot list re-enters ShowReward in nested mode, which keeps the loot
 * list visible and shows the entry's detail beside it. Crew dismissal sends a sell request, locks
 * the UI while it is pending, and on success closes the popup and reports the returned reward to
 * the caller.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using System.Linq;
using System;

/// <summary>
/// Every section below is a plain serializable holder of scene references, filled in the inspector
/// and switched on only by the Show methods that need it.
/// </summary>
public class ItemInfoPopup : UIPanel
{
    /// <summary>
    /// Critical reward slot under the loot list; HideAll(true) leaves it visible so a nested reward
    /// detail can sit beside it.
    /// </summary>
    [System.Serializable]
    public class CriticalRewardUI
    {
        public GameObject obj;
        public ItemDisplay itemView;
    }

    /// <summary>
    /// Loot list section: listRoot receives one instantiated copy of listItem per entry, and its
    /// children are cleared before each fill.
    /// </summary>
    [System.Serializable]
    public class LootUI
    {
        public GameObject obj;
        public RectTransform listRoot;
        public ItemDisplay listItem;
    }

    [System.Serializable]
    public class DailyRewardUI
    {
        public GameObject obj;
    }

    [System.Serializable]
    public class FactionPurchaseUI
    {
        public GameObject obj;
    }

    [System.Serializable]
    public class BundleClaimUI
    {
        public GameObject obj;
    }

    /// <summary>
    /// Crew detail section, which also owns the dismiss (sell) request flow and the button that
    /// starts it.
    /// </summary>
    [System.Serializable]
    public class CrewUI
    {
        public GameObject obj;
        public TMPro.TextMeshProUGUI nameTxt;
        public RarityDisplay rarityDisplay;
        public TMPro.TextMeshProUGUI flavorTxt;
        public WebSprite crewImg;
        public RectTransform skillRoot;
        public SkillDisplay skillPrefab;
        public TMPro.TextMeshProUGUI traitTxt;
        public UnityEngine.UI.Image rarityImg;
        public Button btnDismiss;
        public ItemDisplay dismissRewardDisplay;

        /// <summary>
        /// Write-only switch: false locks the whole UI and disables the dismiss button while a sell
        /// request is pending, and true unlocks both. Keeping the two tied prevents a second
        /// request before the first answers.
        /// </summary>
        private bool ToggleUiLockAndDismissButton {
            set {
                UIMgr.Instance.IsUILocked = !value;
                btnDismiss.interactable = value;
            }
        }

        /// <summary>
        /// Locks input, then sends the sell request. On success the popup closes, the reward is
        /// shown, and onSellSucceeded receives that reward, which is null when the response had no
        /// loot. On error input is unlocked and the standard error panel is shown.
        /// </summary>
        public void DismissCrew(ItemInfoPopup itemInfo, int crewId, ItemDisplay display, Action<Reward> onSellSucceeded) {
            ToggleUiLockAndDismissButton = false;
            CrewMessages.Sell(crewId, delegate(NetMsg.Response response) {
                Reward sellReward = OnSellSuccess(response, itemInfo, display);
                if (onSellSucceeded != null) {
                    onSellSucceeded(sellReward);
                }
            }, OnSellError);
        }

        /// <summary>
        /// Closes the popup before deserializing the "rewards" field of the response. Only the
        /// first loot entry is used; it refreshes the originating display, if one was given, and is
        /// shown in the special reward popup. The lock is released whether or not loot was present.
        /// </summary>
        private Reward OnSellSuccess(NetMsg.Response response, ItemInfoPopup itemInfo, ItemDisplay display) {
            Reward reward = null;
            itemInfo.Close();
            Rewards rewards = new Rewards();
            response.DeserializeInto("rewards", rewards);
            if (rewards.HasLoot()) {
                reward = rewards.loot[0];
                if (display != null) {
                    display.Set(reward, true);
                }
                SpecialRewardPopup.Get().ShowReward(reward, Vector3.zero, Vector3.zero, 1, null);
            }
            ToggleUiLockAndDismissButton = true;
            return reward;
        }

        /// <summary>
        /// Unlocks input so the player can try again, then shows the server error.
        /// </summary>
        private void OnSellError(NetMsg.Response response) {
            ToggleUiLockAndDismissButton = true;
            ErrorPanel.DoStandardError(response);
        }
    }

    [System.Serializable]
    public class ItemUI
    {
        public GameObject obj;
        public ItemDisplay itemView;
        public TMPro.TextMeshProUGUI nameTxt;
        public TMPro.TextMeshProUGUI rarityTxt;
        public TMPro.TextMeshProUGUI descriptionTxt;
        public RectTransform skillRoot;
        public SkillDisplay skillPrefab;
    }

    [System.Serializable]
    public class EquippableUI
    {
        public GameObject obj;
        public RectTransform crewRoot;
        public CrewCard crewPrefab;
    }

    [System.Serializable]
    public class CraftableUI
    {
        public GameObject obj;
        public RectTransform itemRoot;
        public ItemDisplay itemPrefab;
    }

    [System.Serializable]
    public class InfluenceUI
    {
        public GameObject obj;
        public DisputeFactionItem factionItem;
    }

    [System.Serializable]
    public class ReputationUI
    {
        public GameObject obj;
        public FactionReputationDisplay factionItem;
    }

    [System.Serializable]
    public class ShipUI
    {
        public GameObject obj;
        public WebSprite shipPreview;
        public TMPro.TextMeshProUGUI shipName;
        public TMPro.TextMeshProUGUI shipFlavor;
        public BattleStat shieldStat;
        public BattleStat hullStat;
        public BattleStat attackStat;
        public BattleStat accuracyStat;
        public BattleStat evasionStat;
        public TMPro.TextMeshProUGUI advancedStats;
        public CanvasGroup schematicGroup;
        public RarityDisplay rarityDisplay;
        public GameObject statsObject;
        public GameObject shipActionsObj;
        public ShipBattleActionDisplay[] actionDisplays;
    }

    [System.Serializable]
    public class MessageUI
    {
        public GameObject obj;
        public WebSprite image;
        public TMPro.TextMeshProUGUI nameTxt;
        public TMPro.TextMeshProUGUI messageTxt;
    }

    [System.Serializable]
    public class LootBoxUI
    {
        public GameObject obj;
        public WebSprite box5Icon;
        public WebSprite box4Icon;
        public WebSprite box3Icon;
        public WebSprite box2Icon;
        public WebSprite box1Icon;
        public ItemDisplay jackpotDisplay;
    }

    public UnityEngine.UI.Button btnClose;

    /// <summary>
    /// Section roots listed here are all switched off by HideAll, except the loot and critical
    /// sections when it runs in nested mode.
    /// </summary>
    public CriticalRewardUI criticalRewardUI;
    public LootUI lootUI;
    public DailyRewardUI dailyRewardUI;
    public FactionPurchaseUI factionPurchaseUI;
    public BundleClaimUI bundleClaimUI;
    public CrewUI crewUI;
    public ItemUI itemUI;
    public EquippableUI equippableUI;
    public CraftableUI craftableUI;
    public InfluenceUI influenceUI;
    public ReputationUI reputationUI;
    public ShipUI shipUI;
    public MessageUI messageUI;
    public LootBoxUI lootBoxUI;

    /// <summary>
    /// Tells UIMgr which layer this panel lives on.
    /// </summary>
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.ItemInfoPopup; } }

    void Start()
    {
        // Start hides every section, then wires the close button to Close.
        HideAll();
        btnClose.onClick.AddListener(Close);
    }

    /// <summary>
    /// nestedForLoot true keeps the loot list and critical slot visible, so a reward opened from
    /// that list adds its detail section without losing the list. The ship actions row is hidden
    /// separately because only ShowOpponentImpl turns it back on.
    /// </summary>
    public void HideAll(bool nestedForLoot = false)
    {
        if (!nestedForLoot)
        {
            criticalRewardUI.obj.SetActive(false);
            lootUI.obj.SetActive(false);
        }
        dailyRewardUI.obj.SetActive(false);
        factionPurchaseUI.obj.SetActive(false);
        itemUI.obj.SetActive(false);
        crewUI.obj.SetActive(false);
        equippableUI.obj.SetActive(false);
        craftableUI.obj.SetActive(false);
        reputationUI.obj.SetActive(false);
        influenceUI.obj.SetActive(false);
        shipUI.obj.SetActive(false);
        shipUI.shipActionsObj.SetActive(false);
        bundleClaimUI.obj.SetActive(false);
        messageUI.obj.SetActive(false);
        lootBoxUI.obj.SetActive(false);
    }

    /// <summary>
    /// Static entry point: EnsurePanel hands the panel instance to the callback, which forwards
    /// every argument unchanged to ShowRewardImpl.
    /// </summary>
    public static void ShowReward(Reward reward, bool nestedForLoot = false, bool dailyReward = false, Conflict.Challenge.CriticalReward critical = null, bool factionPurchase = false, ItemDisplay itemDisplay = null, bool canDismissCrew = false, Action<Reward> onItemDisplayChanged = null) {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) => {
            panel.ShowRewardImpl(reward, nestedForLoot, dailyReward, critical, factionPurchase, itemDisplay, canDismissCrew, onItemDisplayChanged);
        });
    }

    /// <summary>
    /// Chooses the detail sections by reward.type, then adds the daily-reward and faction-purchase
    /// overlays when flagged. In nested mode the panel is already open with the loot list, so Open
    /// is skipped.
    /// </summary>
    private void ShowRewardImpl(Reward reward, bool nestedForLoot = false, bool dailyReward = false, Conflict.Challenge.CriticalReward critical = null, bool factionPurchase = false, ItemDisplay itemDisplay = null, bool canDismissCrew = false, Action<Reward> onItemDisplayChanged = null)
    {
        HideAll(nestedForLoot);
        switch (reward.type)
        {
            case Reward.Type.loot:
                // A loot table reached from inside another loot table is not expanded; only an
                // error is logged.
                if (!nestedForLoot)
                {
                    ShowLoot(reward.potentialRewards, critical);
                }
                else
                {
                    Debug.LogError("Nested loot table");
                }
                break;
            // The rarity display receives 1 as the current value and reward.rarity as the maximum,
            // and the crew's rarity colour is taken from that maximum.
            case Reward.Type.crew:
                var crew = reward.instance.GetCrew();
                ShowCrew(reward.fullName, reward.flavor, 1, reward.rarity, reward.fullBody, reward.skills, reward.traits, reward.action, crew, itemDisplay, canDismissCrew, onItemDisplayChanged);
                break;
            case Reward.Type.ship:
                ShowShip(reward.fullName, reward.flavor, reward.icon, false);
                break;
            // A schematic shows its item section plus the ship it builds, in schematic mode and
            // with the ship's own rarity; no skill list is passed.
            case Reward.Type.schematic:
                ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, reward.id, null);
                itemUI.itemView.Set(reward);
                ShowShipInSchematic(reward.ship.fullName, reward.ship.flavor, reward.ship.icon, reward.ship.rarity);
                break;
            // These reward kinds share the generic item section, with reward.bonuses used as the
            // skill list.
            case Reward.Type.item:
            case Reward.Type.currency:
            case Reward.Type.conflict_energy:
            case Reward.Type.StimpackGrant:
            case Reward.Type.useful_loot:
            {
                ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, reward.id, reward.bonuses);
                itemUI.itemView.Set(reward);
                break;
            }
            // The faction section appears only if the character knows a faction with this id.
            case Reward.Type.faction:
            {
                var faction = Account.Instance.character.FindFactionById(reward.id);
                if (faction != null)
                {
                    ShowFaction(faction);
                }
                break;
            }
            // The influence section needs both the dispute, found by symbol, and that dispute's
            // faction data, found by reward.name; if either is missing it stays hidden.
            case Reward.Type.dispute:
            {
                var dispute = Account.Instance.character.FindDisputeBySymbol(reward.symbol);
                if (dispute != null)
                {
                    var data = dispute.GetFactionDataByName(reward.name);
                    if (data != null)
                    {
                        influenceUI.obj.SetActive(true);
                        influenceUI.factionItem.Set(dispute, data, 0);
                    }
                }
                break;
            }
            // The bundle claim section is added only when the bundle comes from a daily reward.
            case Reward.Type.bundle:
                ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, reward.id, reward.bonuses);
                itemUI.itemView.Set(reward);
                if (dailyReward) {
                    bundleClaimUI.obj.SetActive(true);
                }
                break;
            case Reward.Type.Event:
                ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, reward.id, reward.bonuses);
                itemUI.itemView.Set(reward);
                break;
            // Entitlements use reward.name rather than fullName, ItemType.None, and no skill list.
            case Reward.Type.entitlement:
                ShowItem(reward.name, reward.flavor, reward.rarity, ItemType.None, reward.id, null);
                itemUI.itemView.Set(reward);
                break;
        }

        // These overlays are added on top of whatever sections the type switch activated.
        if (dailyReward) {
            dailyRewardUI.obj.SetActive(true);
        }
        if (factionPurchase) {
            factionPurchaseUI.obj.SetActive(true);
        }
        if ( !nestedForLoot ) {
            Open();
        }
    }

    /// <summary>
    /// Builds one display per potential reward in list order, then adds the critical slot when a
    /// critical reward is given.
    /// </summary>
    void ShowLoot(List<Reward> potentialRewards, Conflict.Challenge.CriticalReward critical)
    {
        lootUI.obj.SetActive(true);
        lootUI.listRoot.ClearChildren();
        for (int i = 0; i < potentialRewards.Count; i++)
        {
            SetLootPotentialReward(potentialRewards[i], lootUI.listRoot);
        }

        ShowCritical(critical);
    }

    /// <summary>
    /// With no critical reward the slot stays hidden. Otherwise only the first element of
    /// critical.reward is shown, and clicking it opens that reward nested beside the loot list.
    /// </summary>
    void ShowCritical(Conflict.Challenge.CriticalReward critical)
    {
        if (critical == null)
        {
            return;
        }

        criticalRewardUI.obj.SetActive(true);
        criticalRewardUI.itemView.Set(critical.reward[0], false, () => ShowReward(critical.reward[0], nestedForLoot: true));
        // The claimed flag is copied so the display can mark a critical reward already taken.
        criticalRewardUI.itemView.claimed = critical.claimed;
    }

    /// <summary>
    /// SetParent with false keeps the prefab's local layout instead of its world position. The
    /// click callback reopens ShowReward in nested mode for this entry.
    /// </summary>
    void SetLootPotentialReward(Reward potentialReward, RectTransform listRoot)
    {
        var display = Instantiate<ItemDisplay>(lootUI.listItem);
        display.transform.SetParent(listRoot, false);
        display.Set(potentialReward, false, () => ShowReward(potentialReward, nestedForLoot: true));
    }

    /// <summary>
    /// Reuses the loot list to preview jackpots; there is no critical slot in this view.
    /// </summary>
    public static void ShowJackpotPreview(List<QuestMastery.Jackpot> jackpots)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) => {
            panel.HideAll(false);
            panel.ShowJackpotPreviewInner(jackpots);
            panel.Open();
        });
    }
   
    /// <summary>
    /// Null jackpots and jackpots without a reward are skipped, so the list can be shorter than the
    /// input.
    /// </summary>
    private void ShowJackpotPreviewInner(List<QuestMastery.Jackpot> jackpots)
    {
        lootUI.obj.SetActive(true);
        lootUI.listRoot.ClearChildren();
        foreach(var j in jackpots)
        {
            if ( j != null && j.reward != null )
            {
                SetLootPotentialReward(j.reward, lootUI.listRoot);
            }
        }
    }

    /// <summary>
    /// Shows an owned-item record; the item view is told to appear locked when the player does not
    /// own it.
    /// </summary>
    public static void ShowItem(Item item)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            panel.HideAll(false);
            panel.ShowItem(item.name, item.flavor, item.rarity, item.Type, item.ArchetypeId, item.bonuses);
            panel.itemUI.itemView.Set(item, showLockedIfNotOwned: true);
            panel.Open();
        });
    }

    /// <summary>
    /// Shows an equipment archetype, with its bonuses as the skill list and its id used for the
    /// equip and crafting lookups.
    /// </summary>
    public static void ShowItem(EquipmentArchetype item) {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) => {
            panel.HideAll(false);
            panel.ShowItem(item.name, item.flavor, item.rarity, item.type, item.id, item.bonuses);
            panel.itemUI.itemView.Set(item);
            panel.Open();
        });
    }

    /// <summary>
    /// Rarity -1 hides the rarity line, and ItemType.Buff skips both the equip and crafting
    /// lookups.
    /// </summary>
    public static void ShowItem(Buff buff)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            panel.HideAll(false);
            panel.ShowItem(buff.name, buff.flavor, -1, ItemType.Buff, 0, null);
            panel.itemUI.itemView.Set(buff);
            panel.Open();
        });
    }

    /// <summary>
    /// Fills the item section. A null flavor hides the description and a negative rarity hides the
    /// rarity line. Equipment also lists its skills and which crew can equip it; equipment and
    /// components with no such crew list what they can be crafted into. For Equipment the skills
    /// dictionary is enumerated without a null check, so those callers must supply one.
    /// </summary>
    void ShowItem(string name, string flavor, int rarity, ItemType type, int archetypeId, Dictionary<Skill, SkillValue> skills)
    {
        itemUI.obj.SetActive(true);
        itemUI.nameTxt.text = name;
        if (flavor != null){
            itemUI.descriptionTxt.gameObject.SetActive(true);
            itemUI.descriptionTxt.text = flavor;
        } else {
            itemUI.descriptionTxt.gameObject.SetActive(false);
        }
        if (rarity >= 0) {
            itemUI.rarityTxt.gameObject.SetActive(true);
            itemUI.rarityTxt.text = GetRarityText(rarity, type);
        } else {
            itemUI.rarityTxt.gameObject.SetActive(false);
        }
        itemUI.skillRoot.ClearChildren();

        List<CrewLevelPair> canBeEquipped = null;
        if (type == ItemType.Equipment)
        {
            foreach (var skill in skills)
            {
                var skillDisplay = Instantiate<SkillDisplay>(itemUI.skillPrefab);
                skillDisplay.transform.SetParent(itemUI.skillRoot, false);
                var pair = skill;
                skillDisplay.Set(pair.Key, pair.Value);
            }

            // Crew that can equip the item are sorted by ascending level and at most four are
            // shown; for example levels 10, 0, 5, 3, 7 yield cards for 0, 3, 5 and 7. A level of 0
            // gets no status line, and any other level shows the localized "equip at level" text.
            canBeEquipped = Account.Instance.character.FindCrewWhichCanEquip(archetypeId);
            if (canBeEquipped != null && canBeEquipped.Count > 0)
            {
                equippableUI.obj.SetActive(true);
                equippableUI.crewRoot.ClearChildren();
                canBeEquipped.Sort((clp1, clp2) => clp1.level.CompareTo(clp2.level));
                int count = Math.Min(canBeEquipped.Count, 4);
                for (int i = 0; i < count; i++)
                {
                    var cardInstance = Instantiate<CrewCard>(equippableUI.crewPrefab);
                    cardInstance.transform.SetParent(equippableUI.crewRoot, false);
                    cardInstance.crew = canBeEquipped[i].crew;
                    if (canBeEquipped[i].level != 0)
                    {
                        cardInstance.SetStatus(LanguageManager.Get("ItemInfo_EquipAtLevel", canBeEquipped[i].level));
                    }
                }
            }
        }

        if (type == ItemType.Equipment || type == ItemType.Component)
        {
            // Only show crafting recipe if we didn't have any crew who could use it
            if (canBeEquipped == null || canBeEquipped.Count == 0)
            {
                // Archetype ids that this archetype is an input for, according to the recipe tree.
                int[] outputs = ConfigFromServer.RecipeTree.FindOutputs(archetypeId);
                if (outputs != null && outputs.Length > 0)
                {
                    craftableUI.obj.SetActive(true);
                    craftableUI.itemRoot.ClearChildren();

					// The comparison puts ids found in uselessEquipment first: with A in the set
					// and B not, Contains(B) false compared to Contains(A) true gives -1, so A
					// sorts ahead. Array.Sort is not stable, so order inside each group is not
					// kept.
					HashSet<int> uselessEquipment = Account.Instance.character.EquipmentNotUsefulToCrew(outputs);
					Array.Sort(outputs, (int archId1, int archId2) => uselessEquipment.Contains(archId2).CompareTo(uselessEquipment.Contains(archId1)));

					// Truncating to five after the sort keeps the set members at the front; eight
					// outputs become the first five.
					if (outputs.Length > 5)
					{
						int[] temp = new int[5];
						Array.Copy(outputs, temp, 5);
						outputs = temp;
					}

					// The callback receives the archetype records for the kept ids and adds one
					// display per archetype it is given.
					ItemArchetypeCache.Instance.WithArchetypes(outputs, (EquipmentArchetype[] archetypes) =>
                    {
                        for (int i = 0; i < archetypes.Length; i++)
                        {
                            var craftItem = Instantiate<ItemDisplay>(craftableUI.itemPrefab);
                            craftItem.transform.SetParent(craftableUI.itemRoot, false);
                            craftItem.Set(archetypes[i]);
                        }
                    });
                }
            }
        }
    }


    /// <summary>
    /// Passes the Crew object, which makes the dismiss block run, but canDismissCrew keeps its
    /// false default, so the button stays hidden while the sell-reward preview is still filled.
    /// </summary>
    public static void ShowCrew(Crew crew)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            panel.HideAll(false);
            panel.ShowCrew(crew.name, crew.flavor, crew.rarity, crew.maxRarity, crew.full_body, crew.GetSkillValues(), crew.traits, crew.action, crew);
            panel.Open();
        });
    }

    /// <summary>
    /// CrewInfo has no Crew object, so the dismiss block is skipped entirely.
    /// </summary>
    public static void ShowCrew(CrewInfo crew)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            panel.HideAll(false);
            panel.ShowCrew(crew.name, crew.flavor, crew.rarity, crew.maxRarity, crew.full_body, crew.GetSkillValues(), crew.traits, crew.action);
            panel.Open();
        });
    }

    /// <summary>
    /// Fills the crew section, optionally offers dismissal, joins trait names and lists skills.
    /// </summary>
    void ShowCrew(string name, string flavor, int rarity, int maxRarity, ImageRef portrait, Dictionary<string, SkillValue> skills, List<string> traits, ShipBattle.UnitAction action, Crew crew = null, ItemDisplay parentDisplay = null, bool canDismissCrew = false, Action<Reward> onItemDisplayChanged = null) {
        var traitStringBuilder = new System.Text.StringBuilder();
        crewUI.obj.SetActive(true);
        crewUI.nameTxt.text = name;
        crewUI.flavorTxt.text = flavor;
        crewUI.rarityDisplay.SetRarity(rarity, maxRarity);
        crewUI.crewImg.ImageRef = portrait;
        // RarityColors is indexed by maxRarity - 1, so maxRarity must be at least 1 and no larger
        // than the colour count; maxRarity 5 reads index 4.
        crewUI.rarityImg.color = UIConfig.UIColor.RarityColors[maxRarity - 1];


        // Clearing listeners first stops a reused panel from keeping the handler of a previously
        // shown crew.
        crewUI.btnDismiss.onClick.RemoveAllListeners();
        crewUI.btnDismiss.gameObject.SetActive(false);
        // Dismissal needs the environment flag and a completed new-player tutorial, as well as a
        // Crew object.
        bool show = Account.Instance.environment.dismissCrewFromItemInfoPanel && Account.Instance.character.IsNPETutorialComplete();
        if ( show && crew != null ) {
            crewUI.btnDismiss.gameObject.SetActive(canDismissCrew);
            // First throws if the selling rewards sequence is empty, so at least one entry is
            // required; a null first entry only skips the preview.
            Reward dismissCrewRewards = Account.Instance.character.CreateRewardsForSellingCrew(crew).First();
			if (dismissCrewRewards != null)
			{
				crewUI.dismissRewardDisplay.Set(dismissCrewRewards, true);
			}
            // The click handler is attached only when there is a parent display for the sell
            // result to update.
            canDismissCrew = canDismissCrew && parentDisplay != null;
            if ( canDismissCrew ) {
                crewUI.btnDismiss.onClick.AddListener(() => {
                    crewUI.DismissCrew(this, crew.id, parentDisplay, (Reward sellReward) => {
                        if ( onItemDisplayChanged != null ) {
                            onItemDisplayChanged(sellReward);
                        }
                    });
                    // Removing listeners after the first click stops repeated taps from sending
                    // several sell requests.
                    crewUI.btnDismiss.onClick.RemoveAllListeners();
                });
            }
        }

        var dataFromServer = ConfigFromServer.Instance;
        // Trait names are localized and joined with ", ", so two traits give "A, B" and none gives
        // an empty line; traits must not be null.
        for (int i = 0; i < traits.Count; i++)
        {
            if (i > 0)
            {
                traitStringBuilder.Append(", ");
            }
            traitStringBuilder.Append(dataFromServer.NameForTrait(traits[i]));
        }
        crewUI.traitTxt.text = traitStringBuilder.ToString();

        crewUI.skillRoot.ClearChildren();
        if (skills != null)
        {
            foreach (var skill in skills)
            {
                // Enum.Parse needs each skill key to match a Skill member name exactly and throws
                // otherwise.
                var skillEnum = (Skill)System.Enum.Parse(typeof(Skill), skill.Key);
                var skillDisplay = Instantiate<SkillDisplay>(crewUI.skillPrefab);
                skillDisplay.useFullSkillString = true;
                skillDisplay.transform.SetParent(crewUI.skillRoot, false);
                skillDisplay.Set(skillEnum, skill.Value);
            }
        }
    }


    /// <summary>
    /// Shows the item section and the ship it builds together; with no ShipInfo the ship stats are
    /// hidden and the ship's rarity display receives 0.
    /// </summary>
    public static void ShowSchematic(Item item, Ship ship)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            panel.HideAll(false);
            panel.ShowItem(item.name, item.flavor, item.rarity, item.Type, item.ArchetypeId, null);
            panel.ShowShip(ship.name, ship.flavor, ship.icon, true);
            panel.Open();
        });
    }

    /// <summary>
    /// Static entry point that forwards the panel instance to ShowOpponentImpl.
    /// </summary>
    public static void ShowOpponent(ShipBattle.OpponentInfo opponent, bool showActions = false)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            ShowOpponentImpl(panel, opponent, showActions);
        });
    }

    /// <summary>
    /// Shows an opponent in the ship section without the schematic group. A null opponent clears
    /// only the advanced stats text; the name, image and stat widgets are not reset here.
    /// </summary>
    private static void ShowOpponentImpl(ItemInfoPopup panel, ShipBattle.OpponentInfo opponent, bool showActions = false)
    {
        panel.HideAll(false);
        panel.shipUI.obj.SetActive(true);
        panel.shipUI.schematicGroup.SetVisible(false);

        if (opponent != null)
        {
            panel.shipUI.shipName.text = opponent.name;
            panel.shipUI.shipFlavor.text = opponent.shipName;
            panel.shipUI.shipPreview.ImageRef = opponent.shipIcon;

            panel.shipUI.shieldStat.Set(BattleStat.StatType.Shields, opponent.shields);
            panel.shipUI.hullStat.Set(BattleStat.StatType.Hull, opponent.hull);
            panel.shipUI.attackStat.Set(BattleStat.StatType.Attack, opponent.attack, true, true);
            panel.shipUI.accuracyStat.Set(BattleStat.StatType.Accuracy, opponent.accuracy, true, true);
            panel.shipUI.evasionStat.Set(BattleStat.StatType.Evasion, opponent.evasion, true, true);
            // An opponent has one rarity value, used for both current and maximum.
            panel.shipUI.rarityDisplay.SetRarity(opponent.rarity, opponent.rarity);

            // Builds rich text of bold localized labels and raw values separated by "  /  ", for
            // example "<b>label:</b> 120  /  <b>label:</b> 400", ending with the crit bonus and no
            // trailing separator.
            string description = string.Empty;
            description += "<b>" + LanguageManager.Get("sbShields") + ":</b> " + opponent.shields + "  /  ";
            description += "<b>" + LanguageManager.Get("sbHull") + ":</b> " + opponent.hull + "  /  ";
            description += "<b>" + LanguageManager.Get("sbAttackRaw") + ":</b> " + opponent.attack + "  /  ";
            description += "<b>" + LanguageManager.Get("sbAttacksPerSecond") + ":</b> " + opponent.attacksPerSecond + "  /  ";
            description += "<b>" + LanguageManager.Get("sbAccuracyRaw") + ":</b> " + opponent.accuracy + "  /  ";
            description += "<b>" + LanguageManager.Get("sbEvasionPower") + ":</b> " + opponent.evasion + "  /  ";
            description += "<b>" + LanguageManager.Get("sbShieldRegen") + ":</b> " + opponent.shieldRegen + "  /  ";
            description += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> " + opponent.critChance + "  /  ";
            description += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> " + opponent.critBonus;

            panel.shipUI.advancedStats.text = description;
        } else
        {
            panel.shipUI.advancedStats.text = string.Empty;
        }


        // Action slots are filled in order from opponent.actions and any extra slots are hidden;
        // with four displays and two actions, the last two are hidden.
        panel.shipUI.shipActionsObj.SetActive(showActions);
        if (showActions)
        {
            var array = panel.shipUI.actionDisplays;
            for (int i = 0; i < array.Length; i++)
            {
                if (opponent != null && opponent.actions != null && i < opponent.actions.Length)
                {
                    array[i].gameObject.SetActive(true);

                    var action = opponent.actions[i];
                    array[i].Set(action);
                }
                else
                {
                    array[i].gameObject.SetActive(false);
                }
            }
        }

        panel.Open();
    }

    /// <summary>
    /// bonusHull is added only to the hull BattleStat; the advanced text comes from
    /// GetFullStatString unchanged.
    /// </summary>
    public static void ShowShip(ShipInfo ship, int bonusHull = 0)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) => 
        {
            panel.HideAll(false);
             panel.ShowShip(ship.name, ship.flavor, ship.icon, false, ship, bonusHull);
            panel.Open();
        });
    }

    /// <summary>
    /// Same as ShowShip but with the rarity display hidden and no hull bonus.
    /// </summary>
    public static void ShowOpponentShip(ShipInfo ship)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) => {
            panel.HideAll(false);
            panel.ShowShip(ship.name, ship.flavor, ship.icon, false, ship, 0, false);
            panel.Open();
        });
    }

    /// <summary>
    /// Schematic mode with no ShipInfo, so stats are hidden and the given rarity is shown.
    /// </summary>
    private void ShowShipInSchematic(string name, string flavor, ImageRef img, int rarity) {
        ShowShip(name, flavor, img, true, null, 0, true, rarity);
    }

    /// <summary>
    /// With a ShipInfo the stats block and rarity come from it. Without one the stats block is
    /// hidden, the advanced text cleared and the rarity parameter used. shouldShowRarity only
    /// toggles the rarity display's visibility.
    /// </summary>
    void ShowShip(string name, string flavor, ImageRef img, bool inSchematic, ShipInfo ship = null, int bonusHull = 0, bool shouldShowRarity = true, int rarity = 0) {
        shipUI.obj.SetActive(true);
        shipUI.schematicGroup.SetVisible(inSchematic);
        shipUI.rarityDisplay.gameObject.SetActive(shouldShowRarity);
        shipUI.shipName.text = name;
        shipUI.shipFlavor.text = flavor;
        shipUI.shipPreview.ImageRef = img;
        if (ship != null)
        {
            shipUI.statsObject.SetActive(true);
            shipUI.shieldStat.Set(BattleStat.StatType.Shields, ship.shields);
            shipUI.hullStat.Set(BattleStat.StatType.Hull, ship.hull + bonusHull);
            shipUI.attackStat.Set(BattleStat.StatType.Attack, ship.attack, true, true);
            shipUI.accuracyStat.Set(BattleStat.StatType.Accuracy, ship.accuracy, true, true);
            shipUI.evasionStat.Set(BattleStat.StatType.Evasion, ship.evasion, true, true);
            shipUI.rarityDisplay.SetRarity(ship.rarity, ship.rarity);

            shipUI.advancedStats.text = ship.GetFullStatString();
        } else
        {
            shipUI.advancedStats.text = string.Empty;
            shipUI.statsObject.SetActive(false);
            shipUI.rarityDisplay.SetRarity(rarity, rarity);
        }
    }

    void ShowFaction(Faction faction)
    {
        reputationUI.obj.SetActive(true);
        reputationUI.factionItem.Set(faction, false);
    }

    /// <summary>
    /// Looks up the key "rarity_N" and formats it with the localized name of the item type; rarity
    /// 3 for Equipment looks up "rarity_3" with the localized "Equipment" text as its argument.
    /// </summary>
    public static string GetRarityText(int rarity, ItemType type)
    {
        string key = string.Format("rarity_{0}", rarity);
        return LanguageManager.Get(key, LanguageManager.Get(type.ToString()));
    }

    /// <summary>
    /// Plain message view: title, body text and an image.
    /// </summary>
    public static void ShowMessage(string title, string message, ImageRef image)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) =>
        {
            panel.HideAll(false);
            panel._ShowMessage(title, message, image);
            panel.Open();
        });
    }

    void _ShowMessage(string title, string message, ImageRef image)
    {
        messageUI.obj.SetActive(true);
        messageUI.nameTxt.text = title;
        messageUI.messageTxt.text = message;
        messageUI.image.ImageRef = image;
    }

    public static void ShowLootBoxes(string title, string message)
    {
        UIMgr.Instance.EnsurePanel<ItemInfoPopup>((panel) => {
            panel.HideAll(false);
            panel._ShowLootBoxes(title, message);
            panel.Open();
        });
    }

    /// <summary>
    /// Assigns fixed icon paths to the five box slots. The jackpot display is updated only when
    /// there is an active gauntlet with a jackpot avatar; otherwise it keeps its previous contents.
    /// </summary>
    void _ShowLootBoxes(string title, string message)
    {
        lootBoxUI.obj.SetActive(true);
        lootBoxUI.box5Icon.ImageRef = new ImageRef("/gauntlet/gauntlet_box_05");
        lootBoxUI.box4Icon.ImageRef = new ImageRef("/gauntlet/gauntlet_box_04");
        lootBoxUI.box3Icon.ImageRef = new ImageRef("/gauntlet/gauntlet_box_03");
        lootBoxUI.box2Icon.ImageRef = new ImageRef("/gauntlet/gauntlet_box_02");
        lootBoxUI.box1Icon.ImageRef = new ImageRef("/items/equipment/loot_chest_01");
        var gauntlet = Account.Instance.character.ActiveGauntlet();
        if ( gauntlet == null) {
            return;
        }
        var jackpotAvatar = gauntlet.GetJackPotAvatar();
        if ( jackpotAvatar == null ) {
            return;
        }
        // The jackpot display is given rarity 1 out of a maximum of 5.
        lootBoxUI.jackpotDisplay.SetRarity(1, 5);
        lootBoxUI.jackpotDisplay.imgReward.ImageRef = jackpotAvatar.icon;
    }
}
