/*
 * Row variant for the daily login reward. Instead of progress it shows today's reward, and once
 * today's reward is taken it shows a countdown to the next one. Claiming opens DailyRewardsPanel,
 * which reopens the activities panel on return. Each SetupUI re-subscribes to
 * DailyRewardsStateChanged and reschedules a coroutine that asks the server for fresh reward state
 * when the countdown runs out.
 */
using UnityEngine;
using TMPro;
using JalvoLio.Uogd;
using System.Collections;

namespace Game.Activities {
  public class DailyRewardActivityDisplay : ActivityDisplay {
    [SerializeField]
    TimerDisplay _timerDisplay;

    private Coroutine _refreshCoroutine;

    protected override void Start() {
      base.Start();
      SetBackgroundArt(new ImageRef("daily_activities/activities_dailylogin_default"));
    }

    /// <summary>
    /// The extra teardown runs even when base.Cleanup returned early for an unbound row.
    /// </summary>
    protected override void Cleanup() {
      base.Cleanup();
      Account.Instance.character.DailyRewardsStateChanged -= Redraw;
      CancelRefreshCoroutine();
      _timerDisplay.Clear();
    }

    protected override void SetupUI()
    {
      base.SetupUI();
      var state = Account.Instance.character.dailyRewardsState;
      if (!state.CanClaimRewardForToday()) {
        _timerDisplay.gameObject.SetActive(true);
        _timerDisplay.Set(state.timeUntilNextReward, null, null, LanguageManager.Get("DailyMissions_DailyRewardTimer"));
        reward.gameObject.SetActive(false);
      } else {
        _timerDisplay.gameObject.SetActive(false);
      }

      // Unsubscribing first keeps a single Redraw handler, since SetupUI runs again on every
      // redraw.
      Account.Instance.character.DailyRewardsStateChanged -= Redraw;
      Account.Instance.character.DailyRewardsStateChanged += Redraw;
      CancelRefreshCoroutine();
      // The cast truncates, so 0.9 seconds left becomes 0 and no refresh is scheduled, while 59.9
      // seconds becomes 59.
      int secondsUntilNextReward = (int)Account.Instance.character.dailyRewardsState.timeUntilNextReward.SecondsFromNow;
      if (secondsUntilNextReward > 0) {
        _refreshCoroutine = StartCoroutine(WaitAndRefreshRewards(secondsUntilNextReward));
      }
    }

    /// <summary>
    /// There is no claimed state here: the row shows either the claim button or the action button.
    /// </summary>
    protected override void SetButtonOrClaim() {
      if (_activity.Claimable()) {
        SetClaimable();
      }
      else {
        SetInProgress();
      }
    }

    /// <summary>
    /// Set is called even with a null reward, and the slot is then hidden.
    /// </summary>
    protected override void SetRewards() {
      var state = Account.Instance.character.dailyRewardsState;
      Reward todaysReward = state.RewardForToday();
      reward.Set(todaysReward, true, null);
      reward.gameObject.SetActive(todaysReward != null);

      Reward todaysSeasonPointsReward = state.SeasonPointsRewardForToday();
      seasonPointsReward.Set(todaysSeasonPointsReward, true, null);
      var seasonManager = Account.Instance.character.seasonManager;
      var seasonEnabled = seasonManager.IsSeasonEnabled();
      bool shouldShowSeasonPoints = todaysSeasonPointsReward != null && seasonEnabled;
      seasonPointsReward.gameObject.SetActive(shouldShowSeasonPoints);
    }

    protected override void SetProgress() {
      progressBar.gameObject.SetActive(false);
    }

    void Redraw() {
      SetupUI();
    }

    protected override void Claim() {
      _parent.Panel.Close();

      var currentView = _parent.Panel.CurrentView;
      DailyRewardsPanel.OpenWith(() => {
        ActivitiesPanel.OpenTo(currentView, false);
      });
    }

    private void CancelRefreshCoroutine() {
      if (_refreshCoroutine == null) { return; }
      StopCoroutine(_refreshCoroutine);
      _refreshCoroutine = null;
    }

    private IEnumerator WaitAndRefreshRewards(int seconds) {
      yield return new WaitForSeconds(seconds);
      DailyRewardsMessages.UpdateAll(_ => { }, ErrorPanel.DoStandardError);
    }
  }
}
