/*
 * Shows a full-screen panel for one of three sources: a live dispute, a finished dispute's
 * history, or a main-story mission. It fills a shared timeline display from whichever source is
 * set. Each static Open stores its source on the panel and calls DoOpen, which draws the UI, picks
 * a mastery tab, schedules a scroll to a focus quest and subscribes to the source's Changed event;
 * OnExit unsubscribes and clears those fields. UpdateUI branches on the source, and each branch
 * fetches missions through a callback with the UI locked before building the timeline. From a live
 * dispute the player can pick a faction's resolution mission, which sends a server request and
 * then travels to that mission's current quest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DisputePanel : UIPanel
{
    public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;


    [Header("Header")]
    public Button btnClose;
    public TextMeshProUGUI disputeTxt;

    [Header("Faction")]
    public CanvasGroup factionRoot;
    /// <summary>
    /// Both arrays are indexed in parallel with the dispute's factionDatas, and resolveBtns must be
    /// at least as long as factionItems because BuildFactionList indexes it by factionItems' range.
    /// </summary>
    public DisputeFactionItem[] factionItems;
    public TimelineResolutionItem[] resolveBtns;

    [Header("Reward")]
    public ItemDisplay[] factionRewards;

    [Header("Bottom")]
    public GameObject progressBg;
    public GameObject completionBg;
    public WebSprite completionFactionImg;
    public TextMeshProUGUI completionTxt;
    public GameObject storyQuestBg;
    public WebSprite storyQuestPortrait;
    public TextMeshProUGUI storyQuestText;

    [Header("Header Toggles")]
    public GameObject cadetHeaderObject;
    public GameObject cadetIconObject;
    public GameObject normalHeaderObject;

    [Header("Expedition")]
    public ExpeditionTimer expeditionTimer;
    public Button btnCancelAttempt;

    public TimelineDisplay tl;


    // Private variables
    private Dispute _dispute;
    /// <summary>
    /// Each Open overload sets one of these three; OnExit clears all of them, so a reused panel
    /// starts with none.
    /// </summary>
    private Dispute.History _history;
    private Mission _mainStoryMission;

    /// <summary>
    /// Filled by the dispute's Missions callback; a null resolution mission means no faction is
    /// shown as victorious and the progress background stays visible.
    /// </summary>
    private Mission _disputeFirstMission;
    private Mission _disputeResolutionMission;
    /// <summary>
    /// History missions keyed by mission id, filled by the fetch callbacks; UpdateQuestDisplay
    /// reads the first two history ids from it.
    /// </summary>
    private Dictionary<int, Mission> _missions;

    /// <summary>
    /// One-shot flag, set by SkipNextConfirmOnResolve and cleared after the next resolution
    /// accepted without a prompt.
    /// </summary>
    private bool _skipConfirmOnResolve;

    void Start()
    {
        btnClose.onClick.AddListener(Close);
        btnCancelAttempt.onClick.AddListener(OnEndExpeditionAttemptClick);

        expeditionTimer.onClose = CloseSelfAndPopup;

        for (int i = 0; i < resolveBtns.Length; ++i)
        {
            // The loop variable is copied so that each button's lambda captures its own index and
            // does not share the variable of the for loop.
            int index = i;
            resolveBtns[i].btn.onClick.AddListener(() => { OnResolveClick(index); });
        }
    }

    /// <summary>
    /// Removes the same UpdateLater handler that DoOpen added, so reopening the panel does not
    /// stack duplicate redraws.
    /// </summary>
    protected override void OnExit()
    {
        if (_dispute != null)
        {
            _dispute.Changed -= UpdateLater;
        }
        if (_history != null)
        {
            _history.Changed -= UpdateLater;
        }
        if (_mainStoryMission != null)
        {
            _mainStoryMission.Changed -= UpdateLater;
        }

        expeditionTimer.Cleanup();

        _dispute = null;
        _history = null;
        _mainStoryMission = null;

        _missions = null;
    }


    #region opening/refreshing
    public static IPanelFuture Open(Dispute dispute, int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.Standard)
    {
        // The source field is set before DoOpen because UpdateUI decides what to draw from which
        // field is non-null.
        return UIMgr.Instance.EnsurePanel<DisputePanel>(panel =>
        {
            panel._dispute = dispute;
            panel.DoOpen(focusQuestId, forceMasteryLevel);
        });
    }

    public static IPanelFuture Open(Dispute.History history, int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.Standard)
    {
        return UIMgr.Instance.EnsurePanel<DisputePanel>(panel =>
        {
            panel._history = history;
            panel.DoOpen(focusQuestId, forceMasteryLevel);
        });
    }

    public static IPanelFuture Open(Mission mainStoryMission, int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.Standard)
    {
        return UIMgr.Instance.EnsurePanel<DisputePanel>(panel =>
        {
            panel._mainStoryMission = mainStoryMission;
            panel.DoOpen(focusQuestId, forceMasteryLevel);
        });
    }

    /// <summary>
    /// Draws first, then subscribes, so changes raised after opening trigger UpdateLater rather
    /// than the initial draw.
    /// </summary>
    public void DoOpen(int focusQuestId, Quest.MasteryLevel forceMasteryLevel)
    {
        Open();

        UpdateUI();

        tl.SetMasteryTab(forceMasteryLevel);
        // The scroll runs half a second later through a coroutine rather than at once; the default
        // focusQuestId of 0 is passed on to the timeline unchanged.
        StartCoroutine(WaitAndScrollTo(focusQuestId, 0.5f));

        if (_dispute != null)
        {
            _dispute.Changed += UpdateLater;
        }
        if (_history != null)
        {
            _history.Changed += UpdateLater;
        }
        if (_mainStoryMission != null)
        {
            _mainStoryMission.Changed += UpdateLater;
        }
    }
    /// <summary>
    /// Lets a caller make the next resolve click accept the faction's mission without showing the
    /// confirmation popup.
    /// </summary>
    public void SkipNextConfirmOnResolve()
    {
        _skipConfirmOnResolve = true;
    }

    void CloseSelfAndPopup()
    {
        // Only acts while the panel is entered; it also closes a quest popup or confirmation popup
        // that may be open over it.
        if (Entered)
        {
            UIMgr.Instance.ClosePanel<QuestPopup>();
            UIMgr.Instance.ClosePanel<ConfirmationPopupPanel>();
            Close();
        }
    }

    IEnumerator WaitAndScrollTo(int questId, float time)
    {
        yield return new WaitForSeconds(time);
        ScrollToQuest(questId);
    }

    /// <summary>
    /// Changed handlers come here rather than straight to UpdateUI, so the redraw is queued until
    /// NetMsg.AfterDeserialize runs its callback.
    /// </summary>
    void UpdateLater()
    {
        NetMsg.AfterDeserialize(response =>
        {
            // Character was updated in whatever event called us, now we update
            UpdateUI();
        });
    }

    void UpdateUI()
    {
        // The timeline is cleared first so that each redraw rebuilds it from scratch.
        tl.Clear();

        var isCadetDispute = _mainStoryMission != null && _mainStoryMission.IsCadetChallenge;
        cadetHeaderObject.SetActive(isCadetDispute);
        cadetIconObject.SetActive(isCadetDispute);
        normalHeaderObject.SetActive(!isCadetDispute);

        if (_dispute != null)
        {
            // The UI stays locked until the dispute's Missions callback returns with the first and
            // resolution missions.
            UIMgr.Instance.IsUILocked = true;
            _dispute.Missions((firstMission, resolutionMission) =>
            {
                UIMgr.Instance.IsUILocked = false;
                _disputeFirstMission = firstMission;
                _disputeResolutionMission = resolutionMission;
                UpdateUIForDispute();
            });
        }
        else if (_history != null)
        {
            UpdateUIForHistory();
        }
        else if (_mainStoryMission != null)
        {
            UpdateUIForMainStoryMission();
        }
    }

    void UpdateUIForDispute()
    {
        BuildFactionList();

        storyQuestBg.SetActive(false);

        // The faction whose resolution_mission_id equals the resolution mission's id is the
        // victor, and a later match overwrites an earlier one; e.g. ids 11 and 12 with resolution
        // mission 12 pick the second faction.
        Faction completed = null;
        if (_disputeResolutionMission != null)
        {
            for (int i = 0; i < _dispute.factionDatas.Count; ++i)
            {
                var faction = _dispute.factionDatas[i];
                if (faction.resolution_mission_id == _disputeResolutionMission.id)
                {
                    completed = _dispute.factionDatas[i].Faction;
                }
            }
        }
        this.completionBg.SetActive(completed != null && _disputeResolutionMission != null);
        this.progressBg.SetActive(completed == null || _disputeResolutionMission == null);
        if (completed != null && _disputeResolutionMission != null)
        {
            UpdateFactionVictory(completed);
        }

        this.disputeTxt.text = _dispute.name;

        UpdateResolutionButtons();
        UpdateQuestDisplay();

        // Rewards are filled only for slots that have a matching faction; an extra panel slot
        // keeps its previous content.
        for (int i=0; i<factionRewards.Length; i++)
        {
            if (_dispute.factionDatas.Count > i)
            {
                factionRewards[i].Set(_dispute.factionDatas[i].reward, true);
            }
        }
    }
    
    void UpdateFactionVictory(Faction faction)
    {
        completionFactionImg.ImageRef = faction.icon;
        // The faction name is passed as the argument of the localized victory text.
        completionTxt.text = LanguageManager.Get("DisputeFactionVictory", faction.name);
    }

    void UpdateUIForHistory()
    {
        this.completionBg.SetActive(true);
        this.storyQuestBg.SetActive(false);
        this.progressBg.SetActive(false);
        // The winning faction is looked up on the character by the history's faction_id.
        var faction = Account.Instance.character.FindFactionById(_history.faction_id);
        UpdateFactionVictory(faction);

        this.disputeTxt.text = _history.name;

        // gather previous missions
        _missions = new Dictionary<int, Mission>();
        // Missions are fetched one at a time, and the timeline is built only once the dictionary
        // holds as many entries as there are ids; e.g. ids [5, 9] build it after the second
        // callback. With no ids, UpdateQuestDisplay is not called, and a repeated id overwrites
        // its entry, so Count counts distinct missions.
        for (int i = 0; i < _history.mission_ids.Length; ++i)
        {
            int missionId = _history.mission_ids[i];
            UIMgr.Instance.IsUILocked = true;
            Account.Instance.character.FindOrFetchMission(missionId, mission =>
            {
                UIMgr.Instance.IsUILocked = false;
                _missions[mission.id] = mission;
                if (_missions.Count == _history.mission_ids.Length)
                {
                    UpdateQuestDisplay();
                }
            });
        }
    }
    void UpdateUIForMainStoryMission()
    {
        this.completionBg.SetActive(false);
        this.storyQuestBg.SetActive(true);
        this.progressBg.SetActive(false);
        UIMgr.Instance.IsUILocked = true;
        // The fetched mission replaces the stored one, and the header, description and portrait
        // are read from it.
        Account.Instance.character.FindOrFetchMission(_mainStoryMission.id, mission =>
        {
            UIMgr.Instance.IsUILocked = false;
            this._mainStoryMission = mission;

            this.disputeTxt.text = _mainStoryMission.episode_title;
            this.storyQuestText.text = _mainStoryMission.description;
            this.storyQuestPortrait.ImageRef = _mainStoryMission.episode_portrait;

            UpdateQuestDisplay();
        });
    }

    void OpenOverview()
    {
        DisputeOverviewPopUp.Open(_dispute);
    }

    void BuildFactionList()
    {
        if (_dispute != null)
        {
            factionRoot.SetVisible(true);
            List<Dispute.FactionData> factions = _dispute.factionDatas;
            for (int i = 0; i < factionItems.Length; ++i)
            {
                if (i < factions.Count)
                {
                    var faction = factions[i];
                    factionItems[i].gameObject.SetActive(true);
                    DisputeFactionItem item = factionItems[i];

                    // Relies on _disputeFirstMission having been assigned; UpdateUIForDispute runs
                    // only inside the Missions callback after that assignment.
                    float factionOneProgress = this._disputeFirstMission.PercentComplete();
                    item.Set(_dispute, faction, 0, false);

                    // Progress is cut to an int for the button, e.g. 99.7 shows as 99; the last
                    // argument is true only when no resolution mission exists and the dispute has
                    // no quest.
                    resolveBtns[i].Set(faction.name, (int)factionOneProgress, _disputeResolutionMission == null && !_dispute.HasQuest());

                    item.btnFactionMission.gameObject.SetActive(factionOneProgress < 100f);
                    if (factionOneProgress >= 100f)
                    {
                        item.btnFactionMission.onClick.AddListener(() =>
                        {
                            OnSendShuttleClick(faction);
                        });
                    }
                }
                else
                {
                    factionItems[i].gameObject.SetActive(false);
                    resolveBtns[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            factionRoot.SetVisible(false);
        }
    }

    void UpdateResolutionButtons()
    {
        for (int i = 0; i < factionItems.Length; ++i)
        {
            if (i < _dispute.factionDatas.Count)
            {
                var faction = _dispute.factionDatas[i];
                // Each visible faction item is told whether its faction's CanResolve currently
                // holds.
                factionItems[i].AllowResolution(faction.CanResolve());
            }
        }
    }

    void UpdateQuestDisplay()
    {
        var param = new TimelineDisplay.Params();
        // For a dispute, the first mission is the main timeline mission and the resolution mission
        // is the extra one.
        if (_dispute != null)
        {
            param.dispute = _dispute;
            param.mission = _disputeFirstMission;
            param.extraMission = _disputeResolutionMission;
        }
        else if (_history != null)
        {
            // For a history, the first id is the main mission and the second, if present, is the
            // extra one; both must already be in _missions, which UpdateUIForHistory ensures by
            // waiting for every fetch.
            if (_history.mission_ids.Length >= 1)
            {
                param.mission = _missions[_history.mission_ids[0]];
            }
            if (_history.mission_ids.Length >= 2)
            {
                param.extraMission = _missions[_history.mission_ids[1]];
            }
        }
        else if (_mainStoryMission != null)
        {
            param.mission = _mainStoryMission;
            // The expedition timer is set for every main-story mission, and expedition content is
            // added to the params only when the mission is an expedition.
            expeditionTimer.Set(_mainStoryMission);
            if (_mainStoryMission.IsExpedition)
            {
                param.expedition = _mainStoryMission.FindEventContentStrict<GameEvent.ExpeditionContent>();
            }
        }
        tl.Set(param);
    }

    void ScrollToQuest(int focusQuestId)
    {
        tl.ScrollToQuest(focusQuestId);
    }

    void OnResolveClick(int index)
    {
        var factionData = _dispute.factionDatas[index];

        // While the dispute still has a quest, resolving only shows an informational popup and no
        // mission is accepted.
        if (_dispute.HasQuest())
        {
            ConfirmationPopupPanel.Build()
                .Title(LanguageManager.Get("DisputeResolveIncomplete"))
                .Message(LanguageManager.Get("DisputeResolveIncompleteMsg"))
                .UseBigConfirm(true)
                .Show();
        }
        else
        {
            if (_skipConfirmOnResolve)
            {
                AcceptMission(factionData.resolution_mission_id);
                // The flag is reset after the accept, so it skips only one confirmation.
                _skipConfirmOnResolve = false;
            }

            else
            {
                
                ConfirmationPopupPanel.Build()
                    .Title(LanguageManager.Get("DisputeResolveConfirm"))
                    .Message(LanguageManager.Get("DisputeResolveConfirmMsg"))
                    .OnConfirm(() =>
                    {
                        AcceptMission(factionData.resolution_mission_id);
                    })
                    .Show();
            }
        }
    }

    void OnEndExpeditionAttemptClick()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("ExpeditionEndAttemptTitle")
            .TMessage("ExpeditionEndAttemptBody")
            .OnConfirm(EndExpeditionAttempt)
            .Show();
    }

    void EndExpeditionAttempt()
    {
        // Ends the expedition attempt with a speed-up request built from the event's instance id
        // and opened phase; on success it unlocks the UI, opens ExpeditionPanel and closes this
        // panel, and errors go to ErrorPanel.DoStandardErrorUnlockUI.
        if (_mainStoryMission == null || !_mainStoryMission.IsExpedition)
        {
            Debug.Assert(false, "How can the Close Expedition button be active if no expedition?");
            return;
        }
        GameEvent.ExpeditionContent expedition = _mainStoryMission.FindEventContentStrict<GameEvent.ExpeditionContent>();

        GameEvent evt = Account.Instance.character.FindEvent(_mainStoryMission.event_id);

        UIMgr.Instance.IsUILocked = true;
        EventMessages.SpeedupExpeditionAttempt(evt.instance_id, evt.opened_phase, (response) =>
        {
            UIMgr.Instance.IsUILocked = false;
            ExpeditionPanel.Open(expedition, evt);
            this.Close();
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void OnSendShuttleClick(Dispute.FactionData factionData)
    {
        // The player's level is compared with the unlock level for shuttle adventures; e.g. an
        // unlock level of 10 and a level of 8 show an error whose body is formatted with 10.
        int UnlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
        if (Account.Instance.character.level >= UnlockLevel)
        {
            ShuttleBayPanel.OpenToFaction(factionData.id);
        }
        else
        {
            string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
            string text = LanguageManager.instance.GetValue("ShuttleAdventuresOpenError");
            string body = string.Format(text, UnlockLevel);
            ErrorPanel.DoStandardError(title, body);
        }
    }

    void AcceptMission(int missionId)
    {
        // The dispute id is read before Close, so the request does not depend on _dispute, which
        // OnExit sets to null; the sector map is also closed before the request is sent.
        int disputeId = _dispute.id;
        Close();
        SectorMapPanel.instance.open = false;
        DisputeMessages.StartResolution(disputeId, missionId, response =>
        {
            // The mission is opened only after the server confirms the resolution has started.
            OpenMission(missionId);
        }, ErrorPanel.DoStandardError);
    }

    void OpenMission(int missionId)
    {
        // Find the initial quest
        Mission mission = Account.Instance.character.GetMissionById(missionId);
        // Travels to the mission's current quest without a confirmation, and does nothing if it
        // has none.
        if (mission.current_quest != null)
        {
            mission.current_quest.TravelAndResumeNoConfirm();
        }
    }
    #endregion
}

/// <summary>
/// Craft context for crew quarters: when resumed it first restores its equip context, then starts
/// crafting with itself on the open CrewDetailsPanel's equip item panel.
/// </summary>
public class CrewQuartersCraftPanelContext : CraftPanelContext
{
    public EquipPanelContext equipPanelContext;

    public override void Resume()
    {
        equipPanelContext.Resume();
        var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        panel.equipItemPanel.DoCraftWithContext(this);
    }
}
