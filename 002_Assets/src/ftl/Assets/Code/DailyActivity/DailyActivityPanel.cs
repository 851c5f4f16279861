/*
 * Shows the daily mission list or the achievement list, chosen by two tabs, and keeps the daily
 * list's reset countdown and monthly card entry live. On entry it sets the HUD top bar and
 * subscribes to entitlement and daily reward events. If the reset time has already passed, it asks
 * the server for new missions with the UI locked; otherwise it draws at once. Each populate call
 * rebuilds _activityPrefabs, sorts it with CompareForSorting and reparents the items under
 * activitiesRoot. The daily tab runs a per-second timer and coroutines, which the achievement tab
 * and OnExit stop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;
using GameNotification = TalreRia.Notification;

public class DailyActivityPanel : UIPanel
{
    public Button closeButton;
    public RectTransform activitiesRoot;
    public DailyActivityPrefab activityItemPrefab;
    public TextMeshProUGUI refreshMissionsTimerLabel;
    public CanvasGroup emptyListGroup;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }
    /// <summary>
    /// Keeps MonthlyCardTimeCoroutine looping; UpdateMonthlyCardClaim sets it true while a claim
    /// window is open and false once it closes.
    /// </summary>
    private bool updateMCTimes = false;

    /// <summary>
    /// The items currently shown; OnExit clears it, and the monthly card update methods scan it for
    /// card entries.
    /// </summary>
    List<DailyActivityPrefab> _activityPrefabs;

    public Toggle tabDaily;
    public Toggle tabAchievement;

    /// <summary>
    /// Kept so a running coroutine can be stopped before a new one starts or when the panel closes.
    /// </summary>
    Coroutine _dailyRewardsDataRefreshCoroutine;
    Coroutine _monthlyCardTimeCoroutine;

    protected override void OnEnter()
    {
        base.OnEnter();

        closeButton.onClick.AddListener(Close);
        var hud = UIMgr.Instance.FindPanel<HUD>();

        hud.topHudBar.showPlayerInfo = false;
        hud.topHudBar.showMerits = true;
        hud.topHudBar.UpdateVisibility();
        emptyListGroup.SetVisible( false );

        Account.Instance.entitlements.OnEntitlementsUpdated += this.RedrawMonthlyCardPrefabs;
        Account.Instance.character.DailyRewardsStateChanged += this.PopulateDailyActivities;
        Account.Instance.character.DailyActivitiesRefreshed += this.PopulateDailyActivities;

        // When the reset time has passed the list is cleared and a server refresh is requested;
        // when it has not, the UI lock is cleared and the list is drawn from the character's
        // cached activities.
        if (Account.Instance.character.nextDailyActivityReset.IsComplete)
        {
            activitiesRoot.ClearChildren();
            RefreshMissions();
        }
        else
        {
            UIMgr.Instance.IsUILocked = false;
            PopulateDailyActivities();
        }
        
        // Toggles also fire with false when deselected, so the bool overloads only repopulate for
        // the tab being turned on.
        tabDaily.onValueChanged.AddListener(PopulateDailyActivities);
        tabAchievement.onValueChanged.AddListener(PopulateAchievements);

    }

    protected override void OnExit()
    {
        base.OnExit();

        closeButton.onClick.RemoveAllListeners();
        var hud = UIMgr.Instance.FindPanel<HUD>();

        hud.topHudBar.showPlayerInfo = true;
        hud.topHudBar.showMerits = false;
        hud.topHudBar.UpdateVisibility();

        activitiesRoot.ClearChildren();
        _activityPrefabs.Clear();

        Account.Instance.entitlements.OnEntitlementsUpdated -= this.RedrawMonthlyCardPrefabs;
        Account.Instance.character.DailyRewardsStateChanged -= this.PopulateDailyActivities;
        Account.Instance.character.DailyActivitiesRefreshed -= this.PopulateDailyActivities;
        CancelDailyRewardDataRefreshCoroutine();
        CancelMonthlyCardTimeCoroutine();

        if (GameNotification.instance != null)
        {
            GameNotification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
        }

        tabDaily.onValueChanged.RemoveAllListeners();
        tabAchievement.onValueChanged.RemoveAllListeners();
        // Tab listeners are removed first, so turning the daily tab back on here starts the next
        // visit on that tab without rebuilding the list.
        tabDaily.isOn = true;
    }

    void UpdateRefreshTimerWithDataRefresh()
    {
        UpdateRefreshTimer();
    }

    /// <summary>
    /// The label always shows the time left; only the per-second tick passes true, so once the
    /// reset time is reached it unsubscribes itself, which makes the refresh request fire once.
    /// </summary>
    void UpdateRefreshTimer( bool withDataRefresh = true )
    {
        var ts = Account.Instance.character.nextDailyActivityReset;
        refreshMissionsTimerLabel.text = ts.FormatSecondsFromNow();

        if ( withDataRefresh && ts.IsComplete)
        {
            GameNotification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
            RefreshMissions();
        }
    }

    void EnableTimerObject()
    {
        refreshMissionsTimerLabel.gameObject.transform.parent.gameObject.SetActive( true );
    }

    void EnableTimerUpdate()
    {
        // Removing before adding keeps the handler registered exactly once, however many times the
        // daily tab is repopulated.
        GameNotification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
        GameNotification.instance.EverySecond += UpdateRefreshTimerWithDataRefresh;
    }

    void DisableTimerObject()
    {
		refreshMissionsTimerLabel.gameObject.transform.parent.gameObject.SetActive( false );
	}       

	void DisableTimerUpdate()
	{
		GameNotification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
	}

	void CancelMonthlyCardTimeCoroutine()
    {
        if (_monthlyCardTimeCoroutine != null)
        {
            StopCoroutine(_monthlyCardTimeCoroutine);
            _monthlyCardTimeCoroutine = null;
        }
    }
    void CancelDailyRewardDataRefreshCoroutine()
    {
        if (_dailyRewardsDataRefreshCoroutine != null)
        {
            StopCoroutine(_dailyRewardsDataRefreshCoroutine);
            _dailyRewardsDataRefreshCoroutine = null;
        }
    }

    /// <summary>
    /// Orders by SortOrder descending, then weight descending, then id ascending; for example
    /// SortOrder 2 beats 1, and at equal SortOrder a weight of 5 comes before 3.
    /// </summary>
    static int CompareForSorting(DailyActivityPrefab p1, DailyActivityPrefab p2)
    {
        if (p1.SortOrder > p2.SortOrder)
        {
            return -1;
        }

        if (p2.SortOrder > p1.SortOrder)
        {
            return 1;
        }

        if (p1.activityData.weight != p2.activityData.weight)
        {
            return p1.activityData.weight > p2.activityData.weight ? -1 : 1;
        }

        return p1.activityData.id.CompareTo(p2.activityData.id);
    }

    void PopulateAchievements( bool selected )
    {
        if ( selected )
        {
            PopulateAchievements();
        }
    }

    /// <summary>
    /// Stops every daily-only timer and coroutine first, so nothing from the daily tab keeps
    /// running or rewriting the list while achievements are shown.
    /// </summary>
    void PopulateAchievements()
    {
        CancelDailyRewardDataRefreshCoroutine();
        CancelMonthlyCardTimeCoroutine();
        DisableTimerUpdate();
        DisableTimerObject();

        _activityPrefabs = new List<DailyActivityPrefab>();
        var activities = Account.Instance.character.dailyActivities;
        for ( int i = 0; i < activities.Count; i++ )
        {
            if ( !activities[i].Showable() || !activities[i].IsAchievement() )
                continue;

            var activityItem = Instantiate( activityItemPrefab );

            _activityPrefabs.Add( activityItem );
            var activity = activities[i];

            activityItem.Set( activity );
        }

        _activityPrefabs.Sort( CompareForSorting );
        activitiesRoot.ClearChildren();

        if ( _activityPrefabs.Count > 0 )
        {
            emptyListGroup.SetVisible( false );
            foreach ( var c in _activityPrefabs )
            {
                c.transform.SetParent( activitiesRoot, false );
            }
        }
        else
        {
            emptyListGroup.SetVisible( true );
        }
    }

    private void PopulateDailyActivities( bool selected )
    {
        if (selected)
            PopulateDailyActivities();
    }

    void PopulateDailyActivities()
    {
        CancelDailyRewardDataRefreshCoroutine();
        EnableTimerObject();
        // Passing false only redraws the label, so repopulating after a refresh cannot request
        // another refresh from here.
        UpdateRefreshTimer( false );
        EnableTimerUpdate();
        _activityPrefabs = new List<DailyActivityPrefab>();

        // Load MC
        DailyActivityPrefab mcItem = this.CreateMonthlyCardPrefab(MonthlyOffer.Currency);
        if (mcItem != null) _activityPrefabs.Add(mcItem);

        var activities = Account.Instance.character.dailyActivities;
        for (int i = 0; i < activities.Count; i++)
        {
            if (!activities[i].Showable() || !activities[i].IsDaily())
                continue;

            var activityItem = Instantiate(activityItemPrefab);
            
            _activityPrefabs.Add(activityItem);
            var activity = activities[i];

            activityItem.Set(activity);

            // A daily reward entry schedules a reward data update when its next reward becomes
            // due; with zero or fewer seconds left the item is still shown, only the coroutine is
            // skipped.
            if (activity.category == DailyActivity.Category.daily_rewards)
            {
                int ts = (int)Account.Instance.character.dailyRewardsState.timeUntilNextReward.SecondsFromNow;
                if (ts <= 0) continue;

                _dailyRewardsDataRefreshCoroutine = this.StartCoroutine( RefreshDailyRewardsAfterInterval(ts) );
            }
        }
        
        _activityPrefabs.Sort(CompareForSorting);
        activitiesRoot.ClearChildren();

        if (_activityPrefabs.Count > 0)
        {
            emptyListGroup.SetVisible(false);
            foreach (var c in _activityPrefabs)
            {
                c.transform.SetParent(activitiesRoot, false);
            }
        }
        else
        {
            emptyListGroup.SetVisible(true);
        }
    }

    /// <summary>
    /// Returns null if instantiation or setup gives no activity data; a collect card also gets its
    /// claim text and restarts the per-second update loop.
    /// </summary>
    DailyActivityPrefab CreateMonthlyCardPrefab(MonthlyOffer offer)
    {
        var prefab = Instantiate(activityItemPrefab);
        if (prefab == null) return prefab;

        // Setup prefab
        prefab.SetupAsMonthlyCard( offer );
        if (prefab.activityData == null) return null;

        if (prefab.activityData.category == offer.category_collect)
        {
            this.UpdateMonthlyCardClaim(prefab, offer);
            // Setup Monthly card coroutine
            CancelMonthlyCardTimeCoroutine();
            // UpdateMonthlyCardClaim runs first because it sets updateMCTimes; the coroutine
            // checks that flag before its first wait and ends at once when it is false.
            _monthlyCardTimeCoroutine = StartCoroutine( MonthlyCardTimeCoroutine() );
        }

        return prefab;
    }

    void UpdateMonthlyCardClaim(DailyActivityPrefab activityItem, MonthlyOffer offer)
    {
        // Without an owned entitlement the item's timer text is left as it was.
        Entitlements.Entitlement ent = Account.Instance.entitlements.FindOwnedDetailed(offer.ent_collect);
        if (ent == null) return;

        string timerText = LanguageManager.instance.GetValue(offer.available_str) + " {0}";
        // The label reads "available" text plus the countdown, or "next claim" text when the
        // entitlement state is "claimed".
        if (ent.state == "claimed") timerText = LanguageManager.instance.GetValue(offer.nextClaim_str) + " {0}";
        string reward = string.Format(timerText, ent.cwinTimeTillClose.FormatSecondsFromNow());

        // Once the claim window has closed, the button is hidden, the per-second loop is allowed
        // to stop, and entitlements are refreshed after a short delay.
        if (ent.cwinTimeTillClose.IsComplete)
        {
            activityItem.actionBtn.gameObject.SetActive(false);
            updateMCTimes = false;
            activityItem.description.text = LanguageManager.instance.GetValue(offer.title_str);
            reward = LanguageManager.instance.GetValue(offer.refresh_str);

            // Refresh entitlements
            StartCoroutine( this.MonthlyCardRefresh() );
        } else
        {
            updateMCTimes = true;
        }
        activityItem.timerText.text = reward;
    }

    /// <summary>
    /// Called each second by the coroutine; renewal cards are included here, while
    /// RedrawMonthlyCardPrefabs handles collect and purchase cards.
    /// </summary>
    void UpdateMonthlyCardRewardTime()
    {
        if (updateMCTimes)
        {
            for (int i = 0; i < _activityPrefabs.Count; i++)
            {
                DailyActivityPrefab dap = _activityPrefabs [i];
                if (dap.activityData.category == DailyActivity.Category.monthly_card_daily_collect || dap.activityData.category == DailyActivity.Category.monthly_card_daily_renewal)
                {
                    UpdateMonthlyCardClaim (dap, MonthlyOffer.Currency);
                }
            }
        }
    }

    /// <summary>
    /// Runs on entitlement updates and sets up collect and purchase cards again; a collect card
    /// also restarts the timer loop.
    /// </summary>
    void RedrawMonthlyCardPrefabs()
    {
        for (int i = 0; i < _activityPrefabs.Count; i++)
        {
            DailyActivityPrefab dap = _activityPrefabs [i];
            if (dap.activityData.category == DailyActivity.Category.monthly_card_daily_collect || dap.activityData.category == DailyActivity.Category.purchase_monthly_card)
            {
                dap.SetupAsMonthlyCard(MonthlyOffer.Currency);

                // Specific to Collect card
                if (dap.activityData.category == DailyActivity.Category.monthly_card_daily_collect)
                {
                    UpdateMonthlyCardClaim(dap, MonthlyOffer.Currency);
                    // Setup Monthly card coroutine
                    CancelMonthlyCardTimeCoroutine();
                    _monthlyCardTimeCoroutine = StartCoroutine( MonthlyCardTimeCoroutine() );
                }
            }
        }
    }

    /// <summary>
    /// Waits first, then updates, so the loop runs about once a second until updateMCTimes is
    /// false.
    /// </summary>
    protected IEnumerator MonthlyCardTimeCoroutine()
    {
        while(updateMCTimes)
        {
            yield return Yielders.Seconds(1f);
            UpdateMonthlyCardRewardTime();
        }
    }

    /// <summary>
    /// Waits two seconds before asking for fresh entitlements.
    /// </summary>
    protected IEnumerator MonthlyCardRefresh()
    {
        yield return Yielders.Seconds(2f);
        EntitlementMessages.RefreshEntitlements();
    }

    /// <summary>
    /// The success callback does nothing; any new reward data reaches the panel through the
    /// DailyRewardsStateChanged subscription.
    /// </summary>
    protected IEnumerator RefreshDailyRewardsAfterInterval(int seconds)
    {
        yield return new WaitForSeconds(seconds);

        DailyRewardsMessages.UpdateAll( r =>{}, ErrorPanel.DoStandardError );
    }

    /// <summary>
    /// Locks the UI during the request and unlocks it on success; errors go through the unlocking
    /// error handler.
    /// </summary>
    void RefreshMissions()
    {
        UIMgr.Instance.IsUILocked = true;

        DailyActivityMessages.Refresh(
            r =>
            {
                UIMgr.Instance.IsUILocked = false;
            },
            ErrorPanel.DoStandardErrorUnlockUI );
    }
}
