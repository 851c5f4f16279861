/*
 * Runs a full-screen crew details screen. A crew list sub-panel picks a crew member, and
 * OnCrewSelected stores it in _selectedCrew and subscribes UpdateCrewDetails to its Changed event.
 * The buttons, details, skills and overflow or buy-back overlay are all redrawn from that one
 * field. Start wires fixed listeners once. OnEnter subscribes to character events and adds
 * per-visit listeners that OnExit removes, so those two must stay paired. Favoriting, rank-up,
 * dismissal, buy-back and crew-limit purchases go to the server through CrewMessages, while
 * fusing, store links and the vault close this panel and hand over to another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on the fullscreen layer. Its public fields are serialized scene references, and its private
/// fields carry the selection state between Open, OnEnter and OnExit.
/// </summary>
public class CrewDetailsPanel : UIPanel {
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    public Button btnClose;
    public Button detailsCloseBtn;
    public TextMeshProUGUI crewInventoryTxt;

    [Header("Fusion")]
    public Button fuseBtn;
    public GameObject fuseHighlightObject;
    public UIPulse fuseHighlight;
    public RarityDisplay fuseRarity;
    public CanvasGroup fuseRarityGroup;
    public TextMeshProUGUI fuseBtnText;

    public GameObject immortalGroup;


    [Header("TopHUDBar")]
    public TopHudBar topHudBar;

    [Header("Experience Points")]
    public Button xpBtn;

    [Header("Details")]
    public Button infoDetailsBtn;
    public CanvasGroup infoDetailsGroup;
    public TextMeshProUGUI infoText;
    public GameObject normalGroup;

    [Header("Equipment Slots")]
    public Button equipBoostBtn;
    public GameObject advanceHighlightObject;
    public UIPulse advanceHighlight;
    public ParticleSystem advanceParticle;

    [Header("Buyback")]
    public Toggle buybackToggle;
    public BuyButton buybackBtn;
    public GameObject buybackNoneObj;
    public GameObject buybackBarObj;
    public WebSprite buybackNoneSprite;
    public GameObject buybackNoSlotsObj;

    [Header("Misc")]
    public Button rerollTempButton;
    public CrewCardXL detailCrewCard;
    public CrewDetailSFX detailSFX;
    public CrewDetailsGallery crewDetailGallery;
    public Button galleryBtn;

    public Button sellBtn;
    public UnityEngine.UI.Image sellImg;

    public TextMeshProUGUI actionBtnText;
    public Button actionBtn;

    public Button timeportalBtn;
    public Button cryostasisBtn;
    public NotificationIcon cryoPip;

    public GameObject unlockCrewGrp;
    public BuyButton unlockCrewBtn;

    public Toggle favoriteToggle;

    public GameObject filterInputGrp;
    public GameObject filterButtonGrp;
    public GameObject sortAndFilterObj;
    public Sprite dismissSprite, immortalSprite;
    public GameObject crewBusyGrp;
    public ScrollRect crewListRect;

    [Header("Sub Panels")]
    public SelectCrewPanel selectCrewPanel;
    public EquipItemPanel equipItemPanel;
    public ItemGetPanel itemGetPanel;
    public EquipGetPanel equipGetPanel;
    public CraftingPanel craftingPanel;
    public TrainingPopUpPanel applyExpTrainingsPanel;

    public TextMeshProUGUI _traitsText;

    public SkillDisplay[] _baseSkillDisplays;
    public SkillDisplay[] _buffedSkillDisplays;
    public GameObject[] _skillDisplayHolders;
    public GameObject _baseSkillPanel;
    /// <summary>
    /// Crew requested by Open. OnEnter replaces it with the remembered crew when that crew is
    /// found, passes it to the selector, then clears it.
    /// </summary>
    private Crew _initialCrew;
    /// <summary>
    /// Set by Open and reset in OnExit. When true, OnEnter plays the immortal moment for the
    /// selected crew.
    /// </summary>
    private bool _openedForImmortalize = false;
    private Crew _selectedCrew;
    /// <summary>
    /// Crew that was selected before buy-back mode was switched on. It is restored when the toggle
    /// goes off.
    /// </summary>
    private Crew _saveSelectedWhileInBuyBack;
    /// <summary>
    /// Crew being dismissed. It is kept so OnSellSuccess animates that crew rather than whatever is
    /// selected when the response arrives.
    /// </summary>
    private Crew _soldCrew;
    /// <summary>
    /// Id of the last selected crew, with 0 meaning none. OnExit leaves it as it is, so the next
    /// OnEnter can reselect the same crew.
    /// </summary>
    private int _lastSelectedCrewId = 0;
    /// <summary>
    /// Set in OnEnter and nulled in OnExit. The event handlers read it, so they only work while the
    /// panel is entered.
    /// </summary>
    private Character _character;
    public TextMeshProUGUI _maxText;
    public GameObject maxObject;
    public GameObject immortalAnimCancelBtn;

    /// <summary>
    /// Handle of the running UpdateExpirationTimer coroutine, or null when no timer is running.
    /// </summary>
    private Coroutine updateExpirationCoroutine;

    /// <summary>
    /// Set by Open when an overflow crew is preselected. OnEnter then scrolls the crew list to its
    /// bottom.
    /// </summary>
    private bool setScrollPositionToBottom;

    /// <summary>
    /// Configures the panel instance inside the EnsurePanel callback before calling panel.Open, so
    /// the fields are set by the time the panel enters. With selectOverflowCrew, and only when the
    /// crew count exceeds the limit, it collects the crew flagged InOverFlow, sorts them with the
    /// same comparer the list uses, and remembers the id of the one that sorts last.
    /// </summary>
    public static void Open(Crew initialCrew, bool openedForImmortalize = false, bool clearLastSelectedCrew = false, bool selectOverflowCrew = false) {
        UIMgr.Instance.EnsurePanel<CrewDetailsPanel>((panel) => {
            panel._initialCrew = initialCrew;
            panel._openedForImmortalize = openedForImmortalize;
            // Clearing the remembered id lets OnEnter fall back to initialCrew instead of the
            // previous selection.
            if (clearLastSelectedCrew) {
                panel._lastSelectedCrewId = 0;
            }
            if (selectOverflowCrew && Account.Instance.character.crew.Count > Account.Instance.character.crewLimit) {
                List<OwnedCrew> overflowCrew = new List<OwnedCrew>();
                for (int i = 0; i < Account.Instance.character.crew.Count; i++) {
                    if (Account.Instance.character.crew[i].InOverFlow) {
                        overflowCrew.Add(Account.Instance.character.crew[i]);
                    }
                }
                // Using CrewSelectorSort here makes "last" agree with the order shown in the
                // selector list.
                overflowCrew.Sort((c1, c2) => panel.CrewSelectorSort(c1, c2));
                panel._lastSelectedCrewId = overflowCrew.Last().id;
                panel.setScrollPositionToBottom = true;
            }
            panel.Open();
        });
    }

    /// <summary>
    /// Recolors the rank-up and fuse buttons for _selectedCrew, which must not be null. Rank-up
    /// turns orange and pulses only when every equipment slot is filled and the crew is below max
    /// equipment rank. Fuse turns orange and pulses when a fuse item covers the cost or another
    /// crew can be fused in.
    /// </summary>
    private void CheckButtonState() {

        // Rank Up Button enabled/disabled status
        var rankUpButtonColors = equipBoostBtn.colors;
        if (_selectedCrew.AreEquipmentSlotsFull() && !_selectedCrew.AtMaxEquipmentRank) {
            // highlight rank up button
            rankUpButtonColors.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            rankUpButtonColors.normalColor = UIConfig.UIColor.Orange;

            // animate rank up button
            advanceHighlightObject.SetActive(true);
            advanceHighlight.StartPulse();
        }
        else {
            // not highlight rank up button
            rankUpButtonColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            rankUpButtonColors.normalColor = UIConfig.UIColor.Blue;

            // static rank up button
            advanceHighlightObject.SetActive(false);
            advanceHighlight.StopPulse();
        }
        // Rank-up stays clickable while slots are still empty so that RankUp can show the
        // "insufficient" popup. It is disabled only at max rank.
        equipBoostBtn.interactable = !_selectedCrew.AtMaxEquipmentRank;
        equipBoostBtn.colors = rankUpButtonColors;
        // Fuse Button enabled/disabled status
        var fuseButtonColors = fuseBtn.colors;
        var hasCrewToFuseWith = _selectedCrew.FindCrewToFuse().Count > 0;
        if (!CanFuseWithAvailableItem() && !hasCrewToFuseWith) {
            // not highlight fuse button
            fuseButtonColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            fuseButtonColors.normalColor = UIConfig.UIColor.DefaultBlue;

            // static fuse button
            fuseHighlightObject.SetActive(false);
            fuseHighlight.StopPulse();
        }
        else {
            // highlight fuse button
            fuseButtonColors.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            fuseButtonColors.normalColor = UIConfig.UIColor.Orange;

            // animate fuse button
            fuseHighlightObject.SetActive(true);
            fuseHighlight.StartPulse();
        }
        fuseBtn.colors = fuseButtonColors;
    }
    /// <summary>
    /// Returns true only when honor is enabled, the crew is below max rarity, a compatible fuse
    /// item exists, and its quantity reaches FuseItemCost. For example, a cost of 3 with 2 items
    /// held gives false, and 3 held gives true.
    /// </summary>
    private bool CanFuseWithAvailableItem() {
        if (!Account.Instance.environment.honorEnabled) {
            return false;
        }
        if (_selectedCrew.rarity >= _selectedCrew.maxRarity) {
            return false;
        }
        Item fuseItem = _selectedCrew.FindCompatibleFuseItem();
        if (fuseItem == null) {
            return false;
        }
        return fuseItem.Quantity >= _selectedCrew.FuseItemCost;
    }

    /// <summary>
    /// One-time wiring. Listeners added here are never removed, unlike the per-visit ones that
    /// OnEnter adds and OnExit strips.
    /// </summary>
    private void Start() {
        // close button
        btnClose.onClick.AddListener(Close);

        fuseHighlightObject.SetActive(false);
        advanceHighlightObject.SetActive(false);
        immortalAnimCancelBtn.SetActive(false);
        fuseHighlight.StopPulse();
        advanceHighlight.StopPulse();
        UpdateUnlockCrewButton();
        unlockCrewBtn.button.onClick.AddListener(OnCrewMaxIncreasePurchaseClick);

        // training button
        xpBtn.onClick.AddListener(OpenXpTrainingSelector);

        // fuse button
        fuseBtn.onClick.AddListener(OnFuseClick);

        // The reroll button is optional, so it is wired only when assigned.
        if (rerollTempButton != null) {
            rerollTempButton.onClick.AddListener(() => {
                // Passes the selection to CrewRerollPanel through its static field before
                // switching panels.
                CrewRerollPanel.selectedCrew = _selectedCrew;
                UIMgr.Instance.GotoPanel(typeof(CrewRerollPanel));
            });
        }

        // advance button
        equipBoostBtn.onClick.AddListener(RankUp);

        // sell button
        sellBtn.onClick.AddListener(SellCrew);

        // With buy-back disabled, the toggle and buy button are hidden and the vault and
        // time-portal buttons follow collectionsEnabled instead.
        if (Account.Instance.environment.buyBackEnabled) {
            buybackToggle.onValueChanged.AddListener(HandleBuyBackToggleHandle);
            buybackBtn.button.onClick.AddListener(OnBuyBackClick);
        }
        else {
            buybackToggle.gameObject.SetActive(false);
            buybackBtn.gameObject.SetActive(false);
            timeportalBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
            cryostasisBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
        }

        // Gives each equipment slot on the card its own click handler for its index.
        for (int i = 0; i < detailCrewCard.eqpSlots.Length; i++) {
            CreateEquipmentSlot(i);
        }
        // The info and normal groups swap visibility, so exactly one of them is shown after either
        // button.
        infoDetailsBtn.onClick.AddListener(delegate {
            infoDetailsGroup.gameObject.SetActive(true);
            normalGroup.SetActive(false);
        });
        detailsCloseBtn.onClick.AddListener(delegate {
            infoDetailsGroup.gameObject.SetActive(false);
            normalGroup.SetActive(true);
        });
        SetupSubPanels();
    }

    /// <summary>
    /// Enters or leaves buy-back mode. The selector switches lists, the normal controls lose
    /// interactivity, the buy-back bar shows, and sort and filter hide while the mode is on.
    /// </summary>
    private void HandleBuyBackToggleHandle(bool isOn) {
        selectCrewPanel.SetBuyBackMode(isOn);
        this.normalGroup.GetComponent<CanvasGroup>().interactable = !isOn;
        this.buybackBarObj.SetActive(isOn);
        // Follows the same rule OnEnter uses for the action button, with the added condition that
        // buy-back is off.
        actionBtn.gameObject.SetActive(!isOn && !Account.Instance.environment.collectionsEnabled) ;
        _updateVisibilityOfNoneObjectForBuyBack();
        sortAndFilterObj.SetActive(!isOn);

        // Saves the current crew before SelectFirstCandidate replaces the selection, and forces
        // the normal view over the info view. Leaving the mode restores the saved crew both in
        // this panel's state and in the list's selection.
        if (isOn) {
            _saveSelectedWhileInBuyBack = _selectedCrew;
            selectCrewPanel.SelectFirstCandidate();
            normalGroup.SetActive(true);
            infoDetailsGroup.gameObject.SetActive(false);
        }
        else {
            OnCrewSelected(_saveSelectedWhileInBuyBack);
            selectCrewPanel.SelectCrew(_saveSelectedWhileInBuyBack, true);
        }
        // The tutorial event only fires once the character reaches the level threshold.
        if (Account.Instance.character.level >= Account.Instance.environment.LevelRequirement123s) {
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> {
                { "event", "reenlistment_123" },
            });
        }
    }

    /// <summary>
    /// Shows the count of claimable milestones on the vault button. It is subscribed to
    /// OnMilestoneChanged while the panel is entered.
    /// </summary>
    public void SetCryoPip() {
        cryoPip.SetCount(_character.ClaimableMilestones());
    }

    /// <summary>
    /// Picks one of three buy-back layouts. With the toggle on and nobody in buy-back, it shows the
    /// empty placeholder. With the toggle on and crew waiting, it shows the overflow group and a
    /// buy button. With the toggle off, it hides the buy-back elements and restores the vault and
    /// portal buttons.
    /// </summary>
    private void _updateVisibilityOfNoneObjectForBuyBack() {
        var c = Account.Instance.character;
        var isDisplayBuyBackObject = buybackToggle.isOn;
        // Counts overflow crew too. For example, 100 crew with a limit of 100 gives false, which
        // hides the buy button and shows the no-slots notice.
        var hasEmptySlot = c.CrewCountWithOverFlow() < c.crewLimit;

        if (isDisplayBuyBackObject && !c.HasCrewInBuyBack()) {
            buybackNoneObj.SetActive(true);
            detailCrewCard.overflowGroup.SetActive(false);
            buybackNoneSprite.ImageRef = new ImageRef("faction_missions/mission_cardassian");
            buybackBtn.gameObject.SetActive(false);
            timeportalBtn.gameObject.SetActive(false);
            cryostasisBtn.gameObject.SetActive(false);
            buybackNoSlotsObj.SetActive(!hasEmptySlot);

            
        }
        else if (isDisplayBuyBackObject) {
            buybackNoneObj.SetActive(false);
            detailCrewCard.overflowGroup.SetActive(true);
            buybackBtn.gameObject.SetActive(hasEmptySlot);
            timeportalBtn.gameObject.SetActive(false);
            cryostasisBtn.gameObject.SetActive(false);
            buybackNoSlotsObj.SetActive(!hasEmptySlot);
        }
        else {
            buybackNoneObj.SetActive(false);
            buybackBtn.gameObject.SetActive(false);
            timeportalBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
            cryostasisBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
            buybackNoSlotsObj.SetActive(false);
        }
    }
    /// <summary>
    /// Connects the sub-panel callbacks. It is called from Start only, since a second call would
    /// subscribe every handler twice.
    /// </summary>
    private void SetupSubPanels() {
        // Closing the equip panel hands focus back to the crew selector. A slot index of -1 means
        // nothing was equipped.
        equipItemPanel.OnClose += (int equippedSlot) => {
            selectCrewPanel.Entered = true;
            if (equippedSlot != -1) {
                EquipmentSlotPrefab slot = detailCrewCard.eqpSlots[equippedSlot];
                if (slot.equipParticle != null) {
                }
            }
        };
        // After crafting closes, the equip list is rebuilt so that newly made items appear.
        craftingPanel.OnClose += () => {
            equipItemPanel.PopulateEquipItems();
        };
        // Finishing the root recipe closes crafting and goes straight to the equip confirmation.
        craftingPanel.OnCraftRoot += () => {
            craftingPanel.OnCloseClick();
            equipItemPanel.DisplayEquipConfirm();
        };

        // Following an item source navigates elsewhere, so the whole details panel closes.
        craftingPanel.OnFollowSource += () => {
            Close();
        };

        itemGetPanel.OnFollowSource += () => {
            Close();
        };
        // Closing the item-get panel refreshes the equip list and hides the item-get panel and its
        // detail view.
        itemGetPanel.OnClose += () => {
            equipItemPanel.PopulateEquipItems();
            itemGetPanel.gameObject.SetActive(false);
            itemGetPanel.HideDetailPanel();
        };
    }

    /// <summary>
    /// Per-visit setup, undone by OnExit. It subscribes to character events, gives a skill-change
    /// listener to each crew owned at entry, and restores the remembered crew. It then builds the
    /// selector, which auto-selects a crew and reports it to OnCrewSelected, and refreshes the
    /// button states.
    /// </summary>
    protected override void OnEnter() {
        // The dismiss animation actor starts invisible until DismissMoment plays.
        detailSFX.dismissCrewActor.GetComponent<CanvasGroup>().alpha = 0;

        topHudBar.Open(true);

        _character = Account.Instance.character;
        _character.OnMilestoneChanged += SetCryoPip;
        _character.CrewCountChanged += UpdateCrewCount;
        _character.ItemCountChanged += OnItemCountChanged;
        _character.CrewLimitChanged += OnCrewLimitChanged;
        _character.NextCostCrewLimitIncreaseChanged += OnNextCostCrewLimitIncreaseChanged;

        for (int i = 0; i < _character.crew.Count; i++) {
            _character.crew[i].OnSkillsValueChange += UpdateBaseSkillDisplay;
        }

        SetCryoPip();

        // UpdateCrewDetails replaces this listener on every selection, and OnExit removes it.
        favoriteToggle.onValueChanged.AddListener((b) => {
            SetFavorite(b);
        });
        UpdateCrewCount();

        infoDetailsGroup.gameObject.SetActive(false);
        normalGroup.SetActive(true);

        galleryBtn.onClick.AddListener(OpenGallery);
        crewDetailGallery.CloseGallery();

        // When the remembered crew is still found, it takes precedence over the crew passed to
        // Open.
        Crew lastSelectedCrew = _character.FindCrew(_lastSelectedCrewId);
        if (lastSelectedCrew != null) {
            _initialCrew = lastSelectedCrew;
        }

        SelectCrewPanel.Build(selectCrewPanel)
            .CrewSorter(CrewSelectorSort)
            .OnSelected(OnCrewSelected)
            .CurrentCrew(_initialCrew)
            .ShowOverflow(true)
            .AutoSelectInitialCrew(true)
            .Show();
        // Cleared so a later entry cannot reuse a stale crew from an earlier Open.
        _initialCrew = null;


        // These methods dereference _selectedCrew, so they rely on the selector having chosen a
        // crew during Show.
        CheckButtonState();
        CheckTrainingButtonState();
        UpdateActionButtonStates();

        if (_openedForImmortalize) {
            detailSFX.ImmortalMoment(_selectedCrew);
            detailCrewCard.immortalImg.gameObject.SetActive(true);
            selectCrewPanel.ActivateImmortalBg();
        }
        // The action button and the base skill panel are shown in opposite cases of
        // collectionsEnabled.
        actionBtn.gameObject.SetActive(!Account.Instance.environment.collectionsEnabled);
        _baseSkillPanel.SetActive(Account.Instance.environment.collectionsEnabled);

        if (Account.Instance.environment.collectionsEnabled) {
            cryoPip.SetCount(Account.Instance.character.ClaimableMilestones());

            cryostasisBtn.gameObject.SetActive(true);
            timeportalBtn.gameObject.SetActive(true);

            // Opens the stasis vault with a callback that returns to this panel, then closes this
            // panel.
            cryostasisBtn.onClick.AddListener(() => {
                StasisVaultPanel.OpenPanel(() =>
                {
                    UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
                });

                UIMgr.Instance.ClosePanel<CrewDetailsPanel>();


            });
            timeportalBtn.onClick.AddListener(() => {
                UIMgr.Instance.GotoPanel(typeof(StoreFront));
                UIMgr.Instance.ClosePanel<CrewDetailsPanel>();
            });
        }

        // In a ScrollRect a vertical normalized position of 0 is the bottom, which is where the
        // list scrolls for overflow selection.
        if (setScrollPositionToBottom) {
            crewListRect.verticalNormalizedPosition = 0;
        }
        if (Account.Instance.character.level >= Account.Instance.environment.LevelRequirement123s) {
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> {
                { "event", "dismiss_123_event" },
            });
        }
    }

    public void OpenGallery() {
        crewDetailGallery.OpenGallery(_selectedCrew);
    }

    /// <summary>
    /// Does nothing unless collections are enabled. Base displays show each base entry with its
    /// base value. Buffed display i shows base entry i when one exists, otherwise modified entry i,
    /// with the buffed value from GetSkill. For example, 2 base and 3 modified entries fill buffed
    /// displays 0 and 1 with base skills and display 2 with modified entry 2. The display arrays
    /// must hold at least as many elements as the entries.
    /// </summary>
    void UpdateBaseSkillDisplay() {
        if (!Account.Instance.environment.collectionsEnabled) {
            return;
        }

        var baseSkillEntries = _selectedCrew.GetBaseSkillEntries();
        for (int i = 0; i < baseSkillEntries.Length; i++) {
            var display = _baseSkillDisplays[i];
            var skillEntry = baseSkillEntries[i];

            display.gameObject.SetActive(true);
            display.Set(skillEntry);
            display.SetProficiency(skillEntry.skill, _selectedCrew.GetBaseSkill(skillEntry.skill));
        }

        var modifiedSkillEntries = _selectedCrew.GetSkillEntries(true);
        for (int i = 0; i < modifiedSkillEntries.Length; i++) {
            var display = _buffedSkillDisplays[i];
            var skillEntry = i < baseSkillEntries.Length ? baseSkillEntries[i] : modifiedSkillEntries[i];

            display.gameObject.SetActive(true);
            _skillDisplayHolders[i].SetActive(true);
            display.Set(skillEntry);
            display.SetProficiency(skillEntry.skill, _selectedCrew.GetSkill(skillEntry.skill));
        }
    }

    /// <summary>
    /// Escape closes the innermost open sub-panel first, checking crafting, then item-get, then
    /// equip, before falling back to the base behavior.
    /// </summary>
    public override void OnEscapePressed() {
        if (craftingPanel.Entered) {
            craftingPanel.GoBackRecipeTree();
            return;
        }

        if (itemGetPanel.Entered) {
            itemGetPanel.Close();
            return;
        }

        if (equipItemPanel.Entered) {
            equipItemPanel.OnBack();
            return;
        }

        base.OnEscapePressed();
    }

    /// <summary>
    /// Sort comparer for the crew list. Each step compares c2 to c1, so larger values come first:
    /// available before busy, favorites first, then more notifications, higher level, higher max
    /// rarity, and higher rarity. For example, two available non-favorites with no notifications
    /// and levels 50 and 40 put the level 50 crew first. Returns 0 only when all six keys tie.
    /// </summary>
    private int CrewSelectorSort(Crew c1, Crew c2) {
        CrewNotificationManager cnm = CrewNotificationManager.instance;

        int availableComparison = c2.Available.CompareTo(c1.Available);
        if (availableComparison != 0) {
            return availableComparison;
        }

        int favoriteComparison = c2.isFavorite.CompareTo(c1.isFavorite);
        if (favoriteComparison != 0) {
            return favoriteComparison;
        }

        int notificationComparison = cnm.CrewNotificationCount(c2).CompareTo(cnm.CrewNotificationCount(c1));
        if (notificationComparison != 0) {
            return notificationComparison;
        }
        
        int levelComparison = c2.level.CompareTo(c1.level);
        if (levelComparison != 0) {
            return levelComparison;
        }

        int maxRarityComparison = c2.maxRarity.CompareTo(c1.maxRarity);
        if (maxRarityComparison != 0) {
            return maxRarityComparison;
        }

        return c2.rarity.CompareTo(c1.rarity);
    }

    /// <summary>
    /// The training button turns orange whenever the character owns any crew experience training
    /// item.
    /// </summary>
    private void CheckTrainingButtonState() {
        var xpBtnColors = xpBtn.colors;
        if (_character.HasItemOfType(ItemType.CrewExperienceTraining)) {
            // highlight training button
            xpBtnColors.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            xpBtnColors.normalColor = UIConfig.UIColor.Orange;
        }
        else {
            // not highlight training button
            xpBtnColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            xpBtnColors.normalColor = UIConfig.UIColor.Blue;
        }
        xpBtn.colors = xpBtnColors;
    }

    /// <summary>
    /// Always resets the action button to "get more crew" first. If a limit-increase cost exists,
    /// it shows the unlock group. Otherwise, when the roster is full including overflow, it
    /// switches the action button to the currency store.
    /// </summary>
    void UpdateActionButtonStates() {
        var c = Account.Instance.character;
        unlockCrewGrp.SetActive(false);

        SetupActionButtonForGetCrew();
        if (_character.nextCrewLimitIncreaseCost != null) {
            unlockCrewGrp.SetActive(true);
        }
        else if (c.CrewCountWithOverFlow() >= c.crewLimit) {
            SetupActionButtonForDilithium();
        }
    }

    /// <summary>
    /// RemoveAllListeners keeps a single click handler on the action button.
    /// </summary>
    private void SetupActionButtonForDilithium() {
        var moreDilithiumText = LanguageManager.Get("IncreaseVIP");
        actionBtnText.text = moreDilithiumText;
        actionBtn.onClick.RemoveAllListeners();
        actionBtn.onClick.AddListener(OnMoreDilithiumClick);
    }

    /// <summary>
    /// Also adds OnMoreCrewClick to the time-portal button. OnExit removes that button's listeners.
    /// </summary>
    void SetupActionButtonForGetCrew() {
        var getMoreCrewText = LanguageManager.Get("GetMoreCrew");
        actionBtnText.text = getMoreCrewText;
        actionBtn.onClick.RemoveAllListeners();

        actionBtn.onClick.AddListener(OnMoreCrewClick);
        timeportalBtn.onClick.AddListener(OnMoreCrewClick);
    }

    /// <summary>
    /// Undoes OnEnter. It stops the timer, unsubscribes every event, clears the selection, resets
    /// the sub-panels and per-visit listeners, and turns the buy-back toggle off.
    /// </summary>
    protected override void OnExit() {
        clearExpirationCoroutine();

        topHudBar.Close();

        _character.CrewCountChanged -= UpdateCrewCount;
        _character.ItemCountChanged -= OnItemCountChanged;
        _character.CrewLimitChanged -= OnCrewLimitChanged;
        _character.NextCostCrewLimitIncreaseChanged -= OnNextCostCrewLimitIncreaseChanged;
        _character.OnMilestoneChanged -= SetCryoPip;

        // Walks the current crew list. C# allows removing a handler that was never added, so crew
        // gained after entry cause no error.
        for (int i = 0; i < _character.crew.Count; i++) {
            _character.crew[i].OnSkillsValueChange -= UpdateBaseSkillDisplay;
        }

        // Must run before _selectedCrew is nulled a few lines below, or the Changed handler would
        // stay attached.
        RemoveCrewChangedListener();

        detailCrewCard.crew = null;
        _character = null;
        _selectedCrew = null;
        _openedForImmortalize = false;
        craftingPanel.Entered = false;
        applyExpTrainingsPanel.Entered = false;
        itemGetPanel.Entered = false;
        itemGetPanel.Cleanup();
        equipItemPanel.Entered = false;
        equipItemPanel.Cleanup();
        selectCrewPanel.Entered = false;
        selectCrewPanel.Cleanup(true);
        favoriteToggle.onValueChanged.RemoveAllListeners();
        buybackNoneSprite.ImageRef = null;

        galleryBtn.onClick.RemoveAllListeners();
        timeportalBtn.onClick.RemoveAllListeners();
        cryostasisBtn.onClick.RemoveAllListeners();
        actionBtn.onClick.RemoveAllListeners();

        // Setting isOn fires onValueChanged, so when buy-back is enabled HandleBuyBackToggleHandle
        // runs here.
        if (buybackToggle.isOn) {
            buybackToggle.isOn = false;
        }
    }
    /// <summary>
    /// Shows "count/limit" including overflow crew. For example, 103 crew with a limit of 100
    /// prints 103 in red, while 100 of 100 stays plain.
    /// </summary>
    private void UpdateCrewCount() {
        int currentCrew = _character.CrewCountWithOverFlow();

        string format = currentCrew <= _character.crewLimit ? "{0}/{1}" : "<color=red>{0}</color>/{1}";
        crewInventoryTxt.text = string.Format(format, currentCrew, _character.crewLimit);
    }

    /// <summary>
    /// A new limit can change the red count, the action button choice and the buy-back free-slot
    /// state.
    /// </summary>
    private void OnCrewLimitChanged() {
        UpdateCrewCount();
        UpdateActionButtonStates();
        _updateVisibilityOfNoneObjectForBuyBack();
    }

    private void OnNextCostCrewLimitIncreaseChanged() {
        UpdateUnlockCrewButton();
        UpdateActionButtonStates();
    }

    private void OnItemCountChanged() {
        CheckTrainingButtonState();
    }

    /// <summary>
    /// The lambda captures this call's own index parameter, so each slot opens its own index.
    /// RemoveAllListeners prevents duplicate handlers, and slots without a button are skipped.
    /// </summary>
    private void CreateEquipmentSlot(int index) {
        if (detailCrewCard.eqpSlots[index].button != null) {
            detailCrewCard.eqpSlots[index].button.onClick.RemoveAllListeners();
            detailCrewCard.eqpSlots[index].button.onClick.AddListener(() => {
                OnEquipmentSlotClick(index);
            });
        }
    }

    /// <summary>
    /// Opens the equip panel for the selected crew and slot and marks the other sub-panels not
    /// entered, so escape routes to the equip panel.
    /// </summary>
    private void OnEquipmentSlotClick(int index) {
        equipItemPanel.Open(new EquipPanelContext(_selectedCrew, index));
        craftingPanel.Entered = false;
        itemGetPanel.Entered = false;
        selectCrewPanel.Entered = false;
        applyExpTrainingsPanel.Entered = false;
    }

    /// <summary>
    /// Selection callback from the crew list. It always refreshes the buy-back layout, but returns
    /// early when the crew is unchanged. Otherwise it moves the Changed subscription to the new
    /// crew, remembers its id (0 when null), redraws details and skills, and sets one of three
    /// overlays: buy-back, overflow, or normal.
    /// </summary>
    public void OnCrewSelected(Crew selectedCrew) {
        _updateVisibilityOfNoneObjectForBuyBack();
        if (_selectedCrew == selectedCrew) {
            return;
        }

        RemoveCrewChangedListener();
        _selectedCrew = selectedCrew;
        detailCrewCard.crew = _selectedCrew;
        if (_selectedCrew != null) {
            _lastSelectedCrewId = _selectedCrew.id;
            _selectedCrew.Changed += UpdateCrewDetails;
            UpdateCrewDetails();
        }
        else {
            _lastSelectedCrewId = 0;
        }

        //Hide Skill displays so there is no weird display if the player doesn't have the right amount of skills
        for (int i = 0; i < _baseSkillDisplays.Length; i++) {
            _skillDisplayHolders[i].SetActive(false);
        }

        UpdateBaseSkillDisplay();

        // In buy-back mode, a null selection just stops the timer. A selected crew dims the normal
        // controls to 0.3 opacity, shows the buy-back cost and message, and starts the countdown.
        if (buybackToggle.isOn)
        {
            if (_selectedCrew == null)
            {
                clearExpirationCoroutine();
            }
            else if (Account.Instance.character.HasCrewInBuyBack())
            {
                normalGroup.GetComponent<CanvasGroup>().alpha = 0.3f;
                normalGroup.GetComponent<CanvasGroup>().interactable = false;
                detailCrewCard.overflowGroup.SetActive(true);
                buybackBtn.Set(LanguageManager.Get("Buyback"), Account.Instance.character.CreateCostForCrewBuyBack(_selectedCrew));
                UpdateUnlockCrewButton();
                detailCrewCard.overflowText.text = detailCrewCard.overflowText.text = LanguageManager.Get("CrewBuyback", _selectedCrew.shortName);
                detailCrewCard.overflowTimer.text = _selectedCrew.expiration.FormatSecondsFromNow();

                updateExpirationCoroutine = StartCoroutine(UpdateExpirationTimer());
            }
        }
        else if (_selectedCrew.InOverFlow)
        {
            normalGroup.GetComponent<CanvasGroup>().alpha = 0.3f;
            normalGroup.GetComponent<CanvasGroup>().interactable = false;
            detailCrewCard.overflowGroup.SetActive(true);
            detailCrewCard.overflowText.text = LanguageManager.Get("CrewOverflow", _selectedCrew.shortName);
            detailCrewCard.overflowTimer.text = _selectedCrew.expiration.FormatSecondsFromNow();
            buybackBtn.gameObject.SetActive(false);
            timeportalBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
            cryostasisBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);


            updateExpirationCoroutine = StartCoroutine(UpdateExpirationTimer());
        }
        else
        {
            // A normal crew restores full opacity and interactivity, hides the overlay, and stops
            // any countdown.
            normalGroup.GetComponent<CanvasGroup>().alpha = 1;
            normalGroup.GetComponent<CanvasGroup>().interactable = true;
            detailCrewCard.overflowGroup.SetActive(false);
            buybackBtn.gameObject.SetActive(false);
            timeportalBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
            cryostasisBtn.gameObject.SetActive(Account.Instance.environment.collectionsEnabled);
            clearExpirationCoroutine();
        }
    }

    /// <summary>
    /// Returns at once when no timer is running. Otherwise it stops the timer and clears the
    /// handle.
    /// </summary>
    private void clearExpirationCoroutine() {
        if (updateExpirationCoroutine==null) {
            return;
        }
        StopCoroutine(updateExpirationCoroutine);
        updateExpirationCoroutine = null;
    }

    /// <summary>
    /// Refreshes the countdown once per second while a crew is selected and its expiration is
    /// defined. It then clears the handle so clearExpirationCoroutine has nothing left to stop.
    /// </summary>
    IEnumerator UpdateExpirationTimer()
    {
        while (_selectedCrew != null && _selectedCrew.expiration.IsDefined) {
            detailCrewCard.overflowTimer.text = _selectedCrew.expiration.FormatSecondsFromNow();
            yield return Yielders.Seconds(1f);
        }
            updateExpirationCoroutine = null;
    }

    /// <summary>
    /// Runs on selection and on every Changed event of the selected crew. The fuse button shows
    /// when the crew is below max rarity or has a fuse partner, and its preview shows rarity plus
    /// one. For example, rarity 3 with max 5 previews 4.
    /// </summary>
    private void UpdateCrewDetails() {
        CheckButtonState();
        this.xpBtn.interactable = !_selectedCrew.XpSaturated();
        BuildDetails();

        bool showFuseButton = _selectedCrew.rarity != _selectedCrew.maxRarity;
        if (!showFuseButton) {
            showFuseButton = _selectedCrew.FindCrewToFuse().Count > 0;
        }
        fuseBtn.gameObject.SetActive(showFuseButton);
        if (showFuseButton) {
            fuseRarityGroup.alpha = 1;
            fuseRarity.SetRarity(_selectedCrew.rarity + 1, _selectedCrew.rarity + 1);
            fuseBtnText.text = LanguageManager.Get("FuseButton_Available");
        }
        else {
            fuseRarityGroup.alpha = 0;
            fuseBtnText.text = LanguageManager.Get("FuseButton_MaxRarity");
        }

        // Immortal crew show the immortal group and background, use the immortal sprite on the
        // dismiss button, and hide the XP slider.
        bool immortal = _selectedCrew.IsImmortal();
        if (immortal) {
            immortalGroup.SetActive(true);
            sellImg.sprite = immortalSprite;
            selectCrewPanel.ActivateImmortalBg();
            detailCrewCard.immortalImg.ImageRef = new ImageRef("collection_vault/vault_item_bg_popup");
            detailCrewCard.immortalImg.gameObject.SetActive(true);
        }
        else {
            immortalGroup.SetActive(false);
            sellImg.sprite = dismissSprite;
        }
        detailCrewCard.xpSlider.gameObject.SetActive(!immortal);

        // The busy marker reflects the same conditions under which SellCrew refuses a dismissal:
        // not passively idle, not actively idle, or favorite.
        crewBusyGrp.SetActive(!_selectedCrew.PassiveIdle || !_selectedCrew.ActiveIdle || _selectedCrew.isFavorite);

        // Listeners are removed before isOn is set, so that syncing the toggle to the crew does
        // not send a favorite request. They are added back afterwards.
        favoriteToggle.onValueChanged.RemoveAllListeners();
        favoriteToggle.isOn = _selectedCrew.isFavorite;
        favoriteToggle.onValueChanged.AddListener((b) => {
            SetFavorite(b);
        });
    }

    /// <summary>
    /// Builds the traits label followed by comma-separated trait names. For example, two traits
    /// become "label A, B", and no traits leave only the label. The result goes into both the
    /// details and overflow texts.
    /// </summary>
    void BuildDetails() {
        StringBuilder traits = new StringBuilder();
        traits.Append(LanguageManager.Get("CrewDetails_Traits") + " ");
        var cfg = ConfigFromServer.Instance;
        for (int i = 0; i < _selectedCrew.traits.Count; i++) {
            if (i > 0) {
                traits.Append(", ");
            }
            traits.Append(cfg.NameForTrait(_selectedCrew.traits[i]));
        }
        _traitsText.text = traits.ToString();
        detailCrewCard.overflowTraitText.text = traits.ToString();

        MaxDetails();
    }

    /// <summary>
    /// Shows the cap achiever's name and formatted date when one is set. Otherwise it hides the
    /// object and leaves the text empty.
    /// </summary>
    void MaxDetails() {
        StringBuilder capAchiever = new StringBuilder();

        if (_selectedCrew.cap_achiever != null) {
            capAchiever.Append(LanguageManager.Get("CrewDetails_CapAchiever"));
            capAchiever.Append(_selectedCrew.cap_achiever.name);
            capAchiever.Append(" - ");
            capAchiever.Append(_selectedCrew.cap_achiever.FormatDate());

            maxObject.SetActive(true);
        }
        else {
            maxObject.SetActive(false);
        }
        _maxText.text = capAchiever.ToString();
    }

    /// <summary>
    /// Ignores clicks while the training panel is already open.
    /// </summary>
    void OpenXpTrainingSelector() {
        if (applyExpTrainingsPanel.Entered) {
            return;
        }
        applyExpTrainingsPanel.Open(_selectedCrew);
    }

    /// <summary>
    /// Sends the favorite change. The toggle and the list's favorite state are updated only in the
    /// success callback.
    /// </summary>
    void SetFavorite(bool value) {
        CrewMessages.SetFavorite(_selectedCrew.id, value, request => {
            SetFavoriteComplete(value);
        },
        ErrorPanel.DoStandardError);
    }

    void SetFavoriteComplete(bool value) {
        favoriteToggle.isOn = value;
        selectCrewPanel.UpdateCrewFavorites();
    }

    /// <summary>
    /// At max rank, only a popup shows. With all slots filled, it sends the rank-up request and
    /// plays the particle right away, without waiting for the response. Otherwise a popup explains
    /// that the slots are insufficient.
    /// </summary>
    void RankUp() {
        if(_selectedCrew.AtMaxEquipmentRank) {
            ConfirmationPopupPanel.Build()
                .TTitle("RankCrewMaximumTitle")
                .TMessage("RankCrewMaximumMessage")
                .ConfirmText(LanguageManager.Get("Understood"))
                .UseBigConfirm()
                .Show();

            return;
        } 

        if (_selectedCrew.AreEquipmentSlotsFull()) {
            CrewMessages.RankUp(_selectedCrew.id, request => {
            }, ErrorPanel.DoStandardError);
            if (advanceParticle != null) {
                advanceParticle.Play();
            }
        }
        else {
            ConfirmationPopupPanel.Build()
                .TTitle("RankCrewInsufficientTitle")
                .TMessage("RankCrewInsufficientMessage")
                .ConfirmText(LanguageManager.Get("Understood"))
                .UseBigConfirm()
                .Show();
        }
    }

    /// <summary>
    /// Called before _selectedCrew is replaced or cleared, so the old crew stops redrawing this
    /// panel.
    /// </summary>
    void RemoveCrewChangedListener() {
        if (_selectedCrew != null) {
            _selectedCrew.Changed -= UpdateCrewDetails;
        }
    }

    /// <summary>
    /// Checks run in order, each showing its own popup and returning. The crew must not be on a
    /// battlestation, a voyage or a shuttle, must not be a favorite, and the roster must stay above
    /// the minimum. For example, a minimum of 10 with 10 crew blocks the sale. Only then does the
    /// confirmation open; immortal crew get the "Freeze" wording.
    /// </summary>
    public void SellCrew() {
        _soldCrew = _selectedCrew;
        if (!_selectedCrew.PassiveIdle) {
            ConfirmationPopupPanel.Build()
                .Title(LanguageManager.Get("DismissErrorTitle"))
                .Message(LanguageManager.Get("DismissErrorBattlestation"))
                .UseBigConfirm(true)
                .Show();
            return;
        }

        if (!_selectedCrew.ActiveIdle) {
            if (_selectedCrew.ActiveStatus == CrewActiveStatus.OnVoyage) {
                ConfirmationPopupPanel.Build()
                    .Title(LanguageManager.Get("DismissErrorTitle"))
                    .Message(LanguageManager.Get("DismissErrorVoyage"))
                    .UseBigConfirm(true)
                    .Show();
            }
            else {
                ConfirmationPopupPanel.Build()
                    .Title(LanguageManager.Get("DismissErrorTitle"))
                    .Message(LanguageManager.Get("DismissErrorShuttle"))
                    .UseBigConfirm(true)
                    .Show();
            }
            return;
        }

        if (_selectedCrew.isFavorite) {
            ConfirmationPopupPanel.Build()
                .Title(LanguageManager.Get("DismissErrorTitle"))
                .Message(LanguageManager.Get("DismissErrorFavorite"))
                .UseBigConfirm(true)
                .Show();
            return;
        }

        if (Account.Instance.character.CrewCountWithOverFlow() <= ConfigFromServer.Instance.minimal_crew_count) {
            ConfirmationPopupPanel.Build()
                .TTitle("SellCrewBelowMinimumTitle")
                .TMessage("SellCrewBelowMinimumMessage")
                .UseBigConfirm()
                .Show();
            return;
        }

        if (_selectedCrew.IsImmortal()) {
            ConfirmationPopupPanel.Build()
                .TTitle("SellImmortalizedCrewTitle", _selectedCrew.name)
                .TMessage("SellImmortalizedCrewMessage", _selectedCrew.name)
                .ConfirmText(LanguageManager.Get("Freeze"))
                .OnConfirm(() => {
                    // The UI is locked and the sell button disabled until the server responds.
                    // OnSellSuccess and OnSellError both undo this.
                    sellBtn.interactable = false;
                    UIMgr.Instance.IsUILocked = true;
                    CrewMessages.Sell(_selectedCrew.id, OnSellSuccess, OnSellError);
                }).Show();
        }
        else {
            var sell = ConfirmationPopupPanel.Build()
                .TTitle("SellCrewTitle", _selectedCrew.name)
                .TMessage("SellCrewMessage2", _selectedCrew.name)
                .ConfirmText(LanguageManager.Get("Dismiss"))
                .OnConfirm(() => {
                    UIMgr.Instance.IsUILocked = true;
                    sellBtn.interactable = false;
                    CrewMessages.Sell(_selectedCrew.id, OnSellSuccess, OnSellError);
                });
            // With honor enabled, the confirmation also previews the rewards for dismissing this
            // crew.
            if (Account.Instance.environment.honorEnabled) {
                sell = sell.Rewards(Account.Instance.character.CreateRewardsForSellingCrew(_selectedCrew), false);
            }
            sell.Show();
        }
    }

    /// <summary>
    /// Unlocks the UI. Loot in the response means a dismissal, which shows the reward, plays the
    /// dismiss animation and fires the tutorial event. No loot plays the freeze animation. Either
    /// way, the list then reselects by its last index.
    /// </summary>
    void OnSellSuccess(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        sellBtn.interactable = true;
        var rewards = new Rewards();
        response.DeserializeInto("rewards", rewards);
        if (rewards.HasLoot()) {
            SpecialRewardPopup.Get().ShowReward(rewards.loot[0], Vector3.zero, Vector3.zero, 1);
            detailSFX.DismissMoment(_soldCrew);
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> {
                { "event", "honor_123" },
            });
        }
        else {
            detailSFX.FreezeMoment(_soldCrew);
        }
        selectCrewPanel.ReselectLastIndex();
    }

    /// <summary>
    /// Restores the UI state set before the sell request and shows the standard error.
    /// </summary>
    void OnSellError(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        sellBtn.interactable = true;
        ErrorPanel.DoStandardError(response);
    }

    /// <summary>
    /// With no fuse partner and honor disabled, it shows a popup offering the crew store and closes
    /// this panel. Otherwise the base crew and partners are captured in locals before Close, so
    /// FusionPanel receives them even though OnExit nulls _selectedCrew.
    /// </summary>
    void OnFuseClick() {
        var hasCrewToFuseWith = _selectedCrew.FindCrewToFuse().Count > 0;
        if (!hasCrewToFuseWith && !Account.Instance.environment.honorEnabled) {
            ConfirmationPopupPanel.Build()
                .TTitle("FuseCrewStandardErrorTitle")
                .TMessage("FuseCrewStandardErrorMessage", _selectedCrew.name)
                .UseBigConfirm()
                .ConfirmText(LanguageManager.Get("GetMoreCrew"))
                .OnConfirm(() => {
                    StoreFront.OpenLayout("crew");
                    this.Close();
                })
                .Show();
            Close();
            return;
        }

        List<Crew> crewToFuse = _selectedCrew.FindCrewToFuse();
        Crew crewBaseTemp = _selectedCrew;
        Close();
        FusionPanel.Show(crewBaseTemp, crewToFuse);
    }

    /// <summary>
    /// Confirms the buy-back cost for the selected crew. On completion it locks the UI and sends
    /// the request, and the error handler variant unlocks the UI.
    /// </summary>
    void OnBuyBackClick() {
        var msg = LanguageManager.Get("BuybackConfirm");
        string message = string.Format(msg, _selectedCrew.name);
        PurchasePopupPanel.Build()
            .Message(message)
            .Cost(Account.Instance.character.CreateCostForCrewBuyBack(_selectedCrew))
            .OnCompletion(() => {
                UIMgr.Instance.IsUILocked = true;
                CrewMessages.BuyBack(_selectedCrew.id, OnBuyBackSuccess, ErrorPanel.DoStandardErrorUnlockUI);
            })
            .Show();
    }

    /// <summary>
    /// Unlocks the UI, shows the recovered crew, reselects in the list, and refreshes the buy-back
    /// layout, since a slot or buy-back entry may have changed.
    /// </summary>
    void OnBuyBackSuccess(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        SpecialRewardPopup.Get().ShowCrew(_selectedCrew, Vector3.zero, Vector3.zero, 2);
        selectCrewPanel.ReselectLastIndex();
        _updateVisibilityOfNoneObjectForBuyBack();
    }

    /// <summary>
    /// Closes this panel and opens the crew store layout, whose callback reopens this panel.
    /// </summary>
    void OnMoreCrewClick() {
        Close();
        StoreFront.OpenLayout("crew", () => {
            Open();
        });
    }

    /// <summary>
    /// Closes this panel, then opens the real-money currency store when it is enabled, or otherwise
    /// shows an unavailable popup.
    /// </summary>
    void OnMoreDilithiumClick() {
        Close();
        if (Account.Instance.RmtEnabled()) {
            CurrencyStorePanel.OpenCurrency();
        } else {
            ConfirmationPopupPanel.Build()
                .Title("Unavailable")
                .TMessage("DilithiumShortageBetaMessage")
                .UseBigConfirm()
                .ConfirmText(LanguageManager.Get("Okay"))
                .Show();
        }
    }

    /// <summary>
    /// Formats the label with the number of slots each purchase adds and passes the next cost. A
    /// null cost means no purchase is offered, as UpdateActionButtonStates treats it.
    /// </summary>
    void UpdateUnlockCrewButton() {
        string phrase = LanguageManager.instance.GetValue("CrewMaximumIncreasePurchaseLabel");
        string finalizedPhrase = string.Format(phrase, Account.Instance.character.crewLimitIncreasePerPurchase);
        unlockCrewBtn.Set(finalizedPhrase, Account.Instance.character.nextCrewLimitIncreaseCost);
    }

    /// <summary>
    /// Does nothing unless a purchase is allowed. The success callback is empty, so the panel
    /// updates through its CrewLimitChanged and NextCostCrewLimitIncreaseChanged handlers when
    /// those events fire.
    /// </summary>
    void OnCrewMaxIncreasePurchaseClick() {
        if (Account.Instance.character.canPurchaseCrewLimitIncrease) {
            string phrase = LanguageManager.Get("CrewMaximumIncreasePurchasePrompt");
            string finalizedPhrase = string.Format(phrase, Account.Instance.character.crewLimitIncreasePerPurchase);

            PurchasePopupPanel.Build()
                .Message(finalizedPhrase)
                .DisableChronitonTimerText()
                .Cost(Account.Instance.character.nextCrewLimitIncreaseCost)
                .OnCompletion(() => {
                    CrewMessages.PurchaseCrewLimitIncrease(response => {
                    },
                    ErrorPanel.DoStandardError);
                })
                .Show();
        }
    }
}
