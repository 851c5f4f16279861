/*
 * Runs the fleet activities tab: it loads the activity list from the server, claims milestone
 * rewards one at a time or all at once, and shows a contributions leaderboard on a second tab. It
 * also shows two countdowns: one to the daily activity reset and one for a wait period after
 * joining a fleet. SetupActivities is the entry point. It wires the tab toggles, fetches the list
 * and subscribes per-second timer handlers to Notification.instance.EverySecond, which TearDown
 * removes again. Claimed rewards go into a queue that is shown one popup after another, and the
 * list reloads once the queue is empty. Requests lock the UI, and their callbacks or
 * ErrorPanel.DoStandardErrorUnlockUI release it.
 */
using System;
using System.Collections.Generic;
using Text = TMPro.TextMeshProUGUI;


using UnityEngine;
using UnityEngine.UI;

using TalreRia;

public class FleetActivitiesModule : MonoBehaviour
{
    [Header("Missions")]
    public RectTransform fleetActivityRoot;
    public RectTransform activityTabContents;
    public FleetHubActivitiesPrefab fleetActivityPrefab;

    public CanvasGroup rewardsInfoPopup;
    public Button rewardsCloseBtn;

    public Button claimAllBtn;
    public NotificationIcon claimsCountNotification;

    public Text dailyTimerTxt;

    public WebSprite currencyImg1;
    public WebSprite currencyImg2;
    public WebSprite currencyImg3;
    public Text goal_1;
    public Text goal_2;
    public Text goal_3;

    public CanvasGroup claimedTxt1;
    public CanvasGroup claimedTxt2;
    public CanvasGroup claimedTxt3;
    public Text rewardTxt1;
    public Text rewardTxt2;
    public Text rewardTxt3;
    public Text rewardAmtTxt1;
    public Text rewardAmtTxt2;
    public Text rewardAmtTxt3;

    public ItemDisplay rewardDisplay;

    public Image threshold1Background;
    public Image threshold2Background;
    public Image threshold3Background;

    [Header("Leaderboard")]
    public FleetHubActivitiesMemberPrefab memberListPrefab;

    public Toggle activityTab;
    public Toggle leaderboardTab;
    public RectTransform activityContributionRoot;
    public RectTransform leaderboardTabContents;

    /// <summary>
    /// Queue of rewards still to show; DisplayReward takes from the front until it is empty.
    /// </summary>
    private List<Reward> _loot;

    [Header("Misc")]
    public GameObject waitPeriodContainer;
    public Text waitPeriodTimerTxt;
    /// <summary>
    /// Cached unlock time from CalculateUnlockDateTime; it stays set until TearDown clears it, so a
    /// later change to join time or config is not seen before then.
    /// </summary>
    private DateTime? unlockTime;

    public void SetupActivities()
    {
        claimsCountNotification.SetCount(0);

        // Passing false only updates the countdown text; true could start a data reload if the
        // reset time had already passed.
        UpdateRefreshTimer(false);

		// Listeners are removed before isOn is set, so this assignment fires no handler and only
		// GetActivities loads data; it also stops handlers from piling up when SetupActivities
		// runs again.
		activityTab.onValueChanged.RemoveAllListeners();
		leaderboardTab.onValueChanged.RemoveAllListeners();

		activityTab.isOn = true;
        activityTabContents.gameObject.SetActive(true);
        leaderboardTabContents.gameObject.SetActive(false);
        activityTab.onValueChanged.AddListener(ActivitiesTabClicked);
        leaderboardTab.onValueChanged.RemoveAllListeners();
        leaderboardTab.onValueChanged.AddListener(ContributionsTabClicked);

        GetActivities();

        var isActivitiesTimeLocked = IsTimeLocked();
        waitPeriodContainer.SetActive(isActivitiesTimeLocked);

        // UpdateWaitPeriodTimer unsubscribes itself once the unlock time is reached, and TearDown
        // removes it too.
        if (isActivitiesTimeLocked)
        {
            UpdateWaitPeriodTimer();
            Notification.instance.EverySecond += UpdateWaitPeriodTimer;
        }
    }

