/*
 * Summary widget for an event's threshold rewards, with a claim button, a progress slider toward
 * the next threshold and a preview of the best reward. Set moves point-change subscriptions from
 * the previous event and phase goals to the new ones, then Refresh rebuilds the view. Each point
 * change triggers Refresh again after the current network response is deserialized. Claiming locks
 * the UI and sends the claim. The reply unlocks the UI, refreshes the view and shows either a
 * single-reward popup or a rewards panel.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventThresholdRewardsProgress : MonoBehaviour
{
    public Button claimBtn;
    public Slider nextRewardSlider;
    public TextMeshProUGUI thresholdTitleText;
    public TextMeshProUGUI currentPointAmount;
    public TextMeshProUGUI goalPointAmount;
    public ItemDisplay thresholdRewardItem;
    public CanvasGroup nextThresholdRewardInfoGroup;
    public CanvasGroup unclaimedThresholdRewardInfoGroup;
    public CanvasGroup allRewardsClaimedGroup;

    private UIPanel _parent;
    private GameEvent _gameEvent;
    private GameEvent.Phase _phase;

    void Start()
    {
        claimBtn.onClick.AddListener(OnClaimThresholdRewards);
        // The slider works from 0 to 1, matching the normalized progress Refresh assigns.
        nextRewardSlider.minValue = 0;
        nextRewardSlider.maxValue = 1;
    }

    public void Set(UIPanel parent, GameEvent gameEvent)
    {
        // Unsubscribes from the old event and its phase's rewarded goals before replacing them, so
        // a reused widget stops refreshing for an event it no longer shows.
        if (_gameEvent != null)
        {
            _gameEvent.OnVictoryPointsChanged -= OnVictoryPointsChanged;
        }

        if (_phase != null && _phase.goals != null)
        {
            for (int i = 0; i < _phase.goals.Count; ++i)
            {
                GameEvent.PhaseGoal goal = _phase.goals[i];
                // Only goals with rewards were subscribed, so the unsubscribe loop applies the
                // same test.
                if (goal.rewards != null && goal.rewards.Length > 0)
                {
                    goal.OnVictoryPointsChanged -= OnVictoryPointsChanged;
                }
            }
        }

        _parent = parent;
        _gameEvent = gameEvent;

        if (_gameEvent != null)
        {
            _gameEvent.OnVictoryPointsChanged += OnVictoryPointsChanged;

            _phase = _gameEvent.CurrentPhase();
            if (_phase != null && _phase.goals != null)
            {
                for (int i = 0; i < _phase.goals.Count; ++i)
                {
                    GameEvent.PhaseGoal goal = _phase.goals[i];
                    if (goal.rewards != null && goal.rewards.Length > 0)
                    {
                        goal.OnVictoryPointsChanged += OnVictoryPointsChanged;
                    }
                }
            }
        }

        Refresh();
    }

    void OnVictoryPointsChanged()
    {
        // Refresh is deferred through AfterDeserialize rather than called at once.
        NetMsg.AfterDeserialize(delegate (NetMsg.Response response)
        {
            Refresh();
        });
    }

    public void Refresh()
    {
        if (_gameEvent == null)
        {
            return;
        }

        IList<Reward> unclaimedRewards = _gameEvent.AllUnclaimedRewards();
        // Three states follow: rewards waiting to be claimed, a next threshold still to reach, or
        // all rewards claimed.
        bool showClaimedInfo = unclaimedRewards.Count > 0;

        // With nothing to claim, the preview shows the next threshold's rewards instead.
        if (!showClaimedInfo && _gameEvent.next_threshold_rewards.Length > 0)
        {
            unclaimedRewards = _gameEvent.next_threshold_rewards;
        }

        // Add coolest unclaimed reward to symbolize the earned rewards
        thresholdRewardItem.gameObject.SetActive(unclaimedRewards.Count > 0);
        if (unclaimedRewards.Count > 0)
        {
            // Only the one reward FindCoolest picks is displayed, standing for the whole set.
            Reward reward = Reward.FindCoolest(unclaimedRewards);
            thresholdRewardItem.Set(reward, true);
        }

        if (showClaimedInfo)
        {
            thresholdTitleText.text = LanguageManager.Get("ClaimReward");
            UIExtensions.SetVisible(unclaimedThresholdRewardInfoGroup, true);
            UIExtensions.SetVisible(nextThresholdRewardInfoGroup, false);
            UIExtensions.SetVisible(allRewardsClaimedGroup, false);
        }
        else if (_gameEvent.next_threshold_rewards.Length > 0)
        {
            thresholdTitleText.text = LanguageManager.Get("EventNextReward");
            UIExtensions.SetVisible(unclaimedThresholdRewardInfoGroup, false);
            UIExtensions.SetVisible(nextThresholdRewardInfoGroup, true);
            UIExtensions.SetVisible(allRewardsClaimedGroup, false);
        }
        else
        {
            UIExtensions.SetVisible(unclaimedThresholdRewardInfoGroup, false);
            UIExtensions.SetVisible(allRewardsClaimedGroup, true);
            thresholdTitleText.text = LanguageManager.Get("AllThresholdRewardsClaimed");
            UIExtensions.SetVisible(nextThresholdRewardInfoGroup, false);
        }

        currentPointAmount.text = _gameEvent.victory_points + "/";

        // Pending claims, or no next threshold, show the last threshold's points with a full
        // slider. Otherwise the next threshold's points are shown with normalized progress, e.g.
        // 0.4 fills 40% of the slider.
        if (_gameEvent.unclaimed_threshold_rewards.Length > 0 || _gameEvent.next_threshold_rewards.Length == 0)
        {
            goalPointAmount.text = "" + _gameEvent.last_threshold_points;
            nextRewardSlider.value = 1;
        }
        else
        {
            goalPointAmount.text = "" + _gameEvent.next_threshold_points;
            nextRewardSlider.value = _gameEvent.NormalizedThresholdProgress;
        }
    }

    void OnClaimThresholdRewards()
    {
        if (_gameEvent == null)
        {
            return;
        }

        // Blocks other UI during the request; both the success callback and the standard error
        // handler release the lock.
        UIMgr.Instance.IsUILocked = true;

        EventMessages.ClaimThresholdRewards(_gameEvent.instance_id,
            delegate (NetMsg.Response response)
            {
                UIMgr.Instance.IsUILocked = false;

                Rewards.EphemeralResponse rewardsResp = new Rewards.EphemeralResponse();
                response.DeserializeInto(rewardsResp);
                // Refresh runs before any popup opens, so the widget already reflects the claim.
                Refresh();

                if (rewardsResp.HasRewards())
                {
                    // A single loot item gets the special popup; several go to the rewards panel,
                    // which is given the parent panel's resumer.
                    if (rewardsResp.rewards.loot.Count == 1)
                    {
                        SpecialRewardPopup.Get().ShowReward(rewardsResp.rewards.loot[0], new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), 1f, null, false);
                    }
                    else
                    {
                        EventRewardsPanel.Open(rewardsResp.rewards.loot.ToArray(), _parent.Resumer());
                    }
                }
            },
            ErrorPanel.DoStandardErrorUnlockUI);
    }
}
