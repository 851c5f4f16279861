/*
 * Runs the full-screen panel for the active voyage: its narrative log, health, rewards, crew list
 * and the recall, revive and speed-up actions. On entry it subscribes to the voyage service's
 * narrative events, loads the existing log while the UI is locked, and then starts the service's
 * log timer. Each later batch of events becomes UI commands on a queue processor, so crew slides,
 * line items, sounds, HP, reward and state updates are applied through that queue instead of
 * directly. Update advances local timers on the active voyage every frame. SetupUIForState maps
 * the voyage state to the visible groups and buttons, and the lastVoyageState, lastShownHP and
 * lastShownIndex fields decide which popup Recall opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using VirtualList;

public class VoyageDetailsPanel : UIPanel
{
    public VirtualList.VirtualVerticalList logVirtualList;
    public TopHudBar topHudBar;
    public Button tempCloseBtn;

    public Button recallButton;
    public Button switchButton;
    public Button infoBtn;

    public BuyButton buyButton;
    public TextMeshProUGUI recallButtonText;
    public RewardScrollView rewardScrollView;

    public AudioClip crewTransitionSound;
    public AudioClip shipTransitionSound;

    public ParticleSystem voyageDamageParticle;

    public CrewCard voyageCrewCard;
    public VoyageInfoPrefab voyageInfoPrefab;
    public GameObject crewRoot;
    public GameObject logGrp;
    public GameObject statusGrp;
    public GameObject recallingGrp;
    public GameObject recalTimerTxt;
    public GameObject failedGrp;
    public GameObject warningGrp;
    public GameObject crewGrp;
    public Image rewardScrollImage;

    public CanvasGroup hazardPassedGrp;

    /// <summary>
    /// Invoked once near the end of OnEnter and then reset to a no-op, so a callback assigned
    /// before the panel is entered runs only on that entry.
    /// </summary>
    public Action OnReturnFromDilemma = () => { };
    public RectTransform narrativeRoot;
    public GameObject voyageItem;

    public GameObject crewLeftGrp;
    public GameObject crewRightGrp;
    public GameObject infoLeftGrp;
    public GameObject infoRightGrp;

    public WebSprite shipSprite;
    public WebSprite voyageBg;
    public WebSprite crewSprite;
    public WebSprite crewSprite2;
    public TextMeshProUGUI healthText;
    public Slider healthSlider;
    public RectTransform shipShaker;
    public Slider countdownSlider;
    public Slider dilemmaSlider;
    public TextMeshProUGUI voyageDurationText;


    /// <summary>
    /// ShouldType compares events against this static with ==, so the marked event is shared by
    /// every instance of the panel; while it is null, only a null event matches.
    /// </summary>
    public static NarrativeEvent NarrativeEventToType = null;
    public static bool Typing { get; set; }

    /// <summary>
    /// Counts down by Time.deltaTime every frame with no floor, so it goes negative once it passes
    /// zero. It is set to SecondsTilNextEvent when the log loads, to 0 after a successful recall,
    /// and to the configured seconds per event after a revive.
    /// </summary>
    public float timeLeft = 0f;
    public VoyageItem previousVoyageItem = null;


    public SelectItemPanel selectItemPanel;

    /// <summary>
    /// Created in Start, started in OnEnter, stopped and cleared in OnExit; every narrative-driven
    /// UI change is enqueued here rather than applied directly.
    /// </summary>
    UICommandQueueProcessor commandProcessor;
    
    #region Monobehaviour
    /// <summary>
    /// Written by SetupUIForState and after the log loads. UpdateVoyageForEvents compares it with
    /// the live state to decide whether to queue a state refresh, and Recall branches on it instead
    /// of on the live state.
    /// </summary>
    Voyage.State lastVoyageState;
    public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;
    /// <summary>
    /// Reset in OnEnter, so the crew cards are rebuilt the first time the status group is shown
    /// after each entry.
    /// </summary>
    bool crewListGenerated = false;
    public IList<NarrativeEvent> narrativeEventsSource;

    /// <summary>
    /// Calls FindActive on every read, so a read inside a delayed callback, such as the close
    /// confirmation, sees the service's state at that moment rather than at the time the popup was
    /// built.
    /// </summary>
    Voyage CurrentVoyage
    {
        get
        {
            return VoyageService.Instance.FindActive();
        }
    }


    public void Start()
    {
		// Listeners added here live for the component's lifetime, because OnExit removes only the
		// info, recall and buy button listeners.
		tempCloseBtn.onClick.AddListener (OnClose);
        commandProcessor = new UICommandQueueProcessor(this);
        crewGrp.SetActive(true);
    }

    /// <summary>
    /// A first leave of an active voyage whose FirstLeave flag is still false needs confirmation.
    /// Confirming closes the panel, refreshes the sector map's voyage button, reports the first
    /// leave and, for a started voyage, fires the tutorial leave event. With no active voyage, or
    /// after the first leave, the panel closes at once.
    /// </summary>
    public void OnClose()
    {
        var voyage = VoyageService.Instance.FindActive();
        if (voyage != null && voyage.FirstLeave == false)
        {
            var popup = ConfirmationPopupPanel.Build()
                .Title(LanguageManager.Get("VoyageConfirmationHeader"))
                .Message(LanguageManager.Get("VoyageConfirmationText"));
                
                popup.OnConfirm(() =>
            {
                UIMgr.Instance.ClosePanel<VoyageDetailsPanel>();
                UIMgr.Instance.FindPanel<SectorMapUIPanel>().SetVoyageButton();


                VoyageMessages.UpdateFirstLeave(voyage.id, null, null);

                if (CurrentVoyage.state == Voyage.State.started)
                {
                    TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "leave_voyage_details" } });
                }

            });

            popup.Show();
        }
        else
        {
            UIMgr.Instance.ClosePanel<VoyageDetailsPanel>();
            UIMgr.Instance.FindPanel<SectorMapUIPanel>().SetVoyageButton();
        }        
    }

    /// <summary>
    /// Unity calls this with false when the app resumes. Closing here means the next OnEnter
    /// rebuilds the panel from a fresh narrative log fetch.
    /// </summary>
    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused == false)
        {
            // Close the voyage details panel on resume and return to the sector map.

            UIMgr.Instance.ClosePanel<VoyageDetailsPanel>();

            // Refresh the voyage button synchronously.

            UIMgr.Instance.FindPanel<SectorMapUIPanel>().SetAndRefreshVoyageButton();
        }
    }

    /// <summary>
    /// Ordering matters here: listeners and the event subscription are set up first, then the log
    /// is fetched under a UI lock, and only inside that callback does the service log start and the
    /// countdown get queued.
    /// </summary>
    protected override void OnEnter()
    {
        topHudBar.Open(true);
        infoRightGrp.SetActive(true);
        infoLeftGrp.SetActive(true);
        crewRightGrp.SetActive(false);
        crewLeftGrp.SetActive(false);
        crewListGenerated = false;
        hazardPassedGrp.alpha = 0f;
        ShowLogGrp();

        base.OnEnter();
        commandProcessor.Start();
        countdownSlider.value = 0;
        // These three buttons gain a listener on each entry, and OnExit removes them with
        // RemoveAllListeners, so each button keeps a single handler across repeated visits.
        infoBtn.onClick.AddListener(() => { UIMgr.Instance.GotoPanel(typeof(VoyageInfoPanel)); });
        recallButton.onClick.AddListener(Recall);
        buyButton.button.onClick.AddListener(Buy);
        var voyageService = VoyageService.Instance;
        var activeVoyage = voyageService.FindActive();
        // Gives the fraction of the interval between dilemmas that has passed; for example, 30
        // seconds since the last one with 120 between them shows 0.25.
        dilemmaSlider.value = activeVoyage.secondsSinceLastDilemma / activeVoyage.secondsBetweenDilemmas;
        // Paired with the unsubscribe in OnExit, so a closed panel receives no batches.
        voyageService.NarrativeEvent += OnNarrativeEvent;

        //  Lazy iniitalization of sprite and ref material.
        voyageBg.ImageRef = new ImageRef("voyages/voyage_bg");
        voyageInfoPrefab.SetVoyageInfo(VoyageService.Instance.FindActive());

        //Ship shaker
        TweenParams tweenParams = new TweenParams().SetLoops(-1).SetEase(Ease.OutElastic);

        // Shakes the ship for 3 seconds at strength 15; SetLoops(-1) in the shared params makes
        // the shake repeat without end using an elastic ease.
        shipShaker.DOShakePosition(3f, 15f)
                 .SetAs(tweenParams);


        SetupUIForState();

        // Matches the character's ship to the voyage by id; when no ship matches, the sprite keeps
        // its previous image.
        var ship = Account.Instance.character.ships.Find(obj => obj.id == VoyageService.Instance.FindActive().shipId);

        if (ship != null)
        {
            shipSprite.ImageRef = ship.icon;
        }

        Voyage voyage = VoyageService.Instance.FindActive();

        // The lock is released inside the callback whether or not the fetch returned a log.
        UIMgr.Instance.IsUILocked = true;
        logVirtualList.Clear();
        VoyageService.Instance.GetNarrativeLog(narrativeEvents =>
        {
            if (narrativeEvents != null)
            {
                narrativeEventsSource = narrativeEvents;
                // Feeds the full history to the virtual list and centres it on the last index,
                // which is the newest entry.
                logVirtualList.SetSourceAndCenterOn(new VirtualList.SimpleSource<NarrativeEvent, VoyageItem>(narrativeEvents), narrativeEventsSource.Count - 1);

                if (narrativeEvents.Count > 0)
                {
                    // Only the newest logged event can reopen a pending dilemma; no batch is
                    // passed because this is the stored history.
                    KickoffDilemma(narrativeEvents.Last(), null);
                }

                var voyageFinal = VoyageService.Instance.FindActive();
                var rewards =  voyageFinal.Rewards().ToArray();
                rewardScrollView.Set(rewards, false, false);
                UpdateHP(voyageFinal.hp);
                // These seed the values that Recall sends to the server and that later batches are
                // compared against.
                lastShownHP = activeVoyage.hp;
                lastVoyageState = activeVoyage.state;
                lastShownIndex = activeVoyage.logIndex;
            }

            UIMgr.Instance.IsUILocked = false;
            // Started only after the history has been applied and the UI unlocked; it also runs
            // when the fetch returned null.
            VoyageService.Instance.StartLog(voyage.SecondsTilNextEvent, ConfigFromServer.Instance.voyages_seconds_per_narrative_event);

			// A countdown is queued only for a living voyage that is still started. The true flag
			// here differs from the false used for later batches and after a revive.
			if (voyage.hp > 0 && voyage.state == Voyage.State.started)
			{
				timeLeft = voyage.SecondsTilNextEvent;

				var commandClock = new CountdownCommand (this, true);
				commandProcessor.Enqueue (commandClock);
			}
            // Runs again because the state may have changed between the first call and the fetch
            // result.
            SetupUIForState();

        });

        OnReturnFromDilemma();
        OnReturnFromDilemma = () => { };

        // Let the tutorial know that we've viewed the detail panel
        if (CurrentVoyage.state == Voyage.State.started)
        {
            // The tutorial entry event is held back while a dilemma is present.
            if (CurrentVoyage.dilemma == null || CurrentVoyage.dilemma.state != Dilemma.State.present)
            {
                TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "enter_voyage_details" } });
            }
        }
    }

    /// <summary>
    /// Hides every state-dependent group and button first, so each case only turns on what it
    /// needs, and an unstarted voyage shows none of them. A recalled voyage shows the speed-up buy
    /// button while its timer is above zero, then turns the recall button into a complete button.
    /// Each call in the failed state fires the tutorial failure event again.
    /// </summary>
    public void SetupUIForState()
    {
        recallingGrp.SetActive(false);
        failedGrp.SetActive(false);
        warningGrp.SetActive(false);

        buyButton.gameObject.SetActive(false);
        recallButton.gameObject.SetActive(false);
        countdownSlider.gameObject.SetActive(false);
        dilemmaSlider.gameObject.SetActive(false);

        Voyage voyage = VoyageService.Instance.FindActive();

        switch (voyage.state)
        {
            case Voyage.State.unstarted:
                break;
            case Voyage.State.started:
                recallButtonText.text = LanguageManager.Get("VoyageRecall");
                recallButton.gameObject.SetActive(true);
                recallButton.image.color = UIConfig.UIColor.Blue;
                countdownSlider.gameObject.SetActive(true);
                dilemmaSlider.gameObject.SetActive(true);

                rewardScrollImage.color = UIConfig.UIColor.BlueShadow;

                break;
            case Voyage.State.recalled:
                if (voyage.recallTimeLeft > 0)
                {
                    buyButton.Set(LanguageManager.Get("SpeedUp"), voyage.speedupCost);
                    recallingGrp.SetActive(true);
                    buyButton.gameObject.SetActive(true);
                }
                else
                {
                    recallButtonText.text = LanguageManager.Get("VoyageComplete");
                    recallButton.gameObject.SetActive(true);
                    recallButton.image.color = UIConfig.UIColor.Orange;
                }

                rewardScrollImage.color = UIConfig.UIColor.GreenComplete;

                break;
            case Voyage.State.failed:

                Item reviveItem = GetReviveItem();
                if (reviveItem != null)
                {
                    // When a revive item is held, the button shows a cost of one item with its
                    // icon instead of the currency cost.
                    buyButton.SetManual(LanguageManager.Get("Revive"), "1", reviveItem.icon);
                }
                else
                {
                    buyButton.Set(LanguageManager.Get("Revive"), voyage.reviveCost);
                }
                recallButtonText.text = LanguageManager.Get("VoyageAbandon");
                recallButton.gameObject.SetActive(true);
                buyButton.gameObject.SetActive(true);
                failedGrp.SetActive(true);

                rewardScrollImage.color = UIConfig.UIColor.RedIncomplete;

                TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "enter_voyage_failure" } });

                break;
            case Voyage.State.completed:
                recallButtonText.text = LanguageManager.Get("VoyageComplete");
                recallButton.gameObject.SetActive(true);
                break;
        }

        lastVoyageState = voyage.state;
    }


    private Item GetReviveItem()
    {
        // This grabs the first voyage consumable, typically we only have one but just in case there's multiple loyalty revives 
        List<Item> voyageRevives = Account.Instance.character.GetAllItemsOfType(ItemType.VoyageConsumable);
        // An empty list returns null, so callers fall back to the paid revive.
        if (voyageRevives.Count > 0)
        {
            return voyageRevives[0];
        }

        return null;
    }


    /// <summary>
    /// The log is hidden through its CanvasGroup alpha rather than being deactivated, so it stays
    /// active while the crew view is up. The switch button is rebound on every toggle, and clearing
    /// its listeners first keeps it to one handler.
    /// </summary>
    public void ShowStatusGrp()
    {
        statusGrp.SetActive(true);
        logGrp.GetComponent<CanvasGroup>().alpha = 0;
        switchButton.onClick.RemoveAllListeners();
        switchButton.onClick.AddListener(ShowLogGrp);
        switchButton.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("VoyageLog");

        if (crewListGenerated == false)
        {
            PopulateCrewList();
            crewListGenerated = true;
        }
    }

    public void ShowLogGrp()
    {
        switchButton.onClick.RemoveAllListeners();
        switchButton.onClick.AddListener(ShowStatusGrp);
        switchButton.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Crew");
        statusGrp.SetActive(false);
        logGrp.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// Clears the old cards and creates one card per crew slot of the active voyage. For each skill
    /// value, it looks for the entry whose skill name matches the value's key. A core skill moves
    /// the display index on without filling a display. Any other skill fills the display at the
    /// current index when 100 + proficiencyModifier × 100 is not zero. For example, a modifier of
    /// 0.5 gives 150 and fills a display, while −1 gives 0 and neither fills one nor moves the
    /// index.
    /// </summary>
    public void PopulateCrewList()
    {
        crewRoot.GetComponent<RectTransform>().ClearChildren();

        List<VoyageCrewSlot> crewSlots = VoyageService.Instance.FindActive().crewSlots;

        foreach (var crewSlot in crewSlots)
        {
            CrewCard crewCard = Instantiate(voyageCrewCard);

            crewCard.transform.SetParent(crewRoot.transform);
            crewCard.transform.Reset();
            crewCard.crew = crewSlot.crew;

            // Process to get score formatting lined up with the voyage detail crew card display
            int index = 0;
            var orderedSkillVals = crewSlot.crew.GetSkillEntries();

            foreach (var val in crewSlot.crew.GetSkillValues())
            {
                foreach (var aggregateSkillEntry in orderedSkillVals)
                {
                    if (aggregateSkillEntry.skill.ToString() == val.Key)
                    {
                        float divisor;
                        if (aggregateSkillEntry.isCoreSkill)
                        {
                            index++;
                        }
                        else
                        {
                            divisor = 100f + aggregateSkillEntry.proficiencyModifier * 100f;
                            if (divisor != 0)
                            {
                                crewCard.skillDisplays[index].SetAsCoreAndProfAvg(val.Value, aggregateSkillEntry);
                                index++;
                            }
                        }
                    }
                }
            }

            //assign character click to this VoyageCrewCard
            crewCard.button.onClick.AddListener(() => { ItemInfoPopup.ShowCrew(crewCard.crew); });

            // Each card needs a VoyageCrewDisplay component; it receives both the slot and its
            // crew.
            VoyageCrewDisplay temp_VoyageCrewDisplay = crewCard.gameObject.GetComponent<VoyageCrewDisplay>();
            temp_VoyageCrewDisplay.SetCrew(crewSlot, crewSlot.crew);
        }
    }

    /// <summary>
    /// The punch scales the health text by 1.4 over 0.5 seconds with 3 vibrations and elasticity 1,
    /// tagged so the next call can complete it first.
    /// </summary>
    public void PlayHealthAnim()
    {
        // Disable the punch on the count down throbbing before playing the punch animation.

        if (DOTween.IsTweening("healthPunch"))
        {
            DOTween.Complete("healthPunch");
        }

        // Throb the voyage countdown

        healthText.transform.DOPunchScale(new Vector3(1.4f,1.4f,1.4f), 0.5f, 3, 1).SetId("healthPunch");
    }

    /// <summary>
    /// Besides skipping repeat HP updates, this value is sent with a recall and decides between
    /// recall and abandon when the voyage has failed.
    /// </summary>
    public int lastShownHP = 0;
    /// <summary>
    /// Set only when the log loads on entry, and sent to the server as the log position of a
    /// recall.
    /// </summary>
    public int lastShownIndex = 0;
    /// <summary>
    /// Does nothing when the value matches the last one shown, so the punch plays only on real
    /// changes. The slider gets HP divided by 1000; for example, 650 gives 0.65.
    /// </summary>
    public void UpdateHP(int newHP)
    {
        if(lastShownHP == newHP)
        {
            return;
        }

        lastShownHP = newHP;
        healthText.text = newHP.ToString();
        healthSlider.value = (float)newHP / 1000f;
        PlayHealthAnim();
    }

    /// <summary>
    /// Undoes OnEnter: it stops the service log, unsubscribes from batches, removes the button
    /// listeners, clears the log and crew children, and stops and clears the command queue along
    /// with any coroutines.
    /// </summary>
    protected override void OnExit()
    {
        infoBtn.onClick.RemoveAllListeners();
        var stopSoundsCommand = new StopAllSkillFX(this);
        commandProcessor.Enqueue(stopSoundsCommand);
        VoyageService.Instance.StopLog();
        VoyageService.Instance.NarrativeEvent -= OnNarrativeEvent;
        topHudBar.Close();
        recallButton.onClick.RemoveAllListeners();
        buyButton.button.onClick.RemoveAllListeners();
        narrativeRoot.ClearChildren();
        crewRoot.GetComponent<RectTransform>().ClearChildren();
        commandProcessor.Stop();
        commandProcessor.Clear();
        StopAllCoroutines();
        base.OnExit();
    }

    /// <summary>
    /// timeLeft ticks down even without an active voyage. The helpers run only when one exists,
    /// because each of them dereferences the voyage.
    /// </summary>
    public void Update()
    {
        timeLeft -= Time.deltaTime;
        var voyageService = VoyageService.Instance;
        var voyage = voyageService.FindActive();

        if (voyage != null)
        {
            UpdateVoyageDuration();
            UpdateRecallTimer();
            UpdateDilemmaSlider();
        }
    }

    /// <summary>
    /// The duration grows locally only while the voyage is started, but the text is refreshed every
    /// frame in every state.
    /// </summary>
    private void UpdateVoyageDuration()
    {
        var voyage = VoyageService.Instance.FindActive();

        if (voyage.state == Voyage.State.started)
        {
            voyage.duration += Time.deltaTime;
        }

        voyageDurationText.text = Timestamp.FormatSecondsFromNow(voyage.duration);
    }

    /// <summary>
    /// The recall countdown runs locally. Once it reaches zero, the button text is compared with
    /// the localized complete label, so SetupUIForState runs once rather than every frame.
    /// recalTimerTxt must carry a TextMeshProUGUI component.
    /// </summary>
    private void UpdateRecallTimer()
    {
        var voyage = VoyageService.Instance.FindActive();

        if (voyage.state == Voyage.State.recalled)
        {
            if (voyage.recallTimeLeft > 0)
            {
                voyage.recallTimeLeft -= Time.deltaTime;
            }
            else
            {
                if (recallButtonText.text != LanguageManager.Get("VoyageComplete"))
                {
                    SetupUIForState();
                }
            }

            var recallTimerText = recalTimerTxt.GetComponent<TextMeshProUGUI>();
            recallTimerText.text = Timestamp.FormatSecondsFromNow(voyage.recallTimeLeft);
        }

    }

    /// <summary>
    /// The elapsed time grows only while the voyage is started, and the ratio has no cap here, so
    /// it can pass 1 before a dilemma resets it.
    /// </summary>
    private void UpdateDilemmaSlider()
    {
        var voyage = VoyageService.Instance.FindActive();

        if (voyage.state == Voyage.State.started)
        {
            voyage.secondsSinceLastDilemma += Time.deltaTime;
        }

        dilemmaSlider.value = voyage.secondsSinceLastDilemma / voyage.secondsBetweenDilemmas;

    }

    #endregion

    #region Voyage log management

    /// <summary>
    /// Each event in the batch is displayed and checked for a dilemma first. HP, reward and state
    /// updates for the whole batch are queued after those commands, and a countdown comes last for
    /// a living, started voyage.
    /// </summary>
    void OnNarrativeEvent(object sender, NarrativeEventArgs eventArgs)
    {
        var voyage = VoyageService.Instance.FindActive();
        NarrativeLog narrativeLogEvent = eventArgs.NarrativeEvent;

        foreach (NarrativeEvent narrativeEvent in narrativeLogEvent.narrativeEvents)
        {
            DisplayNarrativeEvent(narrativeEvent);
            KickoffDilemma(narrativeEvent, narrativeLogEvent);
        }

        UpdateVoyageForEvents(voyage, narrativeLogEvent);

        if (voyage.hp > 0 && voyage.state == Voyage.State.started)
        {
            var commandClock = new CountdownCommand(this, false);
            commandProcessor.Enqueue(commandClock);
        }
    }

    /// <summary>
    /// The encounter type is mapped before anything is enqueued, so an unknown type throws
    /// ArgumentException without queueing any command for this event. Damage banners stop skill
    /// sounds and queue a pass or fail command, which requires skillCheck to be set on them. Every
    /// other event with a skill check queues its sound effect instead. The crew slide and the new
    /// line go into one composite command.
    /// </summary>
    void DisplayNarrativeEvent(NarrativeEvent narrativeEvent)
    {
        // Update the crew slot on the left side
        var slideCrewCommand = new SlideCrewCommand(this, narrativeEvent.crew);

        // Add the new line
        VoyageItem.LineItemType lineItemType = LineItemTypeFromEncounterType(narrativeEvent.encounterType);
        LineItemCommand lineItemCommand = new LineItemCommand(this, narrativeEvent);

        // Sounds FX
        if (narrativeEvent.skillCheck != null && lineItemType != VoyageItem.LineItemType.DamageBanner)
        {
            var skillCheckSFXCommand = new SkillCheckSFX(this, narrativeEvent.skillCheck);
            commandProcessor.Enqueue(skillCheckSFXCommand);
        }

        if (lineItemType == VoyageItem.LineItemType.DamageBanner)
        {
            var stopSoundsCommand = new StopAllSkillFX(this);
            commandProcessor.Enqueue(stopSoundsCommand);

            if (narrativeEvent.skillCheck.passed == false)
            {
                var failSkillCheckCommand = new FailSkillCheck(this);
                commandProcessor.Enqueue(failSkillCheckCommand);
            }
            else
            {
                var passSkillCheckCommand = new PassSkillCheck(this);
                commandProcessor.Enqueue(passSkillCheckCommand);
            }
        }

        var commandGroup = new CompositeUICommand(this, slideCrewCommand, lineItemCommand);
        commandProcessor.Enqueue(commandGroup);

        // Hazards need to take a little break to play a short animation after the hazard is presented, this is a compromise that
        // keeps the delay logic centralized but as long as we don't need some extremely custom pause it works.
        if (narrativeEvent.encounterType == "hazard" && ConfigFromServer.Instance.hazard_countdown_max > 0)
        {
            // The hazard pause is a random duration between the configured min and max, and it is
            // added only when the max is above zero.
            var hazardCommand = new HazardCountdownCommand(this, UnityEngine.Random.Range(ConfigFromServer.Instance.hazard_countdown_min, ConfigFromServer.Instance.hazard_countdown_max));
            commandProcessor.Enqueue(hazardCommand);
        }

        Voyage voyage = VoyageService.Instance.FindActive();
        dilemmaSlider.value = voyage.secondsSinceLastDilemma / voyage.secondsBetweenDilemmas;

    }

    /// <summary>
    /// A dilemma command is queued only for a "dilemma" event while the voyage has a present
    /// dilemma and is still started. narrativeLogEvent is null when this is called for the stored
    /// history.
    /// </summary>
    void KickoffDilemma(NarrativeEvent narrativeEvent, NarrativeLog narrativeLogEvent)
    {
        var voyage = VoyageService.Instance.FindActive();
        var dilemma = voyage.dilemma;

        if (narrativeEvent != null && narrativeEvent.encounterType != null && dilemma != null && narrativeEvent.encounterType == "dilemma" && dilemma.state == Dilemma.State.present && voyage.state == Voyage.State.started)
        {
            var dilemmaCommand = new OpenDilemmaCommand(this, narrativeLogEvent);
            commandProcessor.Enqueue(dilemmaCommand);
        }
    }

    /// <summary>
    /// A null log returns early. Otherwise an HP command is always queued, and a reward command
    /// only when the batch holds a "reward" event and LatestRewards is non-empty. A state refresh
    /// is queued when the live state differs from lastVoyageState.
    /// </summary>
    public void UpdateVoyageForEvents(Voyage voyage, NarrativeLog narrativeLogEvent)
    {
        if (narrativeLogEvent == null)
        {
            return;
        }

        OnHPChanged(voyage);

        var latestRewards = narrativeLogEvent.LatestRewards();
        bool gotReward = narrativeLogEvent.narrativeEvents.Any(narEvent => narEvent.encounterType == "reward");

        if (gotReward && latestRewards.Count > 0)
        {
            OnNewRewardReceived(latestRewards);
        }

        if (lastVoyageState != voyage.state)
        {
            OnStateChanged();
        }
    }

    void OnHPChanged(Voyage voyage)
    {
        var updateHPCommand = new UpdateHPCommand(this, voyage.hp);
        commandProcessor.Enqueue(updateHPCommand);
    }

    void OnNewRewardReceived(List<Reward> latestRewards)
    {
        var updateRewardsCommand = new UpdateRewardsCommand(this, latestRewards);
        commandProcessor.Enqueue(updateRewardsCommand);
    }

    void OnStateChanged()
    {
        var setupUIForStateCommand = new SetupUIForStateCommand(this);
        commandProcessor.Enqueue(setupUIForStateCommand);
    }

    #endregion

    #region Recall management

    /// <summary>
    /// Branches on the last state the panel applied. A started voyage asks to recall. A failed
    /// voyage asks to recall while lastShownHP is above zero and to abandon otherwise. A recalled
    /// voyage whose timer has run out is completed and opens the summary on success. Any other case
    /// does nothing.
    /// </summary>
    public void Recall()
    {
        var voyage = VoyageService.Instance.FindActive();
        if (lastVoyageState == Voyage.State.started)
        {
            ShowRecallConfirmationPopup(voyage);
        }
        else if (lastVoyageState == Voyage.State.failed)
        {
            if (lastShownHP > 0)
            {
                ShowRecallConfirmationPopup(voyage);
            }
            else
            {
                ShowAbandonConfirmationPopup(voyage);
            }
        }
        else if (lastVoyageState == Voyage.State.recalled && voyage.recallTimeLeft <= 0)
        {
            VoyageService.Instance.Complete(voyage.id, success =>
            {
                if (success)
                {
                    UIMgr.Instance.GotoPanel(typeof(VoyageSummaryPanel));
                }
                else
                {
                }
            });
        }
    }

    /// <summary>
    /// Sends the log index and HP the panel last showed. On success it zeroes the countdown, drops
    /// pending queued commands and queues a state refresh.
    /// </summary>
    private void ShowRecallConfirmationPopup(Voyage voyage)
    {
        ConfirmationPopupPanel.Build()
               .TTitle("VoyageRecallTitle")
               .TMessage("VoyageRecallMessage")
               .OnConfirm(() =>
               {
                   VoyageService.Instance.Recall(voyage.id, lastShownIndex, lastShownHP, (success) =>
                   {
                       if (success)
                       {
                           timeLeft = 0;
                           commandProcessor.Clear();
                           OnStateChanged();
                       }
                       else
                       {
                       }
                   });
               })
               .Show();
    }

    /// <summary>
    /// On success the summary panel opens; on failure nothing changes.
    /// </summary>
    private void ShowAbandonConfirmationPopup(Voyage voyage)
    {
        ConfirmationPopupPanel.Build()
               .TTitle("VoyageAbandonTitle")
               .TMessage("VoyageAbandonMessage")
               .OnConfirm(() =>
               {
                   VoyageService.Instance.Abandon(voyage.id, success =>
                   {
                       if (success)
                       {
                           UIMgr.Instance.GotoPanel(typeof(VoyageSummaryPanel));
                       }
                       else
                       {
                       }
                   });
               })
               .Show();
    }

    #endregion

    #region Buying management

    /// <summary>
    /// The buy button is disabled until the refresh callback re-enables it, which blocks repeat
    /// taps while the request is pending. Both branches refresh the voyage before showing a popup,
    /// so the cost on the button and in the popup comes from the refreshed data.
    /// </summary>
    public void Buy()
    {
        buyButton.enabled = false;
        Voyage voyage = VoyageService.Instance.FindActive();


        if (voyage.state == Voyage.State.failed)
        {
            // Revive 
            UIMgr.Instance.IsUILocked = true;

            // Currently, we don't want people spending loyalty inventory to reduce the cost of Reviving, so
            // we need to make this inventory check against a server message that give us the baseline cost.
            VoyageService.Instance.RefreshOnce(voyage.id, (success) =>
            {
                if (success)
                {
                    Item reviveItem = GetReviveItem();
                    if (reviveItem != null)
                    {
                        // Before we show the popup, we need to update the button with the loyalty item
                        buyButton.SetManual(LanguageManager.Get("Revive"), "1", reviveItem.icon);
                        // The item's archetype id, not the item itself, identifies what the revive
                        // consumes.
                        ShowReviveWithItemPopup(voyage, reviveItem.ArchetypeId);
                    }
                    else
                    {
                        buyButton.Set(LanguageManager.Get("Revive"), voyage.reviveCost);
                        ShowRevivePurchasePopup(voyage);
                    }
                }
                else
                {
                }

                buyButton.enabled = true;
                UIMgr.Instance.IsUILocked = false;
            });
        }
        else if (voyage.state == Voyage.State.recalled)
        {
            // Speed up the retrieval of rewards for this voyage
            UIMgr.Instance.IsUILocked = true;
            // Speed-up only applies while recall rewards are still pending; the refreshed
            // speedupCost is shown before the purchase popup.
            VoyageService.Instance.RefreshOnce(voyage.id, (success) =>
            {
                if (success)
                {
                    buyButton.Set(LanguageManager.Get("SpeedUp"), voyage.speedupCost);
                    ShowSpeedupPurchasePopup(voyage);
                }
                else
                {
                }
                buyButton.enabled = true;
                UIMgr.Instance.IsUILocked = false;
            });

        }
    }

    /// <summary>
    /// The UI is locked for the request. On success the panel unlocks it itself; on failure the
    /// response goes to ErrorPanel.DoStandardErrorUnlockUI.
    /// </summary>
    private void ShowReviveWithItemPopup(Voyage voyage, int archetypeId)
    {
        ConfirmationPopupPanel.Build()
               .TTitle("VoyageReviveTitle")
               .TMessage("VoyageReviveWithItemMessage")
               .OnConfirm(() =>
               {
                   UIMgr.Instance.IsUILocked = true;
                   VoyageService.Instance.ReviveWithItem(voyage.id, archetypeId, (success, response) =>
                   {
                       if (success)
                       {
                           UIMgr.Instance.IsUILocked = false;
                           OnVoyageReviveSuccess(voyage);
                       }
                       else
                       {
                           ErrorPanel.DoStandardErrorUnlockUI(response);
                       }
                   });
               })
               .Show();
    }

    /// <summary>
    /// Same flow as the item revive, but priced with reviveCost and confirmed through the purchase
    /// popup.
    /// </summary>
    private void ShowRevivePurchasePopup(Voyage voyage)
    {
        PurchasePopupPanel.Build()
               .TMessage("VoyageReviveMessage")
               .Cost(voyage.reviveCost)
               .OnCompletion(() =>
               {
                   UIMgr.Instance.IsUILocked = true;
                   VoyageService.Instance.Revive(voyage.id, (success, response) =>
                   {
                       if (success)
                       {
                           UIMgr.Instance.IsUILocked = false;
                           OnVoyageReviveSuccess(voyage);
                       }
                       else
                       {
                           ErrorPanel.DoStandardErrorUnlockUI(response);
                       }
                   });
               })
               .Show();
    }

    /// <summary>
    /// Shows the revived HP and queues a state refresh, then reloads the log under a UI lock the
    /// same way OnEnter does. After a revive the countdown starts from the configured seconds per
    /// event instead of SecondsTilNextEvent. The tracking fields are not reseeded here.
    /// </summary>
    private void OnVoyageReviveSuccess(Voyage voyage)
    {
        UpdateHP(voyage.hp);
        OnStateChanged();


        // Once we revive, we need to re-grab narration to make sure we don't have a deviation in state since the client is behind the server
        //by a few events based on pausing logic.
        UIMgr.Instance.IsUILocked = true;
        VoyageService.Instance.GetNarrativeLog(narrativeEvents =>
        {
            if (narrativeEvents != null)
            {
                narrativeEventsSource = narrativeEvents;
                logVirtualList.SetSourceAndCenterOn(new VirtualList.SimpleSource<NarrativeEvent, VoyageItem>(narrativeEvents), narrativeEventsSource.Count - 1);

                if (narrativeEvents.Count > 0)
                {
                    KickoffDilemma(narrativeEvents.Last(), null);
                }

                var voyageFinal = VoyageService.Instance.FindActive();
                var rewards = voyageFinal.Rewards().ToArray();
                rewardScrollView.Set(rewards, false, false);
            }

            UIMgr.Instance.IsUILocked = false;
            VoyageService.Instance.StartLog(voyage.SecondsTilNextEvent, ConfigFromServer.Instance.voyages_seconds_per_narrative_event);
            
            if (voyage.hp > 0)
            {
                timeLeft = ConfigFromServer.Instance.voyages_seconds_per_narrative_event;
                var commandClock = new CountdownCommand(this, false);
                commandProcessor.Enqueue(commandClock);
            }
        });
    }

    /// <summary>
    /// On success the summary panel opens; on failure nothing changes.
    /// </summary>
    private void ShowSpeedupPurchasePopup(Voyage voyage)
    {
        string cMessage = LanguageManager.Get("VoyageSpeedupMessage");
        PurchasePopupPanel.Build()
               .Message(cMessage)
               .Cost(voyage.speedupCost)
               .OnCompletion(() =>
               {
                   VoyageService.Instance.SpeedUp(voyage.id, (success) =>
                   {
                       if (success)
                       {
                           UIMgr.Instance.GotoPanel(typeof(VoyageSummaryPanel));
                       }
                       else
                       {
                       }
                   });
               })
               .Show();
    }

    #endregion

    #region Misc

    /// <summary>
    /// Maps server encounter strings to line item types. Any other value, including null, falls
    /// through to the ArgumentException.
    /// </summary>
    public static VoyageItem.LineItemType LineItemTypeFromEncounterType(string encounterType)
    {
        switch (encounterType)
        {
            case "flavor":
                return VoyageItem.LineItemType.FlavorText;
            case "hazard":
                return VoyageItem.LineItemType.HazardText;
            case "reward":
                return VoyageItem.LineItemType.RewardText;
            case "dilemma":
                return VoyageItem.LineItemType.DilemmaText;
            case "hp_change":
                return VoyageItem.LineItemType.DamageBanner;
            case "reward_found":
                return VoyageItem.LineItemType.RewardBanner;
        }

        string message = String.Format("Cannot find LineItemType for EncounterType '{0}'", encounterType);
        throw new ArgumentException(message);
    }

    /// <summary>
    /// True only for the event currently stored in NarrativeEventToType.
    /// </summary>
    public static bool ShouldType(NarrativeEvent narrativeEvent)
    {
        return narrativeEvent == NarrativeEventToType;
    }

    #endregion


}