	private void ActivitiesTabClicked(bool isOn)
    {
		if (isOn)
        {
			activityTabContents.gameObject.SetActive(true);
			leaderboardTabContents.gameObject.SetActive(false);
            RefreshActivities();
		}
	}

    private void ContributionsTabClicked(bool isOn)
    {
		if (isOn)
        {
			activityTabContents.gameObject.SetActive(false);
			leaderboardTabContents.gameObject.SetActive(true);
            RefreshContributions();
		}
	}

	/// <summary>
	/// Unlike RefreshActivities, this does not lock the UI, so the callback is told not to unlock
	/// it either.
	/// </summary>
	void GetActivities()
    {
        fleetActivityRoot.ClearChildren();
        // The claim-all button stays disabled until SomethingClaimable is called.
        claimAllBtn.interactable = false;
		RefreshActivitiesListFromServer();
	}

	public void RefreshActivities()
	{
        fleetActivityRoot.ClearChildren();
        claimAllBtn.interactable = false;
		UIMgr.Instance.IsUILocked = true;
		RefreshActivitiesListFromServer(true);
	}

	/// <summary>
	/// The callback reads the list from the account's character data, and then reads the same
	/// response again as reward loot.
	/// </summary>
	void RefreshActivitiesListFromServer(bool unlockUI = false)
	{
		FleetMessages.RefreshActivities(
			response =>
			{
				if (unlockUI)
				{
					UIMgr.Instance.IsUILocked = false;
				}

				List<FleetActivity> activities = Account.Instance.character.fleetActivities;

                int claimableCount = 0;

				if (activities != null)
				{
					for (int i = 0; i < activities.Count; ++i)
					{
						FleetActivity activity = activities[i];
                        // The badge shows the total across activities, e.g. activities with 2 and
                        // 1 available claims give a badge of 3.
                        claimableCount += activity.claimsAvailableCount;

						var clone = Instantiate(fleetActivityPrefab);
						// i is the index into fleetActivities that ClaimReward and ViewRewards
						// expect.
						clone.Set(activity, i, this);

						clone.transform.SetParent(fleetActivityRoot);
						clone.transform.Reset();
                    }
                }

                claimsCountNotification.SetCount(claimableCount);


				// Removing before adding keeps exactly one subscription from this class across
				// repeated refreshes.
				Notification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
				Notification.instance.EverySecond += UpdateRefreshTimerWithDataRefresh;

				Rewards.EphemeralResponse serverLoot = new Rewards.EphemeralResponse();
				response.DeserializeInto(serverLoot);

				if (serverLoot.HasRewards())
				{
					_loot = CombineLoot(serverLoot.rewards.loot);
					DisplayReward();
				}
			},
			ErrorPanel.DoStandardErrorUnlockUI
		);
	}

	public void RefreshContributions()
	{
		UIMgr.Instance.IsUILocked = true;
		activityContributionRoot.ClearChildren();

		FleetMessages.ActivityContributions(
			response =>
			{
				UIMgr.Instance.IsUILocked = false;

				FleetActivityContributionsResponse data = new FleetActivityContributionsResponse();
				response.DeserializeInto(data);

                // Ranks shown are 1-based, in the order the server returned them.
                for (int i = 0; i < data.contributions.Count; ++i)
				{
                    FleetActivityContribution contribution = data.contributions[i];

					var clone = Instantiate(memberListPrefab);
					clone.Set(i + 1, contribution);

					clone.transform.SetParent(activityContributionRoot);
					clone.transform.Reset();
                }
			},
			ErrorPanel.DoStandardErrorUnlockUI
		);
	}

	public void ClaimAllRewards() {
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.ClaimAllActivities(
			response =>
			{
				UIMgr.Instance.IsUILocked = false;

				Rewards.EphemeralResponse serverLoot = new Rewards.EphemeralResponse();
				response.DeserializeInto(serverLoot);

				if (serverLoot.HasRewards())
				{
					_loot = CombineLoot(serverLoot.rewards.loot);
					DisplayReward();
				}

                // The badge is recomputed when the reward chain ends in RefreshActivities; that
                // happens only if rewards came back.
                claimsCountNotification.SetCount(0);
            },
			ErrorPanel.DoStandardErrorUnlockUI
		);
	}

