/*
 * Shows a fullscreen hub for a running event: a main screen of modules with threshold reward
 * progress, plus leaderboard and rewards sub-pages swapped in place. Open and the closure returned
 * by Resumer both call SetEvent and then Open, so OnEnter always has an event. OnEnter redirects
 * to the resolution panel once the event has ended; otherwise it sets up every module and the
 * progress bar and shows the main page. The three Open*Page methods keep one view visible and keep
 * the shared header in sync, and OnExit cleans up the modules, pages and header.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EventsPanel : UIPanel
{
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    #region Publics
    [Header("Main Event Screen")] 
    public GameObject mainEventScreen;

    public RectTransform moduleRoot;
    public Button leaderboardsBtn;
    public Button allRewardsBtn;
    public Button continueEventBtn;

    [Header("Threshold Rewards")] 
    public EventThresholdRewardsProgress thresholdProgress;

    [Header("Pages")]
    public EventLeaderboardPage leaderboardPage;

    public EventRewardsPage rewardsPage;

    [Header("Modules?")]
    public EventModule[] modules;
    #endregion
    private GameEvent gameEvent;

    private EventsPanelHeader _header;

    public static void Open(GameEvent gameEvent)
    {
        UIMgr.Instance.EnsurePanel<EventsPanel>(panel =>
        {
            panel.SetEvent(gameEvent);
            panel.Open();
        });
    }

    public override Action Resumer()
    {
        // Copying the event into a local makes the closure reopen the event that was current when
        // Resumer was called, even if the field changes later.
        var ge = gameEvent;
        return () =>
        {
            SetEvent(ge);
            Open();
        };
    }

    void Start()
    {
        _header = GetComponent<EventsPanelHeader>();

        _header.btnClose.onClick.AddListener(Close);
        _header.backBtn.onClick.AddListener(OpenMainEventsPage);
        allRewardsBtn.onClick.AddListener(OpenRewardsPage);
        continueEventBtn.onClick.AddListener(OnContinueEvent);
        leaderboardsBtn.onClick.AddListener(OpenRankingPage);
    }

    public void SetEvent(GameEvent gameEvent)
    {
        _header.Set(gameEvent);
        this.gameEvent = gameEvent;
    }

    protected override void OnEnter()
    {
        // The event may already be past its end; close this page and show the resolution instead
        if (gameEvent.NextEnd.IsComplete)
        {
            Close();
            EventResolutionPanel.Open(gameEvent);
            // Returning here skips module setup, so no module is set up for an ended event.
            return;
        }

        _header.OverrideTitle(null);

        if (moduleRoot != null)
        {
            // The module root's anchored position is reset to zero so a re-entry does not keep the
            // previous offset.
            moduleRoot.anchoredPosition = Vector2.zero;
        }

        // Each module gets SetUp here and is matched by a Cleanup call in OnExit.
        foreach (var module in modules)
        {
            module.SetUp(gameEvent);
        }

        OpenMainEventsPage();

        // The progress bar gets this panel and the event here; OnExit passes nulls to release
        // them.
        thresholdProgress.Set(this, gameEvent);

        if (Account.Instance.IsSquadLeader())
        {
            // The victory point refresh is sent only for a squad leader, with no success callback;
            // errors go to the standard error panel.
            EventMessages.RefreshVictoryPoints(gameEvent.instance_id, null, ErrorPanel.DoStandardError);
        }

    }

    protected override void OnExit()
    {
        thresholdProgress.Set(null, null);

        foreach (var module in modules)
        {
            module.Cleanup();
        }

        leaderboardPage.Cleanup();
        rewardsPage.Cleanup();
        _header.Cleanup();
    }

    /// <summary>
    /// The leaderboard and rewards pages are opened one at a time, each closing the other and
    /// hiding the main screen.
    /// </summary>
    private void OpenRankingPage()
    {
        _header.OverrideTitle("EventLeaderboard");
        leaderboardPage.Open(gameEvent);
        rewardsPage.Close();
        mainEventScreen.SetActive(false);
        _header.ToggleBackButton(true);
        _header.ToggleIcon(false);
    }

    private void OpenRewardsPage()
    {
        _header.OverrideTitle("EventRewards");
        rewardsPage.Open(gameEvent);
        leaderboardPage.Close();
        mainEventScreen.SetActive(false);
        _header.ToggleBackButton(true);
        _header.ToggleIcon(false);
    }

    private void OpenMainEventsPage()
    {
        _header.OverrideTitle(null);
        leaderboardPage.Close();
        rewardsPage.Close();
        mainEventScreen.SetActive(true);
        _header.ToggleBackButton(false);
        _header.ToggleIcon(true);
    }

    /// <summary>
    /// If the event quest is an unfinished narrative quest, the panel closes and the narrative
    /// plays first, then the content opens from its callback; otherwise (no quest, another quest
    /// type, or completed) the content opens directly and this panel stays open.
    /// </summary>
    private void OnContinueEvent()
    {
        var quest = gameEvent.quest as Quest.NarrativeQuest;
        if (quest != null && quest.status != Quest.Status.Completed)
        {
            Close();
            MissionResponsePanel.ShowNarrative(quest, () =>
            {
                gameEvent.OpenContentUI();
            });
        }
        else
        {
            gameEvent.OpenContentUI();
        }

    }
}
