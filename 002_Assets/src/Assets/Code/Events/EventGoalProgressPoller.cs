/*
 * Shows live progress toward an event phase's victory-point goals and re-polls the server on a
 * randomized interval. Set binds each GoalUI row to one phase goal and snaps the widgets to their
 * values. When PollingEnabled is on, a coroutine waits a random delay, asks the server to refresh
 * the phase, and then calls UpdateGoalProgress in both success and error cases, which starts the
 * next wait. The chain continues until polling is turned off, the object becomes inactive, or
 * Valid reports that the event's opened phase is no longer current.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EventGoalProgressPoller : MonoBehaviour
{
    [System.Serializable]
    public class GoalUI
    {
        public CanvasGroup root;
        public TextTicker currentVPAmount;
        public TextMeshProUGUI totalVPAmount;
        public AnimatedSlider vpProgressBar;
        public ItemDisplay nextRewardItem;
        public CanvasGroup claimedGroup;

        GameEvent _gameEvent;
        GameEvent.PhaseGoal _goal;
        UIPanel _parentPanel;
        /// <summary>
        /// Victory points seen on the previous update. It starts at long.MaxValue so the first
        /// update after Set never counts as crossing a reward threshold.
        /// </summary>
        long lastVP = long.MaxValue;

        public void Set(GameEvent gameEvent, GameEvent.PhaseGoal goal, UIPanel parentPanel)
        {
            _gameEvent = gameEvent;
            _goal = goal;
            _parentPanel = parentPanel;
            lastVP = long.MaxValue; 
        }

        public void SetVisible(bool visible)
        {
            if (root != null)
            {
                root.SetVisible(visible);
            }
        }

        /// <summary>
        /// Animations are timed to last until just after the next poll, so values move smoothly
        /// between refreshes. Example: a 30 s poll gives a 30.5 s animation. On initialize the poll
        /// time is 0 and the widgets snap instead of animating.
        /// </summary>
        public void UpdateProgress(bool initialize, float nextPollTime)
        {
            if (_goal == null)
            {
                return;
            }

            // need to make this after the poll so we get a reliable estimate
            float timeToDestination = nextPollTime + 0.5f;

            long maxVpForGoal = _goal.CurrentRewardVictoryPoints();

            // ---------- update the main vp progress bar
            if (vpProgressBar != null)
            {
                // Example: 250 of 1,000 points gives 0.25. A goal whose current reward needs 0
                // points counts as full, and the result is clamped to 0–1.
                float progress = maxVpForGoal > 0 ? (float)_goal.victory_points / (float)maxVpForGoal : 1f;
                float clampedProgress = Mathf.Clamp01(progress);

                if (initialize)
                {
                    vpProgressBar.SetValue(clampedProgress);
                }
                else
                {
                    if (vpProgressBar.value != clampedProgress)
                    {
                        vpProgressBar.AnimateToValue(clampedProgress, null, null, timeToDestination);
                    }
                }
            }

            // ---------- update the total vp display
            if (totalVPAmount != null)
            {
                // Formats with group separators in the current culture, e.g. 12345 becomes
                // "/12,345" in English.
                totalVPAmount.text = "/" + string.Format("{0:n0}", maxVpForGoal);
            }

            // ---------- update the current vp display
            if (currentVPAmount != null)
            {
                if (initialize)
                {
                    currentVPAmount.Initialize(_goal.victory_points);
                }
                else
                {
                    currentVPAmount.AnimateTo(_goal.victory_points, timeToDestination);
                }
            }

            // ---------- set up the next reward item
            if (nextRewardItem != null)
            {
                Reward[] nextRewards = null;

                // The next reward is the first tier, in array order, whose point requirement the
                // player has not reached yet.
                for (int i = 0; i < _goal.rewards.Length; ++i)
                {
                    if (_goal.victory_points < _goal.rewards[i].points)
                    {
                        nextRewards = _goal.rewards[i].rewards;
                        break;
                    }
                }

                // Show the next reward item
                if (nextRewards != null && nextRewards.Length > 0)
                {
                    nextRewardItem.itemCanvas.SetVisible(true);

                    Dictionary<Reward, int> countMap = new Dictionary<Reward, int>();
                    // Only the first reward after flattening and sorting is shown; the count map
                    // is filled but not used here.
                    nextRewards = Reward.FlattenAndSort(nextRewards, ref countMap);
                    nextRewardItem.Set(nextRewards[0], true);
                    if (claimedGroup != null)
                    {
                        claimedGroup.SetVisible(false);
                    }
                }
                // if there are no next reward items, hide the root visibility and show the claimed group
                else
                {
                    nextRewardItem.itemCanvas.SetVisible(false);
                    if (claimedGroup != null)
                    {
                        claimedGroup.SetVisible(true);
                    }

                    if (root != null)
                    {
                        root.SetVisible(false);
                    }
                }
            }
            // ------------- without a next reward item, show the claimed state once the max is reached
            else if(_goal.victory_points >= maxVpForGoal  && maxVpForGoal != 0)
            {
                if (claimedGroup != null)
                {
                    claimedGroup.SetVisible(true);
                }

                if (root != null)
                {
                    root.SetVisible(false);
                }
            }

            // --------- if we pass a reward threshold, open up a popup
            for (int i = 0; i < _goal.rewards.Length; ++i)
            {

                if (_goal.victory_points >= _goal.rewards[i].points
                    && lastVP < _goal.rewards[i].points)
                {
                    if (_parentPanel != null)
                    {
                        EventsGoalCompletePanel.Open(_gameEvent, _goal.rewards[i], _parentPanel.Resumer());
                    }

                    break;
                }
            }

            // cache the last value we saw
            lastVP = _goal.victory_points;
        }
    }

    public GoalUI[] goals;

    private GameEvent _gameEvent;
    private bool _enabled = false;
    private Coroutine _currentUpdate = null;

    public void Set(GameEvent gameEvent)
    {
        Set(gameEvent, gameEvent != null ? gameEvent.CurrentPhaseGoals() : null);
    }
    /// <summary>
    /// Starting the parent-panel search at the parent skips this object. Rows beyond the goal count
    /// are hidden, and goals beyond the row count are ignored. An invalid event leaves the rows as
    /// they were, and the final update then returns early.
    /// </summary>
    public void Set(GameEvent gameEvent, List<GameEvent.PhaseGoal> phaseGoals)
    {
        _gameEvent = gameEvent;

        if (Valid() && phaseGoals != null)
        {
            var parentPanel = transform.parent.GetComponentInParent<UIPanel>();

            for (int i = 0; i < goals.Length; ++i)
            {
                if (i < phaseGoals.Count && phaseGoals[i] != null)
                {
                    goals[i].SetVisible(true);
                    goals[i].Set(_gameEvent, phaseGoals[i], parentPanel);
                }
                else
                {
                    goals[i].SetVisible(false);
                }
            }
        }

        // With polling on and no coroutine running, this starts one with a zero delay, so the
        // first refresh is requested right away.
        UpdateGoalProgress(true);
    }

    public bool PollingEnabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            // Acts when the value changes, or when enabling while no coroutine is running. Any
            // running poll is stopped and, if enabling, an update restarts the chain; setting true
            // while a poll is running does nothing.
            if (_enabled != value || (value == true && _currentUpdate == null))
            {
                _enabled = value;

                if (_currentUpdate != null)
                {
                    StopCoroutine(_currentUpdate);
                    _currentUpdate = null;
                }

                if (_enabled)
                {
                    UpdateGoalProgress(false);
                }
            }
        }
    }

    /// <summary>
    /// Resumes polling after reactivation. A poll that never finished had its handle cleared in
    /// OnDisable, so a new one can start.
    /// </summary>
    void OnEnable()
    {
        if (Valid() && PollingEnabled && _currentUpdate == null)
        {
            UpdateGoalProgress(false);
        }
    }

    void OnDisable()
    {
        // Unity stops a component's coroutines when its GameObject is deactivated; clearing the
        // handle keeps the next update from assuming a poll is still running.
        _currentUpdate = null;
    }

    /// <summary>
    /// Valid only while the event's current phase is the phase it has opened; otherwise updates and
    /// polling stop.
    /// </summary>
    bool Valid()
    {
        if (_gameEvent != null)
        {
            var currentPhase = _gameEvent.CurrentPhase();
            if (currentPhase != null)
            {
                return currentPhase.index == _gameEvent.opened_phase;
            }

        }
        return false;
    }

    /// <summary>
    /// Returning early when invalid also ends the polling chain, because no new coroutine is
    /// started.
    /// </summary>
    void UpdateGoalProgress(bool initialize)
    {
        if (!Valid())
        {
            return;
        }

        float nextPollTime = initialize ? 0f : NextPhaseGoalProgressTime();

        for (int i = 0; i < goals.Length; ++i)
        {
            goals[i].UpdateProgress(initialize, nextPollTime);
        }

        // start polling our refresh
        if (PollingEnabled && _currentUpdate == null && gameObject.activeInHierarchy)
        {
            _currentUpdate = StartCoroutine(PollPhaseGoalProgress(nextPollTime));
        }
    }

    float NextPhaseGoalProgressTime()
    {
        var environment = Account.Instance.environment;
        float minPollTime = environment.event_refresh_min_seconds;
        float maxPollTime = environment.event_refresh_max_seconds;

        // Picks a random delay between the environment's minimum and maximum, e.g. between 20 and
        // 40 s, so clients don't all poll at once.
        float randomVal = UnityEngine.Random.Range(minPollTime, maxPollTime);
        return randomVal;
    }
    IEnumerator PollPhaseGoalProgress(float duration)
    {
        yield return Yielders.Seconds(duration);

        // The response body isn't read here; success and failure both clear the handle and update
        // from the bound goal objects, so an error doesn't stop polling.
        EventMessages.RefreshCurrentPhase(_gameEvent.instance_id,
            response =>
            {
                _currentUpdate = null;
                UpdateGoalProgress(false);
            },
            errorResponse =>
            {
                _currentUpdate = null;
                UpdateGoalProgress(false);
            }
        );
    }
}