    /// <summary>
    /// Looks up the activity by list index and claims it. Unlike ClaimAllRewards, the loot is
    /// queued as received, without CombineLoot.
    /// </summary>
    public void ClaimReward(int listIndex)
    {
        List<FleetActivity> activities = Account.Instance.character.fleetActivities;

        if (activities != null && activities.Count > listIndex)
        {
            FleetActivity activity = activities[listIndex];

            UIMgr.Instance.IsUILocked = true;
            FleetMessages.ClaimActivity(activity.id,
			    response =>
			    {
				    UIMgr.Instance.IsUILocked = false;

                    Rewards.EphemeralResponse serverLoot = new Rewards.EphemeralResponse();
				    response.DeserializeInto(serverLoot);

				    if (serverLoot.HasRewards())
				    {
					    _loot = serverLoot.rewards.loot;
					    DisplayReward();
				    }
			    },
			    ErrorPanel.DoStandardErrorUnlockUI
		    );
        }
    }

    /// <summary>
    /// Fills the three fixed popup slots from the first three milestones. Milestones beyond three
    /// are not shown, and slots past the milestone count are left as they were.
    /// </summary>
    public void ViewRewards(int listIndex)
    {
        List<FleetActivity> activities = Account.Instance.character.fleetActivities;

        if (activities != null && activities.Count > listIndex)
        {
            FleetActivity activity = activities[listIndex];
            int num = activity.milestones.Count;

            if (num >= 1)
            {
                SetReward(activity.milestones[0], goal_1, currencyImg1, rewardTxt1, rewardAmtTxt1, claimedTxt1);
            }
            if (num >= 2)
            {
                SetReward(activity.milestones[1], goal_2, currencyImg2, rewardTxt2, rewardAmtTxt2, claimedTxt2);
            }
            if (num >= 3)
            {
                SetReward(activity.milestones[2], goal_3, currencyImg3, rewardTxt3, rewardAmtTxt3, claimedTxt3);
            }

            // CloseRewards removes all listeners, so the listener added on each open does not pile
            // up.
            rewardsCloseBtn.onClick.AddListener(CloseRewards);
            rewardsInfoPopup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only the first reward of a milestone is shown; the claimed label is shown or hidden through
    /// its alpha rather than by deactivating it.
    /// </summary>
    void SetReward(FleetActivityMilestone milestone, Text goal, WebSprite rewardImg, Text rewardTxt, Text rewardAmtTxt, CanvasGroup claimedTxt)
    {
        rewardImg.ImageRef = milestone.rewards[0].icon;
        rewardTxt.text = milestone.rewards[0].name;
        rewardAmtTxt.text = milestone.rewards[0].quantity.ToString();

        if (milestone.claimed == true)
        {
            claimedTxt.alpha = 1;
        }
        else
        {
            claimedTxt.alpha = 0;
        }
        goal.text = milestone.goal.ToString();
    }

    void CloseRewards()
    {
        rewardsCloseBtn.onClick.RemoveAllListeners();
        rewardsInfoPopup.gameObject.SetActive(false);
    }

	/// <summary>
	/// Reward.FlattenAndSort returns the rewards to show and fills summedRewards. Where a reward
	/// has an entry there, its quantity is overwritten with that total, e.g. an entry of 150 sets
	/// that reward's quantity to 150; otherwise its own quantity stays.
	/// </summary>
	private List<Reward> CombineLoot(List<Reward> loot)
	{
		Dictionary<Reward, int> summedRewards = new Dictionary<Reward, int>();
		Reward[] allRewards = Reward.FlattenAndSort(loot.ToArray(), ref summedRewards);
		for(int j = 0; j < allRewards.Length; ++j) {
			int amount;
			if(!summedRewards.TryGetValue(allRewards[j], out amount)) {
				amount = allRewards[j].quantity;
			}
			allRewards[j].quantity = amount;
		}
		
		List<Reward> combinedLoot = new List<Reward>();
		combinedLoot.AddRange(allRewards);

		return combinedLoot;
	}

	/// <summary>
	/// Shows the next queued reward and hooks NextReward to the popup's completion, so rewards play
	/// in sequence. When the queue is empty, it reloads the activity list instead, so every reward
	/// chain ends with a refresh.
	/// </summary>
	private void DisplayReward()
	{
		if(_loot != null && _loot.Count > 0)
		{
			Reward lootItem = _loot[0];
			_loot.RemoveAt(0);
			
			SpecialRewardPopup infoBox = SpecialRewardPopup.Get();
			
			infoBox.PopupAnimationsComplete += NextReward;
			
			Vector3 pos = new Vector3(0, 0, 0);
			Vector3 rot = new Vector3(0, 0, 0);
			float scale = 2f;
			
			infoBox.ShowReward(lootItem, pos, rot, scale, "FleetActivityReward", false);
		}
		else
		{
            RefreshActivities();
		}
	}
	
	/// <summary>
	/// Unhooks itself before showing the next reward, so each finished popup advances the queue
	/// only once.
	/// </summary>
	private void NextReward()
	{
		SpecialRewardPopup infoBox = SpecialRewardPopup.Get();
		infoBox.PopupAnimationsComplete -= NextReward;
		DisplayReward();
	}

    public void SomethingClaimable() {
        claimAllBtn.interactable = true;
    }

    /// <summary>
    /// The claim-all listener is added here once for the component's lifetime rather than in
    /// SetupActivities.
    /// </summary>
    public void Start()
    {
        claimAllBtn.onClick.AddListener(ClaimAllRewards);
    }

    /// <summary>
    /// Locked only while the server environment enables the restriction and the computed unlock
    /// time is still in the future.
    /// </summary>
    private bool IsTimeLocked()
    {
        if (Account.Instance.environment.fleetActivitiesRestrictionEnabled)
        {
            var unlockDateTime = CalculateUnlockDateTime();

            if (unlockDateTime > DateTime.UtcNow)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ticks every second while locked. When time runs out, it unsubscribes itself and hides the
    /// wait overlay.
    /// </summary>
    private void UpdateWaitPeriodTimer()
    {
        var unlockDateTime = CalculateUnlockDateTime();

        if (unlockDateTime > DateTime.UtcNow)
        {
            TimeSpan ts = unlockDateTime - DateTime.UtcNow;

            waitPeriodTimerTxt.text = Timestamp.FormatSecondsFromNow(ts.TotalSeconds);
        }
        else
        {
            // Show everything
            Notification.instance.EverySecond -= UpdateWaitPeriodTimer;
            waitPeriodContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Unlock time is the join time (joinedEpochTime seconds after the Unix epoch, UTC) plus
    /// min_fleet_hours_for_activity hours. For example, a join at 1,000,000 seconds with 24 hours
    /// gives 1,000,000 + 86,400 = 1,086,400 seconds.
    /// </summary>
    private DateTime CalculateUnlockDateTime()
    {
        if (unlockTime == null)
        {
            float delayHours = ConfigFromServer.Instance.min_fleet_hours_for_activity;
            float delaySeconds = delayHours * 3600;
            Fleet.FleetInfo fleetInfo = Account.Instance.fleetInfo;

            DateTime joinDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            joinDateTime = joinDateTime.AddSeconds(fleetInfo.joinedEpochTime);
            unlockTime = joinDateTime.AddSeconds(delaySeconds);
        }

        return unlockTime.Value;
    }

    private void UpdateRefreshTimerWithDataRefresh()
    {
        UpdateRefreshTimer(true);
    }

    /// <summary>
    /// Shows the countdown to nextFleetActivityReset. With a data refresh requested and the reset
    /// complete, it unsubscribes and reloads; the reload's callback subscribes again.
    /// </summary>
    private void UpdateRefreshTimer(bool withDataRefresh = true)
    {
        Timestamp ts = Account.Instance.character.nextFleetActivityReset;
        dailyTimerTxt.text = ts.FormatSecondsFromNow();

        if(withDataRefresh && ts.IsComplete == true)
        {
            Notification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
            RefreshActivities();
        }
    }

    /// <summary>
    /// Must be called when leaving, or the per-second handlers keep running; clearing unlockTime
    /// makes the next setup recompute it.
    /// </summary>
    public void TearDown()
    {
        Notification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
        Notification.instance.EverySecond -= UpdateWaitPeriodTimer;
        unlockTime = null;
    }
}
