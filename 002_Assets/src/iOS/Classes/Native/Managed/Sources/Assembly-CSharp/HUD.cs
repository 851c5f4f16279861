/*
 * Drives the main game HUD by wiring its buttons, notification badges, event button and offer
 * banners to account, manager and UI events. Start subscribes the handlers, calls most of them
 * once so the badges show current values, and then sets up the buttons; OnDestroy unhooks them.
 * Special offers are fetched as a store layout on a self-rescheduling in-game notification and
 * again when the world is uncovered. Adaptive offers come from account state and auto-pop at most
 * once per HUD instance. A quest or action queued before travel is resumed shortly after the
 * sector map reports arrival.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TalreRia;
using TalreRia.Logic.Maps;
using Game;
using Game.Activities;
using Game.MarketingPopups;
using DBUtils;

public class HUD : UIPanel
{
    /// <summary>
    /// Shown in system mode and hidden in map mode; cvsSystemView is switched the opposite way by
    /// ShowSystemMode and ShowMapMode.
    /// </summary>
    public CanvasGroup cvsSectorMap;
    public CanvasGroup cvsSystemView;

    [Header("Buttons")]
    public Button btnSectorMap;
    public Button btnSystemView;
    public Button btnMenu;
    public Button btnShop;
    public Button btnChat;
    public Button btnCrew;
    public Button btnActivities;
    public Button videoBtn;
    public Button btnGauntlet;
    public Button btnFleet;
    public Button btnTutorialMenu;
    public FactionStoreBtn factionStoreBtn;
    public ChallengeMarkerPrefab challengeMarker;
    public PvpMarkerPrefab pvpMarker;
    public GauntletMarkerPrefab gauntletMarker;
        
    [Header("Notifications")]
    public NotificationIcon mapNotification;
    public NotificationIcon menuNotification;
    public NotificationIcon shopNotification;
    public NotificationIcon chatNotification;
    public NotificationIcon activitiesNotification;
    public NotificationIcon crewNotification;
    public NotificationIcon fleetNotification;

    [Header("Ad Notifications")]
    public AdNotificationIcon activitiesAdNotification;

    [Header("Special Offers")]
    public HUDNotifier notifier;
    public StoreContentPrefab specialOfferPopup;
    public CanvasGroup specialOfferGroup;

    [Header("Adaptive Offers")]
    public StoreContentPrefab adaptiveOfferPopup;
    public CanvasGroup adaptiveOfferGroup;

    [Header("Events")]
    public EventHUDBtn eventsBtn;
    public CanvasGroup eventsGroup;

    [Header("HUD Elements")] 
    public TopHudBar topHudBar;
    public LocationInfoPanel locationInfoPanel;

    bool showBack;
    /// <summary>
    /// Set through SetQuestPendingTravel; the quest is resumed with this callback one second after
    /// arrival, and then the quest reference is cleared.
    /// </summary>
    Quest questPendingTravel;
    Action<bool> questPendingTravelCallback;
    Action actionPendingTravelCallback;
    /// <summary>
    /// Set the first time travel begins, which is when OnDestinationReached is hooked to the sector
    /// map, so that handler is added only once; OnDestroy unhooks it only when this is true.
    /// </summary>
    bool sectorMapListenerInitialized;
    /// <summary>
    /// True from the start of travel until arrival; while it is set, neither the special offer nor
    /// the adaptive offer auto-pops.
    /// </summary>
    bool inTransit;
    private static readonly string OfferPollNoteKey = "STT_INTERNAL.OFFERS.HUD_SPECIAL_OFFER_POLL";

    /// <summary>
    /// Currency bundles that have already auto-popped; a bundle in this list still gets its banner
    /// but not the popup.
    /// </summary>
    List<string> displayedOffers;
    /// <summary>
    /// Once true, the adaptive offer never auto-pops again for this HUD instance.
    /// </summary>
    bool wasAdaptiveOfferDisplayed = false;
    [HideInInspector]
    public bool featuredOfferIsActive = false;
    /// <summary>
    /// Read by TestForForcedOfferCheck to decide whether a full poll interval has passed.
    /// </summary>
    DateTime lastOfferCheckTime;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Hud; }
    }

    /// <summary>
    /// Refreshes the menu badge, which includes received mail, and rebuilds the unread-mail local
    /// notifications from the current received count.
    /// </summary>
    private void OnMailboxChanged()
    {
        RecalculateMenuNotifications();

        // SET LOCAL NOTIFICATIONS
        TalreRia.Notification.RemoveScheduledLocalNotification("STT.MAILBOX.UNREAD");

        if (Account.Instance.mailboxCounts.received > 0)
        {
            NotificationDef.TryNotify("mailbox_1");
            NotificationDef.TryNotify("mailbox_2");
        }

    }

    /// <summary>
    /// displayedOffers must exist before CheckOffers, because the asynchronous offer response reads
    /// it. Each handler is called once right after it is subscribed, so badges start from current
    /// counts instead of waiting for a change.
    /// </summary>
    private void Start()
    {
        Account.Instance.entitlements.OnEntitlementsUpdated += OnEntitlementsUpdated;

        Account.Instance.fleetInviteCounts.OnCountChanges += OnInviteCountChanged;

        displayedOffers = new List<string>();
        CheckOffers();
        CheckAdaptiveOffersOnStart();
        if (!Account.Instance.environment.HudSpecialOfferPollDisabled)
        {
            CheckNewOffersAtInterval();
        }

        chatNotification.SetCount(TalreRia.Notification.instance.NewChatsTotalCount(true));


        videoBtn.gameObject.SetActive(false);

        Account.Instance.mailboxCounts.OnCountChanges += OnMailboxChanged;
        OnMailboxChanged();

        OnEntitlementsUpdated();

        CrewNotificationManager.instance.Changed += OnCrewAlertsChanged;
        OnCrewAlertsChanged();

        activitiesNotification.SetCount(0);
        fleetNotification.SetCount(0);

        // ShowSystemMode also navigates UIMgr to this panel.
        ShowSystemMode();

        if (btnSystemView != null)
        {
            btnSystemView.onClick.AddListener(() =>
            {
                UIMgr.Instance.ClosePanel<MenuPanel>();
                SectorMapPanel sectorMapPanel = FindObjectOfType<SectorMapPanel>();
                sectorMapPanel.open = false;
            });
        }

        if (btnSectorMap != null)
        {
            FeatureUnlockDisplay featUnlock = btnSectorMap.GetComponentInChildren<FeatureUnlockDisplay>();
            if (featUnlock != null)
            {
                featUnlock.SetFeatureUnlock("gf_galaxy_map");
            }

            // The level is checked at click time against server config. For example, with a
            // required level of 10 and captain level 9, the error appears with 10 formatted into
            // the GalaxyMapOpenErrorText string.
            btnSectorMap.onClick.AddListener(() => {

                int reqLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_galaxy_map");
                if (Account.Instance.character.level >= reqLevel)
                {
                    UIMgr.Instance.ClosePanel<MenuPanel>();
                    SectorMapPanel sectorMapPanel = FindObjectOfType<SectorMapPanel>();
                    sectorMapPanel.open = true;
                }
                else
                {
                    string reqLevelHeader = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                    string reqLevelBase = LanguageManager.instance.GetValue("GalaxyMapOpenErrorText");
                    string reqLevelText = string.Format(reqLevelBase, reqLevel);
                    ErrorPanel.DoStandardError(reqLevelHeader, reqLevelText);
                }
            });
        }

        if(challengeMarker != null)
        {
            challengeMarker.Setup();
        }

        if(pvpMarker != null)
        {
            pvpMarker.Setup();
        }

        if(gauntletMarker != null)
        {
            gauntletMarker.Setup();
        }

        if(btnMenu)
        {
            btnMenu.onClick.AddListener(() =>
            {
                UIMgr.Instance.TogglePanel(typeof(MenuPanel));
            });
        }
        
        if(btnTutorialMenu)
        {
            btnTutorialMenu.onClick.AddListener(OnTutorialMenuClicked);
        }

        if (btnActivities != null)
        {
            btnActivities.onClick.AddListener(() =>
            {
                // The legacy path locks the UI before navigating to the daily activity panel.
                if (Account.Instance.environment.useV2ActivitiesPanel)
                {
                    ActivitiesPanel.OpenTo(ActivitiesPanel.View.Daily);
                }
                else
                {
                    UIMgr.Instance.IsUILocked = true;
                    UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
                }

            });
        }

        if (btnCrew != null)
        {
            btnCrew.onClick.AddListener(() =>
            {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            });
        }

        if (btnChat != null)
        {
            FeatureUnlockDisplay featUnlock = btnChat.GetComponentInChildren<FeatureUnlockDisplay>();
            if (featUnlock != null)
            {
                featUnlock.SetFeatureUnlock("gf_chat");
            }

            // Same level gate as the map button, for the chat feature.
            btnChat.onClick.AddListener(() =>
            {
                int reqLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_chat");
                if (Account.Instance.character.level >= reqLevel)
                {
                    UIMgr.Instance.GotoPanel(typeof(ChatPanel));
                }
                else
                {
                    string reqLevelHeader = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                    string reqLevelBase = LanguageManager.instance.GetValue("ChatOpenErrorText");
                    string reqLevelText = string.Format(reqLevelBase, reqLevel);
                    ErrorPanel.DoStandardError(reqLevelHeader, reqLevelText);
                }
            });
        }

        if (btnShop != null)
        {
            btnShop.onClick.AddListener(() =>
            {
                StoreFront.OpenLayout("crew");
            });
        }

        if (btnFleet != null)
        {
            FeatureUnlockDisplay featUnlock = btnFleet.GetComponentInChildren<FeatureUnlockDisplay>();
            if (featUnlock != null)
            {
                featUnlock.SetFeatureUnlock("gf_fleets");
            }

            // Same level gate, for fleets.
            btnFleet.onClick.AddListener(() =>
            {
                int reqLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_fleets");
                if (Account.Instance.character.level >= reqLevel)
                {
                    UIMgr.Instance.GotoPanel(typeof(FleetHubPanel));
                }
                else
                {
                    string reqLevelHeader = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                    string reqLevelBase = LanguageManager.instance.GetValue("FleetsOpenErrorText");
                    string reqLevelText = string.Format(reqLevelBase, reqLevel);
                    ErrorPanel.DoStandardError(reqLevelHeader, reqLevelText);
                }
            });
        }

        if (factionStoreBtn != null)
        {
            factionStoreBtn.Setup();
        }

        if (locationInfoPanel != null)
        {
            locationInfoPanel.Setup();
        }

        if (activitiesAdNotification != null)
        {
            activitiesAdNotification.Set(VideoAds.stt_rewarded_chroniton_boost);
        }

        notifier.Init();

        UpdateGameEvents();
        ActivitiesBadger.Setup(SetActivitiesBadge);
        Account.Instance.character.EventsChanged += UpdateGameEvents;
        Account.Instance.character.OnMilestoneChanged += RecalculateMenuNotifications;
        OnFleetActivitiesChanged();
        Account.Instance.character.FleetActivitiesChanged += OnFleetActivitiesChanged;

        // Any destination change counts as travel starting and sets inTransit.
        Account.Instance.character.DestinationChanged += OnTravelBegin;

        UIMgr.Instance.GotoPanel(GetType());
        OnNavMapNotificationsChanged();
        CallToActionManager.instance.NotificationCountChanged += OnNavMapNotificationsChanged;
        Account.Instance.character.ShuttlesChanged += OnNavMapNotificationsChanged;
        Account.Instance.character.ItemsChanged += OnNavMapNotificationsChanged;
        Account.Instance.character.BossFightAdded += OnBossFightAdded;

        TalreRia.Notification.instance.AddChatCountChangedListener(OnChatUpdated);
        // Every change in world coverage triggers an offer recheck.
        UIMgr.Instance.OnCoveredChanged += TestForForcedOfferCheck;
        OnShipSchematicsCountChanged();
        ShipSchematicManager.instance.BuildableShipsChanged += OnShipSchematicsCountChanged;
        MailboxMessages.FleetInviteCount();

        topHudBar.Open();
        // One second after login this sets the map badge back to zero, overriding the count set by
        // OnNavMapNotificationsChanged earlier in Start.
        StartCoroutine(TriggerAdjustHUDButtonsOnLogin());
    }

    /// <summary>
    /// With an active voyage, the map button state is set only after the server refresh returns;
    /// otherwise it is set at once.
    /// </summary>
    protected override void OnEnter()
    {
        base.OnEnter();

        var voyage = VoyageService.Instance.FindActive();
        if (voyage != null)
        {
            VoyageService.Instance.RefreshState(voyage.id, (bool response) =>
            {
                SetMapButton();
            });
        }

        else
        {
            SetMapButton();
        }

        RecalculateMenuNotifications();

        // Reserves a rewarded chroniton ad only when no boost window is active but a positive
        // extra-minutes value comes back. The -1 start value means a call that leaves it unchanged
        // skips the reservation, and the reward must also exist with a positive quantity.
        if (Account.Instance.environment.fixChronitonAdBoost)
        {
            Character.BoostWindow boostWindow = null;
            bool boostWindowActive = false;
            int boostWindowExtraMinutes = -1;
            Character.ReplayEnergy replayEnergy = Account.Instance.character.energy;
            replayEnergy.NextBoostWindow(ref boostWindow, ref boostWindowActive, ref boostWindowExtraMinutes);
            if (!boostWindowActive && boostWindowExtraMinutes > 0)
            {
                // check reward exists
                Reward boostReward = replayEnergy.videoAdChronitonBoostReward;
                if (boostReward != null && boostReward.quantity > 0)
                {
                    JalvoLio.Ads.AdContext.Default.TryReserve(VideoAds.stt_rewarded_chroniton_boost);
                }
            }
        }
    }

    public void SetMapButton()
    {
        btnSectorMap.GetComponent<MapButtonStates>().SetState();
    }

    /// <summary>
    /// Escape closes the menu first, then the scan view, and only then falls back to the base
    /// behaviour.
    /// </summary>
    public override void OnEscapePressed()
    {
        if(UIMgr.Instance.IsPanelOpen<MenuPanel>())
        {
            UIMgr.Instance.ClosePanel<MenuPanel>();
        }
        else if (locationInfoPanel.scanPanelCanvas.gameObject.IsVisibleInHierarchy())
        {
            locationInfoPanel.HideScan();
        }
        else
        {
            base.OnEscapePressed();
        }
    }

    void OnNavMapNotificationsChanged()
    {
        if (mapNotification != null)
        {
            int numNotifications = CallToActionManager.instance.NumUnvisited();
            mapNotification.SetCount(numNotifications);
        }
    }

    /// <summary>
    /// Invite counts are shown only outside a fleet. OnFleetActivitiesChanged writes the same
    /// badge, so the last caller's count is what shows.
    /// </summary>
    void OnInviteCountChanged()
    {
        if(Account.Instance.InFleet()) return;
        fleetNotification.SetCount(Account.Instance.fleetInviteCounts.received);
    }

    /// <summary>
    /// The chat listener is removed only while the notification singleton still exists.
    /// </summary>
    protected override void OnDestroy()
    {
        topHudBar.Cleanup();
        Account.Instance.mailboxCounts.OnCountChanges -= OnMailboxChanged;
        Account.Instance.fleetInviteCounts.OnCountChanges -= OnInviteCountChanged;
        CrewNotificationManager.instance.Changed -= OnCrewAlertsChanged;
        ActivitiesBadger.Teardown(SetActivitiesBadge);
        Account.Instance.character.EventsChanged -= UpdateGameEvents;
        Account.Instance.character.OnMilestoneChanged -= RecalculateMenuNotifications;
        Account.Instance.character.FleetActivitiesChanged -= OnFleetActivitiesChanged;
        ShipSchematicManager.instance.BuildableShipsChanged -= OnShipSchematicsCountChanged;
        Account.Instance.character.DestinationChanged -= OnTravelBegin;
        if (sectorMapListenerInitialized && SectorMapPanel.instance != null)
        {
            SectorMapPanel.instance.OnDestinationReached -= OnDestinationReached;
        }
        CallToActionManager.instance.NotificationCountChanged -= OnNavMapNotificationsChanged;
        Account.Instance.character.ShuttlesChanged -= OnNavMapNotificationsChanged;
        Account.Instance.character.ItemsChanged -= OnNavMapNotificationsChanged;
        Account.Instance.character.BossFightAdded -= OnBossFightAdded;
        Account.Instance.entitlements.OnEntitlementsUpdated -= OnEntitlementsUpdated;

        if (TalreRia.Notification.exists)
        {
            TalreRia.Notification.instance.RemoveChatCountChangedListener(OnChatUpdated);
        }

        UIMgr.Instance.OnCoveredChanged -= TestForForcedOfferCheck;
        base.OnDestroy();
    }

    /// <summary>
    /// Schedules a one-shot in-game notification after the poll frequency in seconds. Its handler
    /// checks both offer kinds and schedules itself again, forming a loop; for example, a frequency
    /// of 300 gives a check every five minutes.
    /// </summary>
    private void CheckNewOffersAtInterval()
    {
        int offerDelay = Account.Instance.environment.hud_special_offer_poll_frequency;
        TimeSpan offerDelayTimeSpan = TimeSpan.FromSeconds(offerDelay);

        var notificationsInstance = TalreRia.Notification.instance;
        notificationsInstance.ScheduleInGameNotification(OfferPollNoteKey, String.Empty, offerDelayTimeSpan,
            delegate(string key, string msg)
            {
                CheckOffers();
                CheckAdaptiveOffers();
                CheckNewOffersAtInterval();
            });
    }

    public void RegisterOfferDisplayed(string offerName)
    {
        displayedOffers.Add(offerName);
    }

    /// <summary>
    /// Returns null when no featured offer has been received.
    /// </summary>
    public IPanelFuture ForceSpecialOfferPopupIfActive()
    {
        if (featuredOfferIsActive)
        {
            IPanelFuture result = specialOfferPopup.GotoAndReturnLink();
            return result;
        }

        return null;
    }

    /// <summary>
    /// Skips the check while an offer is featured or the world is covered, unless forceCheck is
    /// set. The check time is recorded before the RMT test, so the poll interval restarts even when
    /// no request is sent.
    /// </summary>
    public void CheckOffers(bool forceCheck = false)
    {
        if (featuredOfferIsActive && !forceCheck)
        {
            return;
        }

        if (UIMgr.Instance.isCoveringWorld && !forceCheck)
        {
            return;
        }

        lastOfferCheckTime = DateTime.Now;

        if (Account.Instance.RmtEnabled())
        {
            CommerceMessages.GetStoreLayout("hud_special_offer", OnMiniOfferSuccess, OnMiniOfferFailure);
        }
    }

    private void OnMiniOfferSuccess(NetMsg.Response response)
    {
        StoreLayout miniOffer = new StoreLayout();
        response.DeserializeInto(miniOffer);

        // An empty layout or a first grid without primary content hides the banner and leaves
        // featuredOfferIsActive unchanged.
        if ((miniOffer.grids.Count == 0) || (miniOffer.grids[0].primary_content == null))
        {
            specialOfferGroup.SetVisible(false);
            return;
        }

        featuredOfferIsActive = true; // So to avoid race conditions on the initial town entry
        specialOfferPopup.Set(miniOffer.grids[0], "mini_offers", 0, null);
        specialOfferGroup.SetVisible(true);


        // Auto-pops only when the offer has a currency bundle not shown before, the player is not
        // travelling, the new player experience is complete, no UI is locked, the HUD is the top
        // panel, and the special offer panel can be opened.
        if (
            miniOffer.grids[0].primary_content.offer != null &&
            miniOffer.grids[0].primary_content.offer.currency_bundle != null &&
            !displayedOffers.Contains(miniOffer.grids[0].primary_content.offer.currency_bundle) &&
            !inTransit &&
            Account.Instance.npe_complete &&
            !(UIMgr.Instance.IsAnyUILocked) &&
            UIMgr.Instance.IsPanelHighestShown(this) &&
            UIMgr.Instance.CanGotoPanel<SpecialOfferPanel>()
        )
        {
            // if there is no special offer displayed, then pop it
            specialOfferPopup.GotoLink();
            RegisterOfferDisplayed(miniOffer.grids[0].primary_content.offer.currency_bundle);
        }
    }

    private void OnMiniOfferFailure(NetMsg.Response response)
    {
        specialOfferGroup.SetVisible(false);
    }

    /// <summary>
    /// Success and failure both run CheckAdaptiveOffers, so the banner is refreshed whether or not
    /// the fetch worked.
    /// </summary>
    public void CheckAdaptiveOffersOnStart()
    {
        AdaptiveOfferMessages.GetOffer(
            response => { CheckAdaptiveOffers(); },
            response => { CheckAdaptiveOffers(); });
    }
    
    public void CheckAdaptiveOffers()
    {
        if (AdaptiveOfferIsActive())
        {
            StartCoroutine(EnableMiniAdaptiveOffer());
        }
        else
        {
            DisableMiniAdaptiveOffer();
        }
    }

    /// <summary>
    /// The banner is shown at once. The popup decision waits 0.25 seconds and then rechecks the
    /// covered, locked, travel and top-panel conditions before it pops, at most once.
    /// </summary>
    private IEnumerator EnableMiniAdaptiveOffer()
    {
        adaptiveOfferPopup.Set(AdaptiveOffer.GenerateMiniAdaptiveLayoutGrid(), "mini_adaptive", 0, null);
        adaptiveOfferGroup.SetVisible(true);

        yield return new WaitForSeconds(0.25f);

        if (wasAdaptiveOfferDisplayed)
        {
            yield break;
        }
        else
        {
            if (UIMgr.Instance.isCoveringWorld || UIMgr.Instance.IsAnyUILocked)
            {
                // Do not pop the offer while the world is covered or the UI is locked.
            }
            else
            {
                if (
                    !inTransit &&
                    Account.Instance.npe_complete &&
                    UIMgr.Instance.IsPanelHighestShown(this) &&
                    UIMgr.Instance.CanGotoPanel<SpecialOfferPanel>()
                    )
                {
                    adaptiveOfferPopup.GotoLink();
                    wasAdaptiveOfferDisplayed = true;
                }
            }
        }


    }

    private void DisableMiniAdaptiveOffer()
    {
        adaptiveOfferGroup.SetVisible(false);
    }

    /// <summary>
    /// All four must hold: the feature is enabled, an offer exists, time remains, and purchases
    /// remain.
    /// </summary>
    private bool AdaptiveOfferIsActive()
    {
        return Account.Instance.environment.adaptiveOffersEnabled &&
               Account.Instance.adaptiveOffer != null &&
               Account.Instance.adaptiveOffer.timeRemaining.SecondsFromNow > 0 &&
               Account.Instance.adaptiveOffer.purchasesRemaining > 0;
    }

    /// <summary>
    /// The adaptive check always runs. The special offer repoll runs only when the world is
    /// uncovered, polling is enabled and a full interval has passed. For example, with a frequency
    /// of 300, a last check 320 seconds ago triggers a check and restarts the timer, while one 200
    /// seconds ago does nothing.
    /// </summary>
    void TestForForcedOfferCheck(bool worldIsCovered)
    {
        CheckAdaptiveOffers();

        if (worldIsCovered || Account.Instance.environment.HudSpecialOfferPollDisabled)
        {
            return;
        }

        double offerCheckDuration = (DateTime.Now - lastOfferCheckTime).TotalSeconds;
        if (offerCheckDuration >= Account.Instance.environment.hud_special_offer_poll_frequency)
        {
            CheckOffers();
            CheckNewOffersAtInterval();
        }
    }

    /// <summary>
    /// Looks up the HUD through UIMgr; only one quest can be pending, so a new call replaces the
    /// previous one.
    /// </summary>
    public static void SetQuestPendingTravel(Quest quest, Action<bool> callback)
    {
        HUD hud = UIMgr.Instance.FindPanel<HUD>();
        hud.DoSetQuestPendingTravel(quest, callback);
    }

    void DoSetQuestPendingTravel(Quest quest, Action<bool> callback)
    {
        questPendingTravel = quest;
        questPendingTravelCallback = callback;
    }

    public static void SetActionPendingTravel(Action callback)
    {
        HUD hud = UIMgr.Instance.FindPanel<HUD>();
        hud.DoSetActionPendingTravel(callback);
    }

    void DoSetActionPendingTravel(Action callback)
    {
        actionPendingTravelCallback = callback;
    }

    void OnTravelBegin()
    {
        if(!sectorMapListenerInitialized)
        {
            sectorMapListenerInitialized = true;
            SectorMapPanel.instance.OnDestinationReached += OnDestinationReached;
        }

        inTransit = true;
    }

    /// <summary>
    /// The resume coroutines each wait one second before running, and only when something is
    /// pending.
    /// </summary>
    void OnDestinationReached()
    {
        locationInfoPanel.OnDestinationReached();
        StartCoroutine(ResumeQuestPendingTravel());
        StartCoroutine(ResumeActionPendingTravel());
        inTransit = false;
    }

    void SetActivitiesBadge()
    {
        activitiesNotification.SetCount(ActivitiesBadger.TotalCount);
    }

    /// <summary>
    /// Sums claimable items across fleet activities; for example, activities with 2 and 1 claims
    /// give a badge of 3.
    /// </summary>
    void OnFleetActivitiesChanged()
    {
        int count = 0;
        for (int i = 0; i < Account.Instance.character.fleetActivities.Count; i++)
        {
            count += Account.Instance.character.fleetActivities[i].claimsAvailableCount;
        }
        fleetNotification.SetCount(count);
    }

    /// <summary>
    /// Does nothing, without waiting, when no quest is pending.
    /// </summary>
    IEnumerator ResumeQuestPendingTravel()
    {
        if (questPendingTravel != null)
        {
            yield return Yielders.Seconds(1.0f);
            questPendingTravel.Resume(questPendingTravelCallback);
            questPendingTravel = null;
        }
    }

    IEnumerator ResumeActionPendingTravel()
    {
        if (actionPendingTravelCallback != null)
        {
            yield return Yielders.Seconds(1.0f);
            actionPendingTravelCallback.Invoke();
            actionPendingTravelCallback = null;
        }
    }

    public void OnChatUpdated()
    {        
        chatNotification.SetCount(TalreRia.Notification.instance.NewChatsTotalCount(true));
    }

    IEnumerator TriggerAdjustHUDButtonsOnLogin()
    {
        yield return Yielders.Seconds(1.0f);
        AdjustNotificationButton();
    }

    /// <summary>
    /// Always sets the map badge to zero.
    /// </summary>
    void AdjustNotificationButton()
    {
        int numNotifications = 0;
        mapNotification.SetCount(numNotifications);
    }

    void OnCrewAlertsChanged()
    {
        int count = CrewNotificationManager.instance.NumCrewAlerts;
        crewNotification.SetCount(count);
    }

    /// <summary>
    /// The shop badge counts granted entitlements without a spec for gift_direct_game_item.
    /// </summary>
    void OnEntitlementsUpdated()
    {
        int shopCount = 0;

        shopCount = Account.Instance.entitlements.CountGrantedWithoutSpec("gift_direct_game_item");
        shopNotification.SetCount(shopCount);
    }

    public void ShowSystemMode()
    {
        cvsSectorMap.SetVisible(true);
        cvsSystemView.SetVisible(false);
        locationInfoPanel.canvas.SetVisible(true);
        notifier.group.SetVisible(true);
        UIMgr.Instance.GotoPanel(typeof(HUD));
    }

    /// <summary>
    /// Hides the sector map button group and the notifier, shows the system view button group, and
    /// closes this panel in UIMgr.
    /// </summary>
    public void ShowMapMode()
    {
        cvsSectorMap.SetVisible(false);
        cvsSystemView.SetVisible(true);
        locationInfoPanel.canvas.SetVisible(true);
        notifier.group.SetVisible(false);
        UIMgr.Instance.ClosePanel<HUD>();
    }

    /// <summary>
    /// Unsubscribing first and resubscribing only in the hidden branch keeps at most one
    /// NPE-complete subscription. The event shows only when it exists, the new player experience is
    /// complete, and the event has not ended or has victory points.
    /// </summary>
    void UpdateGameEvents()
    {
        Account.Instance.OnNPECompleteChange -= UpdateGameEvents;

        GameEvent currentEvent = Account.Instance.character.GetCurrentEvent();
        if (currentEvent != null && Account.Instance.npe_complete && (!currentEvent.HasEnded() || currentEvent.victory_points > 0))
        {
            eventsBtn.SetEvent(currentEvent);
            eventsGroup.SetVisible(true);
        }
        else
        {
            eventsGroup.SetVisible(false);
            Account.Instance.OnNPECompleteChange += UpdateGameEvents;
        }
    }

    void OnShipSchematicsCountChanged()
    {
        RecalculateMenuNotifications();
    }

    /// <summary>
    /// The menu badge is a plain sum; for example, 2 mails, 1 buildable ship and 0 milestones give
    /// 3.
    /// </summary>
    void RecalculateMenuNotifications()
    {
        int mailMsg = Account.Instance.mailboxCounts.received;
        int buildableShips = ShipSchematicManager.instance.readyToBuildCount;
        int milestonesToClaim = Account.Instance.character.ClaimableMilestones();

        menuNotification.SetCount(buildableShips + mailMsg + milestonesToClaim);
    }

    /// <summary>
    /// Fights reported as initial get no popup; only fights added later show the confirmation.
    /// </summary>
    private void OnBossFightAdded(BossFight fight, bool initial)
    {
        if (initial == false)
        {
            ConfirmationPopupPanel.Build()
                .Title("[UNLOC] Wowzerz!!")
                .Message("[UNLOC] A Boss Fight was discovered!")
                .ConfirmText("Rad Win!")
                .UseBigConfirm(true)
                .Show();
        }
    }

    void OnTutorialMenuClicked()
    {
        SwitchAccountPanel.Build().Show();
    }
}
