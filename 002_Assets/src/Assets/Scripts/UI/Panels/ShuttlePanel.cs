/*
 * Drives a full-screen panel for one shuttle mission: crew and a consumable are picked into slots,
 * a success chance is shown, and the shuttle is started with an owned bay, a rental or a bay
 * purchase. SetShuttle loads a shuttle and resets every slot under the initializing flag, then
 * UpdateShuttleStateDisplay picks which groups and buttons show for the shuttle's state. Crew and
 * item changes feed RecalculateSuccessChance, which sets the sliders and actualPercent; Update
 * then counts the on-screen percent toward that value each frame and refreshes timers and speed-up
 * cost. OnEnter and OnExit subscribe and unsubscribe the character's bay and shuttle events, and
 * server calls go through ShuttleMessages and CrewMessages callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ShuttlePanel : UIPanel
{
    /// <summary>
    /// Seconds per one-point step of the displayed percent, so the counter moves about 100 points
    /// per second.
    /// </summary>
    private const float PERCENT_TICK_RATE = 0.01f; //percent per second

    public Button closeBtn;
    public Button purchaseShuttleBtn;
    public BuyButton rentShuttleBtn;
    public TextMeshProUGUI boostHeaderText;
    public TextMeshProUGUI boostBodyText;

    public TextMeshProUGUI shuttleAmountTxt;
    public ShuttleCrewSlot[] crewSlots;

    public TextMeshProUGUI descriptionTxt;
    public WebSprite factionIcon;

    public TextMeshProUGUI speedUpCostTxt;

    public BuyButton speedUpBtn;
    public TextMeshProUGUI watchVideoTxt;
    public BuyButton watchVideoBtn;

    public TextMeshProUGUI normalSpeedUpTxt;
    public BuyButton normalSpeedUpBtn;
    public CanvasGroup watchVideoSpeedUpGroup;

    public TextMeshProUGUI timerTitleText;
    public TextMeshProUGUI timeRemaining;
    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI missionTitleText;
    public BuyButton sendOwnedShuttleBtn;

    public TopHudBar topHudBar;

    public TextMeshProUGUI requirementText;
    public CanvasGroup requiredBgBottomGroup;
    public CanvasGroup warningGroup;

    public CanvasGroup crewSlotGroup;

    public CanvasGroup progressGroup;
    public TextMeshProUGUI progressText;

    public CanvasGroup crewSlotsSelectedGroup;
    public Image crewSlotSelectedGroupBG;
    public CanvasGroup chanceBarGroup;
    public AnimatedSlider chanceSlider;
    public AnimatedSlider boostSlider;
    public Image chanceFill;
    public UIPulse chanceFillPulse;
    public CanvasGroup chanceFillGroup;
    public TextMeshProUGUI chanceText;

    public TextMeshProUGUI shuttleCountText;

    public RewardScrollView rewardsView;
    public TextMeshProUGUI[] disputeContributionTxt;
    public ItemSlotControl itemSlotControl;

    public CanvasGroup eventInfoGroup;
    public TextMeshProUGUI eventBonusText;

    public GameObject[] appliedStateHighlight;

    public CanvasGroup consumableSelectedGroup;
    public CanvasGroup consumableGroup;
    public ParticleSystem rewardConsumableEffect;
    public CanvasGroup rewardConsumableTextGroup;
    public TextMeshProUGUI rewardConsumableText;

    public GameObject eventMissionLabel;

    public Color normalTintCounter;
    public Color normalTintRewards;
    public Color normalTintTitlebar;
    public Color normalTintDesc;
    public Color normalLight;
    public Color normalDark;

    public Color eventTintCounter;
    public Color eventTintRewards;
    public Color eventTintTitlebar;
    public Color eventTintDesc;
    public Color eventLight;
    public Color eventDark;

    public Image[] lightFrameImages; //these are colored event/normal
    public Image[] darkFrameImages; //these are also colored event/normal
    public Image counterBG;
    public Image rewardsBG;
    public Image titlebarBG;
    public Image descBG;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    /// <summary>
    /// Shuttle shown by the panel; set by SetShuttle, and most methods below dereference it, so
    /// they assume SetShuttle has run first.
    /// </summary>
    private Shuttle shuttle;
    private Faction _faction;
    /// <summary>
    /// Rental price cached from the server by UpdateRentalCostText and reused by
    /// OnShuttleRentalPurchaseSuccess when the player has no rental tokens.
    /// </summary>
    private Cost shuttleRentalCost = new Cost();
    private bool _canPurchaseShuttleBay;
    /// <summary>
    /// Picks the VIP wording in OnShuttlePurchaseClick; OnShuttleBaysChanged clears it.
    /// </summary>
    private bool _canVIPShuttleBay;
    private GameEvent gameEvent;
    /// <summary>
    /// Percent shown in chanceText; UpdateChanceText steps it one point at a time toward
    /// actualPercent.
    /// </summary>
    private int displayedPercent;
    /// <summary>
    /// Target percent written by CalculateSuccessChance and then by CalculateBoostChance; the later
    /// call wins, so after a recalculation it holds the boosted percent.
    /// </summary>
    private int actualPercent;
    private float updatePercentTime;
    /// <summary>
    /// True only inside SetShuttle; makes OnCrewSlotChanged return early and makes
    /// RecalculateSuccessChance set sliders instead of animating.
    /// </summary>
    private bool initializing;
    private ImageRef shuttleRef;

    public static void Show(Shuttle shuttle)
    {
        // Panel setup happens in the callback, so the shuttle is assigned before Open triggers
        // OnEnter.
        UIMgr.Instance.EnsurePanel<ShuttlePanel>(panel =>
        {
            panel.SetShuttle(shuttle);
            panel.Open();
        });
    }

    private void Start()
    {
        closeBtn.onClick.AddListener(() =>
        {
            Close();
            UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel));
        });

        // Icon used by UpdateSendShuttleButton for the one-shuttle cost shown on the send button.
        shuttleRef = new ImageRef("shuttle_icon", "atlas_stt_icons_info");
        UpdateSendShuttleButton();

        sendOwnedShuttleBtn.button.onClick.AddListener(OnClick);

        purchaseShuttleBtn.onClick.AddListener(OnShuttlePurchaseClick);
        speedUpBtn.button.onClick.AddListener(OnSpeedupPressed);

        bool openVDOFirst = false; //off for now, but often used for A/B tests
        watchVideoSpeedUpGroup.gameObject.SetActive(openVDOFirst);
        speedUpBtn.gameObject.SetActive(!openVDOFirst);

        normalSpeedUpBtn.button.onClick.AddListener(OnSpeedupPressed);
        watchVideoBtn.button.onClick.AddListener(OnWatchVideoPressed);

        rentShuttleBtn.button.onClick.AddListener(OnShuttleRentalPurchaseClick);

        if (itemSlotControl != null)
        {
            itemSlotControl.OnItemChanged += OnItemChanged;
        }

        // Wires every crew slot. cs is a fresh local per iteration, so each lambda reports its own
        // slot rather than the last one.
        for(int i = 0; i < crewSlots.Length; i++)
        {
            var cs = crewSlots[i];

            cs.OnCrewChanged += (crew) => OnCrewSlotChanged(cs, crew);

            if (itemSlotControl != null)
            {
                //Ensure that only one CrewSlot/ItemSlot is open at a time
                cs.OnSelectPanelOpened += () => itemSlotControl.selectItemPanel.OnCloseClick();
                // Paired with the line above: opening either picker closes the other, per slot, so
                // the crew and item pickers never overlap.
                itemSlotControl.OnSelectPanelOpened += () => cs.selectCrewPanel.OnCloseClick();
            }
        }
    }

    /// <summary>
    /// Subscriptions made here are undone in OnExit; the pair keeps the closed panel from reacting
    /// to character changes.
    /// </summary>
    protected override void OnEnter()
    {
        base.OnEnter();

        Account.Instance.character.ShuttleBaysChanged += OnShuttleBaysChanged;
        Account.Instance.character.ShuttlesChanged += OnShuttlesChanged;
        UpdateRentalCostText();

        // Boost texts start at the "none selected" wording; OnItemChanged replaces them once an
        // item is picked.
        boostHeaderText.text = LanguageManager.Get("BoostNoneSelected");
		boostBodyText.text = LanguageManager.Get("BoostNoneBodySelected");

        topHudBar.Open(true);
    }

    /// <summary>
    /// ClearAllCrewSlots reads shuttle.slots, so the panel must have had SetShuttle called before
    /// it exits.
    /// </summary>
    protected override void OnExit()
    {
        base.OnExit();

        // Empties crew and borrowed-crew lists so the next shuttle starts with clean slots.
        ClearAllCrewSlots();

        Account.Instance.character.ShuttleBaysChanged -= OnShuttleBaysChanged;
        Account.Instance.character.ShuttlesChanged -= OnShuttlesChanged;
        ConsumableEffectsOff();

        topHudBar.Close();
    }

    /// <summary>
    /// Runs each frame: bay counter, timers and the percent counter all refresh from here rather
    /// than from events.
    /// </summary>
    void Update()
    {
        UpdateShuttlesInUseText();

        if (shuttle != null)
        {
            // A revealed offer whose time has run out gets its display refreshed each frame until
            // its state changes away from Revealed.
            if(shuttle.state == Shuttle.State.Revealed)
            {
                if(shuttle.expires_in.SecondsFromNow <= 0f)
                {
                    UpdateShuttleStateDisplay();
                }
            }
            else if(shuttle.state == Shuttle.State.InProcess)
            {
                // While the timer runs, both the countdown and the speed-up price refresh;
                // UpdateSpeedupCost only touches the buttons when the price changes.
                if (shuttle.expires_in.SecondsFromNow > 0f)
                {
                    UpdateTimerText();
                    UpdateSpeedupCost();
                }
                else
                {
                    UpdateShuttleStateDisplay();
                    //the shuttle complete detect is handled in Character (it is global)
                }
            }

            // Runs for every state so the percent counter keeps stepping toward actualPercent.
            UpdateChanceText();
        }
    }

    /// <summary>
    /// With at least one rental token the price is shown as one token with no server call;
    /// otherwise the price comes back asynchronously and is stored in shuttleRentalCost before the
    /// button is set.
    /// </summary>
    public void UpdateRentalCostText()
    {
        if (Account.Instance.shuttleRentalTokens > 0)
        {
            rentShuttleBtn.Set(LanguageManager.Get("RentalShuttlePurchaseBtn"), new Cost(1, Currency.ShuttleRentalTokens));
        }
        else
        {
            ShuttleMessages.RentalCost(response =>
            {
                response.DeserializeInto("rental_cost", shuttleRentalCost);
                rentShuttleBtn.Set(LanguageManager.Get("RentalShuttlePurchaseBtn"), shuttleRentalCost);
            },ErrorPanel.DoStandardError);
        }
    }

    /// <summary>
    /// Loads a shuttle into the panel. Order matters: slots are reset first, then chance is
    /// computed from them, then bay counts and buttons, and finally the state display picks what is
    /// visible.
    /// </summary>
    public void SetShuttle(Shuttle shuttle)
    {
        initializing = true;
        this.shuttle = shuttle;

        Faction faction = shuttle.GetFaction();
        factionIcon.ImageRef = faction.icon;

        // titles, descriptions
        missionTitleText.text = shuttle.name;
        titleTxt.text = LanguageManager.Get("ShuttleAdventuresLabel");
        descriptionTxt.text = shuttle.description;

        //event
        if (shuttle.gameEventData != null)
        {
            eventBonusText.text = shuttle.gameEventData.gameEvent.bonus_text;
            eventInfoGroup.SetVisible(true);
            eventMissionLabel.SetActive(true);

            for (int i = 0; i < lightFrameImages.Length; i++)
            {
                lightFrameImages[i].color = eventLight;
            }
            for (int i = 0; i < darkFrameImages.Length; i++)
            {
                darkFrameImages[i].color = eventDark;
            }
            titlebarBG.color = eventTintTitlebar;

            if(AllowCrewBorrowing())
            {
                RequestBorrowableCrew();
            }
        }
        else
        {
            eventInfoGroup.SetVisible(false);
            eventMissionLabel.SetActive(false);

            for (int i = 0; i < lightFrameImages.Length; i++)
            {
                lightFrameImages[i].color = normalLight;
            }
            for (int i = 0; i < darkFrameImages.Length; i++)
            {
                darkFrameImages[i].color = normalDark;
            }
            titlebarBG.color = normalTintTitlebar;
        }

        // Counter, text and both sliders are zeroed so the counter does not animate from the
        // previous shuttle's value.
        displayedPercent = 0;
        actualPercent = 0;
        chanceText.text = "0%";
        chanceSlider.SetValue(0f);
        boostSlider.SetValue(0f);

        // All slots are hidden first; InitCrewSlot then shows only as many as this shuttle has
        // slots.
        for (int i = 0; i < crewSlots.Length; i++)
        {
            var s = crewSlots[i];
            s.gameObject.SetActive(false);
        }

        for (int i = 0; i < crewSlots.Length; i++)
        {
            InitCrewSlot(i);
        }

        // Clearing the item fires nothing here only if the control does not raise OnItemChanged
        // for null; either way the chance below is computed without an item from this panel's
        // side.
        if(itemSlotControl != null)
        {
            itemSlotControl.SetSelectedItem(null);
        }
        rewardsView.Set(shuttle.rewards, false, true);

        RecalculateSuccessChance();

        // Called directly to refresh bay counter and send button for the newly loaded shuttle.
        OnShuttleBaysChanged();

        UpdateStartButton();
        UpdateShuttleStateDisplay();

        initializing = false;
    }

    /// <summary>
    /// Escape closes the first open crew picker, else the item picker, and only closes the panel
    /// when neither is open.
    /// </summary>
    public override void OnEscapePressed()
    {
        for (int i = 0; i < crewSlots.Length; i++)
        {
            if (crewSlots[i].selectCrewPanel.Entered)
            {
                crewSlots[i].selectCrewPanel.OnCloseClick();
                return;
            }
        }

        if(itemSlotControl != null && itemSlotControl.selectItemPanel.Entered)
        {
            itemSlotControl.selectItemPanel.OnCloseClick();
        }
        else
        {
            base.OnEscapePressed();
        }
    }

    /// <summary>
    /// Chooses visible groups and buttons for the shuttle's state. Revealed shows selection
    /// controls; InProcess and Completed show progress and the speed-up button.
    /// </summary>
    private void UpdateShuttleStateDisplay()
    {
        switch(shuttle.state)
        {
            case Shuttle.State.Revealed:
                crewSlotGroup.SetVisible(true);
                progressGroup.SetVisible(false);
                consumableGroup.SetVisible(true);
                chanceBarGroup.SetVisible(true);
                normalSpeedUpBtn.gameObject.SetActive(false);

                Character character1 = Account.Instance.character;
                // True when every bay is busy and another bay can still be bought, so the send
                // button becomes a buy prompt.
                bool shouldShowOwnedShuttleBuyButton = Account.Instance.character.NumShuttlesInProgress() == character1.shuttleBays && character1.canPurchaseShuttleBay;

                // Called before the rental branch, which may then hide the send button again;
                // swapping the order would change which wins.
                UpdateSendShuttleButton();

                if (Account.Instance.environment.rentalShuttlesEnabled)
                {
                    int totalShuttles = character1.NumShuttlesInProgress();
                    int shuttleBays = character1.shuttleBays;

                    // With rentals on, the owned-shuttle button hides when bays are full and no
                    // bay can be bought, leaving only the rental button.
                    bool canStartShuttle = !(totalShuttles == shuttleBays);
                    sendOwnedShuttleBtn.gameObject.SetActive(canStartShuttle || shouldShowOwnedShuttleBuyButton);
                    rentShuttleBtn.gameObject.SetActive(true);
                }
                else
                {
                    rentShuttleBtn.gameObject.SetActive(false);
                    sendOwnedShuttleBtn.gameObject.SetActive(true);
                }
                speedUpBtn.gameObject.SetActive(false);

                timerTitleText.text = LanguageManager.Get("CompletesIn");
                UpdateCompletionTime();
                break;
            case Shuttle.State.InProcess:
            case Shuttle.State.Completed:
                AssignCrewInProgress();

                progressGroup.SetVisible(true);
                // An InProcess shuttle whose timer is at or below zero is shown as complete before
                // the server reports Completed.
                var completed = shuttle.state == Shuttle.State.Completed || shuttle.expires_in.SecondsFromNow <= 0f;
                progressText.text = LanguageManager.Get(!completed ? "InProgress" : "ShuttleComplete");

                speedUpBtn.gameObject.SetActive(true);
                normalSpeedUpBtn.gameObject.SetActive(false);
                consumableGroup.SetVisible(false);
                chanceBarGroup.SetVisible(false);
                sendOwnedShuttleBtn.gameObject.SetActive(false);
                rentShuttleBtn.gameObject.SetActive(false);

                timerTitleText.text = LanguageManager.Get("CompletesIn");
                crewSlotsSelectedGroup.gameObject.SetActive(false);
                SetupSpeedUpButton();
                break;
            case Shuttle.State.Expired:
                //don't display, as this panel is closed by the Refresh
                break;
        }
    }

    /// <summary>
    /// Borrowing is allowed only for a revealed event shuttle whose event allows it, and only for a
    /// squad member who is not the leader.
    /// </summary>
    private bool AllowCrewBorrowing()
    {
        if (shuttle.gameEventData == null)
        {
            return false;
        }

        var account = Account.Instance;
        var inSquadron = account.InSquadron() && !account.IsSquadLeader();
        return inSquadron && (shuttle.state == Shuttle.State.Revealed) && shuttle.gameEventData.allow_borrow;
    }

    /// <summary>
    /// Shows the mission duration adjusted by the selected item. Example: 3600 seconds with
    /// time_modifier -600 gives 3000, shown as "00:50:00"; the sum is clamped at 0 so a large
    /// reduction never goes negative.
    /// </summary>
    private void UpdateCompletionTime()
    {
        int seconds = shuttle.shuttleAdventure.completesInSeconds;
        Item selectedConsumable = null;
        if (itemSlotControl != null)
        {
            selectedConsumable = itemSlotControl.GetSelectedItem();
            if (selectedConsumable != null)
            {
                seconds = Math.Max(0, seconds + (int)selectedConsumable.time_modifier);
            }
        }
        TimeSpan ts = TimeSpan.FromSeconds((double)seconds);
        string time = ts.ToString();
        timeRemaining.text = time;
    }

    /// <summary>
    /// Resets a slot's crew, consumable and borrowed list, then hides it if the shuttle has fewer
    /// slots than index. When shuttle.slots is null the slot stays active with no slot data set.
    /// </summary>
    private void InitCrewSlot(int index)
    {
        ShuttleCrewSlot slot = crewSlots[index];
        slot.SetCrew(null);
        slot.currentConsumable = null;
        slot.extraCrew = null;

        if (shuttle != null && shuttle.slots != null && index >= shuttle.slots.Count)
        {
            slot.gameObject.SetActive(false);
            return;
        }

        slot.gameObject.SetActive(true);

        if(shuttle.slots != null)
            slot.Set(shuttle.slots[index]);
    }

    /// <summary>
    /// Keeps each crew member in one slot, refreshes the start buttons and chance, and pulses the
    /// chance display when the selected item raises this slot's skill.
    /// </summary>
    private void OnCrewSlotChanged(ShuttleCrewSlot slot, Crew crew)
    {
        if (initializing)
            return;
        
        if (crew != null)
        { 
            RemoveFromOtherSlots(crew, slot);
        }

        UpdateStartButton();

        int percent = RecalculateSuccessChance();

        //animate if necessary
        if (percent > 0)
        {
            Item selectedItem = itemSlotControl != null ? itemSlotControl.GetSelectedItem() : null;

            if(selectedItem != null)
            {
                if (slot.SkillValue(selectedItem) > slot.SkillValue(null))
                {
                    DisplayPercentChanceBonus();
                }
            }
        }
    }

    /// <summary>
    /// Clears crew from every other active slot; the loop runs to shuttle.slots.Count, so crewSlots
    /// must be at least that long.
    /// </summary>
    private void RemoveFromOtherSlots(Crew crew, ShuttleCrewSlot newSlot)
    {
        if (shuttle.slots == null)
            return;
        
        for (int i = 0; i < shuttle.slots.Count; i++)
        {
            ShuttleCrewSlot iterSlot = crewSlots[i];

            if (iterSlot == newSlot)
                continue;

            if (iterSlot.crewCard.crew == crew)
            {
                iterSlot.SetCrew(null);
            }
        }
    }

    /// <summary>
    /// Drops crew and borrowed-crew lists from active slots; slots already empty are not touched.
    /// </summary>
    private void ClearAllCrewSlots()
    {
        if (shuttle.slots == null)
            return;

        for (int i = 0; i < shuttle.slots.Count; i++)
        {
            ShuttleCrewSlot iterSlot = crewSlots[i];
            iterSlot.extraCrew = null;

            if (iterSlot.crewCard.crew != null)
            {
                iterSlot.SetCrew(null);
            }
        }
    }

    private void UpdateTimerText()
    {
        timeRemaining.text = shuttle.expires_in.FormatSecondsFromNow();
    }

    /// <summary>
    /// Last price set on the speed-up buttons, shared with SetupSpeedUpButton so per-frame updates
    /// skip unchanged prices.
    /// </summary>
    private Cost lastSpeedupCost;
    private void UpdateSpeedupCost()
    {
        if (shuttle.state == Shuttle.State.InProcess)
        {
            Cost speedup = new Cost(shuttle.SpeedUpCost(), Currency.PremiumPurchasable);
            if (lastSpeedupCost == null || lastSpeedupCost.Amount != speedup.Amount)
            {
                string text = LanguageManager.Get("SpeedUp");
                normalSpeedUpBtn.Set(text, speedup);
                speedUpBtn.Set(text, speedup);
                lastSpeedupCost = speedup;
            }
        }
    }

    /// <summary>
    /// Start at -1 so the first Update always writes the counter text.
    /// </summary>
    private int _lastInUseCount = -1; //these are used to save on UI updates 
    private int _lastTotalCount = -1;
    /// <summary>
    /// Shows free bays over total. Example: 3 bays with 1 shuttle in progress gives "2/3"; if more
    /// are in progress than bays the free count is clamped to 0.
    /// </summary>
    private void UpdateShuttlesInUseText()
    {
        Character character = Account.Instance.character;
        int inUse = character.NumShuttlesInProgress();
        int total = character.shuttleBays;

        if (inUse != _lastInUseCount || total != _lastTotalCount)
        {
            int inUseTotal = total - inUse;

            if (inUseTotal < 0)
                inUseTotal = 0;

            shuttleCountText.text = string.Format("{0}/{1}", inUseTotal, total);

            _lastInUseCount = inUse;
            _lastTotalCount = total;
        }
    }

    /// <summary>
    /// When bays are full but buyable, the button shows the next bay's price and is disabled;
    /// otherwise it shows a one-shuttle send cost.
    /// </summary>
    private void UpdateSendShuttleButton()
    {
        Character character = Account.Instance.character;
        bool shouldShowOwnedShuttleBuyButton = Account.Instance.character.NumShuttlesInProgress() == character.shuttleBays && character.canPurchaseShuttleBay;

        if (shouldShowOwnedShuttleBuyButton)
        {
            sendOwnedShuttleBtn.gameObject.SetActive(true);
            sendOwnedShuttleBtn.button.interactable = false;
            sendOwnedShuttleBtn.Set(LanguageManager.Get("ShuttleBayBuyButtonText"), new Cost(character.nextShuttleBayCost.Amount, Currency.PremiumPurchasable));
        }
        else
        {
            sendOwnedShuttleBtn.SetManual(LanguageManager.Get("SendShuttle"), 1, shuttleRef, LanguageManager.Get("Shuttle"));
        }
    }

    /// <summary>
    /// Both start buttons enable only when every active slot holds valid crew; with no slots only
    /// the owned-shuttle button is disabled.
    /// </summary>
    private void UpdateStartButton()
    {
        if (shuttle.slots == null)
        {
            sendOwnedShuttleBtn.button.interactable = false;
            return;
        }

        for (int i = 0; i < shuttle.slots.Count; i++)
        {
            ShuttleCrewSlot slot = crewSlots[i];

            if (slot.HasValidCrewForSendingShuttle() == false)
            {
                sendOwnedShuttleBtn.button.interactable = false;
                rentShuttleBtn.button.interactable = false;
                return;
            }
        }

        sendOwnedShuttleBtn.button.interactable = true;
        rentShuttleBtn.button.interactable = true;

        crewSlotsSelectedGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Steps displayedPercent one point per elapsed tick and carries the remainder. Example: with
    /// 0.035 seconds elapsed it moves 3 points and keeps 0.005 for the next frame; the shown value
    /// tops out at 99.
    /// </summary>
    private void UpdateChanceText()
    {
        if (displayedPercent != actualPercent)
        {
            updatePercentTime += Time.deltaTime;

            int dir = actualPercent > displayedPercent ? 1 : -1;

            while (updatePercentTime > PERCENT_TICK_RATE && displayedPercent != actualPercent)
            {
                displayedPercent += dir;
                updatePercentTime -= PERCENT_TICK_RATE;
            }

            if (displayedPercent > 99)
                displayedPercent = 99;

            chanceText.text = displayedPercent.ToString() + "%";
        }
    }

    /// <summary>
    /// Three outcomes: start the shuttle when a bay is free, offer a bay purchase when all are busy
    /// but one can be bought, else show a "bays busy" notice.
    /// </summary>
    private void OnClick()
    {
        Character character = Account.Instance.character;

        if (character.NumShuttlesInProgress() < character.shuttleBays)
        {
            // Disabled until the server answers so a second tap cannot send a duplicate start.
            sendOwnedShuttleBtn.button.interactable = false;

            // One entry per active slot in slot order, including null for an empty slot.
            List<Crew> crewIds = new List<Crew>();
            for (int i = 0; i < shuttle.slots.Count; i++)
            {
                ShuttleCrewSlot slot = crewSlots[i];
                crewIds.Add(slot.crewCard.crew);
            }

            // 0 means no item was selected.
            long itemId = 0;
            if (itemSlotControl != null)
            {
                Item selectedItem = itemSlotControl.GetSelectedItem();
                if (selectedItem != null)
                {
                    itemId = selectedItem.id;
                }
            }

            // The percent text currently on screen is sent along with the start request.
            string displayedPercentSuccess = chanceText == null ? string.Empty : chanceText.text;

            ShuttleMessages.Start(shuttle.id, crewIds, itemId, displayedPercentSuccess, false, response =>
            {
                UpdateShuttleStateDisplay();
                sendOwnedShuttleBtn.button.interactable = true;
            }, ErrorPanel.DoStandardError);
        }
        else if (character.canPurchaseShuttleBay)
        {
            string message = LanguageManager.Get("ShuttleBayPurchasePrompt");
            PurchasePopupPanel.Build().Message(message).Cost(character.nextShuttleBayCost)
                .OnCompletion(() =>
                {
                    ShuttleMessages.PurchaseShuttleBay(response =>
                    {
                        UpdateActiveShuttleText();
                    }, ErrorPanel.DoStandardError);
                })
                .Show();
        }
        else
        {
            string title = LanguageManager.Get("ShuttleBaysBusyTitle");
            string message = LanguageManager.Get("ShuttleBaysBusyText");
            ConfirmationPopupPanel.Build()
                .Title(title)
                .Message(message)
                .UseBigConfirm(true)
                .ConfirmText("Continue")
                .Show();
        }
    }

    /// <summary>
    /// The server checks the current rental count first; only a success leads to the purchase
    /// confirmation.
    /// </summary>
    private void OnShuttleRentalPurchaseClick()
    {
        ShuttleMessages.ValidateAllowedShuttle(Account.Instance.character.NumRentalsInProgress(), response =>
        {
            OnShuttleRentalPurchaseSuccess();
        }, response =>
        {
            OnShuttleRentalPurchaseFailure();
        });
    }

    /// <summary>
    /// Crew, item and shown percent are captured here, before the popup, so the request uses the
    /// picks made at this moment.
    /// </summary>
    private void OnShuttleRentalPurchaseSuccess()
    {
        var crew = new List<Crew>();
        for (int i = 0; i < shuttle.slots.Count; i++)
        {
            ShuttleCrewSlot slot = crewSlots[i];
            crew.Add(slot.crewCard.crew);
        }

        long itemId = 0;
        if (itemSlotControl != null)
        {
            Item selectedItem = itemSlotControl.GetSelectedItem();
            if (selectedItem != null)
            {
                itemId = selectedItem.id;
            }
        }

        string displayedPercentSuccess = chanceText == null ? string.Empty : chanceText.text;
        // A token is spent when the player has any; otherwise the cached server price from
        // UpdateRentalCostText applies.
        Cost cost = Account.Instance.shuttleRentalTokens > 0 ? new Cost(1, Currency.ShuttleRentalTokens) : shuttleRentalCost;

        PurchasePopupPanel.Build()
           .Cost(cost)
           .TitleKey("RentalShuttlePurchaseConfirmTitle")
           .TMessage("RentalShuttlePurchaseConfirm")
           .OnCompletion(() =>
           {
               // The true flag marks this start as a rental; the owned start in OnClick passes
               // false.
               ShuttleMessages.Start(shuttle.id, crew, itemId, displayedPercentSuccess, true, response =>
               {
                   UpdateShuttleStateDisplay();
                   sendOwnedShuttleBtn.button.interactable = true;
               }, ErrorPanel.DoStandardError);
           })
           .Show();
    }

    private void OnShuttleRentalPurchaseFailure()
    {
        string title = LanguageManager.Get("RentalShuttlePurchaseDenyTitle");
        string message = LanguageManager.Get("RentalShuttlePurchaseDeny");

        ConfirmationPopupPanel.Build()
            .Title(title)
            .Message(message)
            .UseBigConfirm(true)
            .ConfirmText(LanguageManager.Get("Confirm"))
            .Show();
    }

    /// <summary>
    /// When no bay can be bought, one of two notices is shown depending on _canVIPShuttleBay;
    /// otherwise a purchase prompt with the next bay's price.
    /// </summary>
    private void OnShuttlePurchaseClick()
    {
        if (!Account.Instance.character.canPurchaseShuttleBay)
        {
            if (_canVIPShuttleBay)
            {
                string title = LanguageManager.Get("ShuttleBayLimitPopupVIPTitle");
                string message = LanguageManager.Get("ShuttleBayLimitPopupVIPText");
                ConfirmationPopupPanel.Build()
                    .Title(title)
                    .Message(message)
                    .UseBigConfirm(true)
                    .ConfirmText("Continue")
                    .Show();
            }
            else
            {
                string title = LanguageManager.Get("ShuttleBayLimitPopupTitle");
                string message = LanguageManager.Get("ShuttleBayLimitPopupText");
                ConfirmationPopupPanel.Build()
                    .Title(title)
                    .Message(message)
                    .UseBigConfirm(true)
                    .ConfirmText("Continue")
                    .Show();
            }
        }
        else
        {
            string message = LanguageManager.Get("ShuttleBayPurchasePrompt");
            PurchasePopupPanel.Build().Message(message).Cost(Account.Instance.character.nextShuttleBayCost)
                .OnCompletion(() =>
                {
                    // The success callback is empty; the counter and buttons update through the
                    // ShuttleBaysChanged event instead.
                    ShuttleMessages.PurchaseShuttleBay(response =>
                    {
                        
                    }, ErrorPanel.DoStandardError);
                })
                .Show();
        }
    }
    private void OnShuttlesChanged()
    {
        UpdateActiveShuttleText();
        UpdateStartButton();
    }

    /// <summary>
    /// Handles bay count changes and is also called by SetShuttle to initialize the same texts and
    /// buttons.
    /// </summary>
    private void OnShuttleBaysChanged()
    {
        _canVIPShuttleBay = false;
        UpdateActiveShuttleText();
        UpdateStartButton();
        UpdateSendShuttleButton();
    }

    /// <summary>
    /// Same free-over-total text as UpdateShuttlesInUseText, but for shuttleAmountTxt, and it also
    /// hides the send button when rentals are on and all bays are busy.
    /// </summary>
    private void UpdateActiveShuttleText()
    {
        int inUse = Account.Instance.character.NumShuttlesInProgress();
        int total = Account.Instance.character.shuttleBays;

        int inUseTotal = total - inUse;

        if (inUseTotal < 0)
            inUseTotal = 0;

        shuttleAmountTxt.text = string.Format("{0}/{1}", inUseTotal, total);

        if (Account.Instance.environment.rentalShuttlesEnabled && inUse == total)
        {
            sendOwnedShuttleBtn.gameObject.SetActive(false);
        }
        else
        {
            sendOwnedShuttleBtn.gameObject.SetActive(true);
        }
    }

    private void RequestBorrowableCrew()
    {
        CrewMessages.BorrowableCrew(OnBorrowableCrewSuccess, ErrorPanel.DoStandardError);
    }

    /// <summary>
    /// The reply may arrive after the panel closed; it is dropped in that case.
    /// </summary>
    private void OnBorrowableCrewSuccess(NetMsg.Response response)
    {
        if (!Entered)
        {
            return;
        }

        var borrowableCrewResponse = new BorrowableCrewResponse();
        response.DeserializeInto(borrowableCrewResponse);

        var character = Account.Instance.character;
        // The same borrowable list is handed to every slot.
        List<Crew> Crew = character.FillInCrewBorrows(borrowableCrewResponse.borrowableCrew);

        for (int i = 0; i < crewSlots.Length; i++)
        {
            ShuttleCrewSlot cs = crewSlots[i];
            cs.extraCrew = Crew;
        }

        // If the picker reached through the first slot is already open, it receives the list right
        // away.
        var panel = crewSlots[0].selectCrewPanel;
        if (panel.Entered)
        {
            panel.SetExtraCrew(Crew);
        }
    }

    /// <summary>
    /// Puts crew already on this shuttle back into the slots given by their active location index;
    /// indexes past the slot array are skipped.
    /// </summary>
    private void AssignCrewInProgress()
    {
        var crewList = Account.Instance.character.FindCrewOnShuttle(shuttle.id);

        foreach (var crew in crewList)
        {
            if (crew.activeLocation.index < crewSlots.Length)
            {
                ShuttleCrewSlot slot = crewSlots[crew.activeLocation.index];
                if (slot != null)
                {
                    slot.SetCrew(crew);
                }
            }
        }
    }

    /// <summary>
    /// Sets both speed-up buttons; a finished or timed-out shuttle shows the "complete" wording
    /// with the same priced cost.
    /// </summary>
    private void SetupSpeedUpButton()
    {
        string text;
        if (shuttle.state == Shuttle.State.Completed || (shuttle.state == Shuttle.State.InProcess && shuttle.expires_in.SecondsFromNow <= 0f))
        {
            text = LanguageManager.Get("CompleteShuttle");
        }
        else
        {
            text = LanguageManager.Get("SpeedUp");
        }

        Cost speedup = new Cost(shuttle.SpeedUpCost(), Currency.PremiumPurchasable);
        speedUpBtn.Set(text, speedup);
        normalSpeedUpBtn.Set(text, speedup);
        lastSpeedupCost = speedup;
    }

    /// <summary>
    /// The UI stays locked only if the ad actually started; HandleVideoResult unlocks it.
    /// </summary>
    private void OnWatchVideoPressed()
    {
        if (JalvoLio.Ads.AdContext.Default.TryWatch(VideoAds.stt_rewarded_shuttle, HandleVideoResult))
        {
            UIMgr.Instance.IsUILocked = true;
        }
    }

    /// <summary>
    /// On a completed ad the panel closes at once and the unlock waits for the server result; a
    /// skipped ad unlocks immediately.
    /// </summary>
    private void HandleVideoResult(bool complete)
    {
        if (complete)
        {
            shuttle.SpeedupWithAd((result) =>
            {
                UIMgr.Instance.IsUILocked = false;
                RewardsPanel.Build().Crew(result.shuttle_results.crew.ToArray()).Rewards(result.rewards)
                   .Success(result.shuttle_results.success).NarrativeText(result.shuttle_results.message).Show();
            });

            UIMgr.Instance.ClosePanel<ShuttlePanel>();
        }
        else
        {
            UIMgr.Instance.IsUILocked = false;
        }
    }

    /// <summary>
    /// The panel closes right after the request; the rewards popup opens from the callback when the
    /// result arrives.
    /// </summary>
    private void OnSpeedupPressed()
    {
        shuttle.Speedup((result) =>
        {
            RewardsPanel.Build().Crew(result.shuttle_results.crew.ToArray()).Rewards(result.rewards)
               .Success(result.shuttle_results.success).NarrativeText(result.shuttle_results.message).IsShuttle(true).Show();
        });

        UIMgr.Instance.ClosePanel<ShuttlePanel>();
    }

    /// <summary>
    /// Resets prior item effects, shows the new item's texts, passes the item to every slot, then
    /// recalculates time and chance and plays the matching effects.
    /// </summary>
    private void OnItemChanged(Item item)
    {
        rewardConsumableEffect.Stop();
        chanceFillPulse.StopPulse(true);
        timeRemaining.color = UIConfig.UIColor.White;
        chanceText.color = UIConfig.UIColor.White;
        rewardConsumableTextGroup.alpha = 0f;

        boostHeaderText.text = item == null ? LanguageManager.Get("BoostNoneSelected") : item.Name;
        boostBodyText.text = item == null ? LanguageManager.Get("BoostNoneBodySelected") : item.flavor;
        for (int i = 0; i < crewSlots.Length; i++)
        {
            crewSlots[i].currentConsumable = item;
        }

        UpdateCompletionTime();

        int percent = RecalculateSuccessChance();

        if(item != null)
        {
            //animate if necessary
            if (percent > 0)
            {
                // A negative cr_modifier lowers the challenge total in CalculateBoostChance, which
                // raises the chance, so it always earns the pulse.
                if(item.cr_modifier < 0)
                {
                    DisplayPercentChanceBonus();
                }
                else if (item.bonuses.Count > 0)
                {
                    for (int i = 0; i < shuttle.slots.Count; i++)
                    {
                        ShuttleCrewSlot slot = crewSlots[i];
                        if (slot.SkillValue(item) > slot.SkillValue(null))
                        {
                            DisplayPercentChanceBonus();
                            break;
                        }
                    }
                }
            }

            if (item.reward_modifier > 0)
            {
                DisplayRewardBonus(item.reward_modifier + 1);
            }

            // Positive time_modifier lengthens the mission and shows as a penalty; negative
            // shortens it and shows as a bonus.
            if(item.time_modifier != 0)
            {
                DisplayTimeBonusOrPenalty(item.time_modifier);
            }
        }
    }

    /// <summary>
    /// Returns the change in whole percent against the previous actualPercent. Example:
    /// actualPercent 40 and a new base chance of 0.55 gives 55 - 40 = 15. During initialization it
    /// returns the plain percent instead.
    /// </summary>
    private int RecalculateSuccessChance()
    {
        int lastPercentChance = actualPercent;
        float chance = CalculateSuccessChance();
        int chanceAsPercent = (int)(chance * 100f);
        // The boost slider never shows below the base chance: it takes the base value whenever the
        // boosted chance is not higher.
        float boostChance = CalculateBoostChance();

        if(initializing)
        {
            chanceSlider.SetValue(chance);
            if (boostChance <= chance)
            {
                boostSlider.SetValue(chance);
            }
            else
            {
                boostSlider.SetValue(boostChance);
            }
            chanceText.text = chance.ToString() + "%";
            return chanceAsPercent;
        }

        chanceSlider.AnimateToValue(chance);
        if (boostChance <= chance)
        {
            boostSlider.AnimateToValue(chance);
        }
        else
        {
            boostSlider.AnimateToValue(boostChance);
        }

        return chanceAsPercent - lastPercentChance;
    }

    /// <summary>
    /// Base chance of success
    /// </summary>
    private float CalculateSuccessChance()
    {
        // Base chance with no item: sum of slot skills, passed through a logistic curve.
        float sCrew = 0;
        bool foundValidCrew = false;
        if (shuttle.slots != null)
        {
            for (int i = 0; i < shuttle.slots.Count; i++)
            {
                ShuttleCrewSlot slot = crewSlots[i];
                sCrew += slot.SkillValue(null);

                // With the rework flag, a slot with valid crew still runs the curve even when the
                // summed skill is 0.
                if (Account.Instance.environment.shuttleReworkEnabled && slot.HasValidCrewForSendingShuttle())
                {
                    foundValidCrew = true;
                }
            }
        }

        var sPlayer = 0f;
        // No skill and no valid crew leaves the chance at 0 without evaluating the curve.
        if (sCrew > 0 || foundValidCrew)
        {
            //avgCrew % 
            float sCrewVar = shuttle.shuttleAdventure.challenge_rating * shuttle.slots.Count;
            // Clamped at 1 so a zero challenge rating cannot divide by zero.
            sCrewVar = Mathf.Max(1f, sCrewVar);
            var x = sCrew / sCrewVar;

            var k = ConfigFromServer.Instance.shuttle_adventures.sigmoid_steepness;
            var m = ConfigFromServer.Instance.shuttle_adventures.sigmoid_midpoint;
            // Logistic curve on the skill-to-challenge ratio. Example: challenge_rating 100 with 2
            // slots gives 200; skill 240 gives x 1.2; with k 10 and m 1 the result is 1/(1+e^-2),
            // about 0.88 or 88%.
            sPlayer = 1f / (1f + Mathf.Exp(-k * (x - m)));
        }

        actualPercent = (int)(sPlayer * 100f);
        return sPlayer;
    }

    /// <summary>
    /// Same curve as CalculateSuccessChance but with the selected item's skill bonuses and
    /// challenge modifier. Example: 200 with cr_modifier -40 becomes 160, so skill 160 gives x 1.0
    /// instead of 0.8.
    /// </summary>
    private float CalculateBoostChance()
    {
        Item selectedConsumable = null;
        if (itemSlotControl != null)
        {
            selectedConsumable = itemSlotControl.GetSelectedItem();
        }

       
        float sCrew = 0;
        bool foundValidCrew = false;
        // Cleared only under the rework flag; otherwise it stays true for every call.
        bool allCrewValid = true;
        if (shuttle.slots != null)
        {
            for (int i = 0; i < shuttle.slots.Count; i++)
            {
                ShuttleCrewSlot slot = crewSlots[i];
                sCrew += slot.SkillValue(selectedConsumable);

                if (Account.Instance.environment.shuttleReworkEnabled)
                {
                    if (slot.HasValidCrewForSendingShuttle())
                    {
                        foundValidCrew = true;
                    }
                    else
                    {
                        allCrewValid = false;
                    }

                }
            }
        }

        var sPlayer = 0f;
        if (sCrew > 0 || foundValidCrew)
        {
            //avgCrew % 
            float sCrewVar = shuttle.shuttleAdventure.challenge_rating * shuttle.slots.Count;

            if (selectedConsumable != null)
            {
                sCrewVar += selectedConsumable.cr_modifier;
            }

            sCrewVar = Mathf.Max(1f, sCrewVar);
            float x = sCrew / sCrewVar;

            float k = ConfigFromServer.Instance.shuttle_adventures.sigmoid_steepness;
            float m = ConfigFromServer.Instance.shuttle_adventures.sigmoid_midpoint;
            sPlayer = 1f / (1f + Mathf.Exp(-k * (x - m)));
        }

        actualPercent = (int)(sPlayer * 100f);
        // Fires the tutorial event on every recalculation that lands below 75% with all crew
        // valid.
        if (actualPercent < 75 && allCrewValid)
        {
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "shuttle_below_75_percent" } });
        }
        return sPlayer;
    }

    /// <summary>
    /// Text grows to 1.25 and the fill to 1.02 together over half a second, then both return to
    /// size; the blue color stays until ConsumableEffectsOff or OnItemChanged resets it.
    /// </summary>
    private void DisplayPercentChanceBonus()
    {
        chanceFillPulse.StartPulse();

        Sequence seq = DOTween.Sequence();
        seq.Append(chanceText.transform.DOScale(1.25f, .5f));
        seq.Join(chanceFill.transform.DOScale(1.02f, .5f));
        seq.Append(chanceText.transform.DOScale(1f, .25f));
        seq.Join(chanceFill.transform.DOScale(1f, .5f));

        chanceText.color = UIConfig.UIColor.Blue;
    }

    private void DisplayRewardBonus(int bonus)
    {
        //Play Particles
        rewardConsumableEffect.Play();

        //Alpha in text
        //Scale Text
        Sequence seq = DOTween.Sequence();
        seq.Append(rewardConsumableTextGroup.DOFade(1f, .2f));
        seq.Append(rewardConsumableText.transform.DOScale(1.25f, .8f));
        seq.Append(rewardConsumableText.transform.DOScale(1f, .25f));
    }

    /// <summary>
    /// A penalty scales the timer at once and turns it red; a bonus waits 1.5 seconds by tweening
    /// to the current scale, then pops and turns green.
    /// </summary>
    private void DisplayTimeBonusOrPenalty(float modifier)
    {
        if (modifier > 0)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(timeRemaining.transform.DOScale(1.25f, .5f));
            seq.Append(timeRemaining.transform.DOScale(1f, .25f));
            timeRemaining.color = UIConfig.UIColor.RedIncomplete;
        }
        else
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(timeRemaining.transform.DOScale(1f, 1.5f));
            seq.Append(timeRemaining.transform.DOScale(1.25f, .5f));
            seq.Append(timeRemaining.transform.DOScale(1f, .25f));
            timeRemaining.color = UIConfig.UIColor.GreenComplete;
        }
    }

    /// <summary>
    /// Same reset as the start of OnItemChanged, used on exit so effects do not carry into the next
    /// opening.
    /// </summary>
    private void ConsumableEffectsOff()
    {
        rewardConsumableEffect.Stop();
        chanceFillPulse.StopPulse(true);
        timeRemaining.color = UIConfig.UIColor.White;
        chanceText.color = UIConfig.UIColor.White;
        rewardConsumableTextGroup.alpha = 0f;
    }
}
