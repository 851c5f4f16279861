/*
 * Row variant for energy boost windows. SetupUI skips the base reward and claim logic and calls
 * SetBoostWindow. Inside a window the row shows the window's times and reward with the claim
 * button. Before a window it counts down to the start and may offer a rewarded video, and a
 * completed video sends the boost request.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JalvoLio;
using JalvoLio.Ads;
using JalvoLio.Uogd;

namespace Game.Activities {
  public class EnergyBoostActivityDisplay : ActivityDisplay {

    [SerializeField]
    protected Button actionBtnAd;
    [SerializeField]
    TimerDisplay _timerDisplay;
    [SerializeField]
    TextMeshProUGUI rewardsText;

    protected override void Start() {
      base.Start();
      actionBtnAd.onClick.AddListener(OnVideoActionClick);
      _slotArt.ImageRef = new ImageRef("daily_activities/activities_chronitons_default");
      reward.imgReward.ImageRef = new ImageRef("energy_icon", "atlas_stt_icons_info");
      seasonPointsReward.gameObject.SetActive(false);
    }

    protected override void SetupUI() {
      icon.ImageRef = _activity.icon;

      description.text = _activity.description;
      status.text = _activity.status;

      ShowButton();
      progressBar.gameObject.SetActive(false);
      SetBoostWindow();
    }

    protected override void Cleanup() {
      base.Cleanup();
      _timerDisplay.Clear();
    }

    void OnVideoActionClick() {
      // The UI is locked only if the ad starts. OnWatchedChronitonVideo unlocks it when the view
      // is incomplete; otherwise the boost response or the error handler unlocks it.
      if (AdContext.Default.TryWatch(VideoAds.stt_rewarded_chroniton_boost, OnWatchedChronitonVideo)) {
        UIMgr.Instance.IsUILocked = true;
      }
    }

    public void OnWatchedChronitonVideo(bool complete) {
      if (complete) {
        DailyActivityMessages.BoostChronitonsWithAd(OnBoostChronitonsWithAdResults, ErrorPanel.DoStandardErrorUnlockUI);
      } else {
        UIMgr.Instance.IsUILocked = false;
      }
    }

    void OnBoostChronitonsWithAdResults(NetMsg.Response response) {
      UIMgr.Instance.IsUILocked = false;
      ToggleClaimed(false);
      SetBoostWindow();

      // Show claim
      var energies = Account.Instance.character.energy;
      SpecialRewardPopup.Get().ShowReward(energies.videoAdChronitonBoostReward);
    }

    void SetBoostWindow() {
      Character.BoostWindow currBoostWindow = null;
      bool inWindow = false;
      // These are the defaults when NextBoostWindow finds no window: not in one, and -1 so the
      // countdown branch is skipped. In that case only the ad button is hidden and the rest of the
      // row stays as it was.
      int secondsTillStart = -1;

      // Set Active Window Details
      var energies = Account.Instance.character.energy;
      energies.NextBoostWindow(ref currBoostWindow, ref inWindow, ref secondsTillStart);
      actionBtnAd.gameObject.SetActive(false);

      if (inWindow && currBoostWindow != null) {
        _timerDisplay.Clear();
        AdContext.Default.CancelActive(VideoAds.stt_rewarded_chroniton_boost);
        _timerDisplay.ValueTxt.SetTextLocalized(
            "DailyMissions_EnergyBoostFlavor",
            currBoostWindow.LocalStartTime.ToString("HH:mm:ss"),
            currBoostWindow.LocalEndTime.ToString("HH:mm:ss"));
        rewardsText.gameObject.SetActive(true);
        reward.gameObject.SetActive(true);
        reward.Set(currBoostWindow.reward, true, null);
        SetClaimable();

      } else if (secondsTillStart > 0) {
        // The timer aims one second past the start, so a window 90 seconds away fires at 91. The
        // re-check in the callback then lands inside the window.
        _timerDisplay.Set(
            Timestamp.FromOffset(secondsTillStart + 1),
            () => {
              ShowButton();
              SetBoostWindow();
            },
            null, LanguageManager.Get("DailyMissions_EnergyBoostTimer"));
        actionBtn.gameObject.SetActive(false);

        // Show Video Reward
        var reward = energies.videoAdChronitonBoostReward;
        if (Account.Instance.environment.fixChronitonAdBoost && reward != null && reward.quantity > 0) {
          AdContext.Default.TryReserve(VideoAds.stt_rewarded_chroniton_boost);
        }
        // The ad offer appears only with a positive reward and an active reservation. Otherwise
        // the reward and its text are hidden.
        if (reward != null && reward.quantity > 0 && AdContext.Default.IsActive(VideoAds.stt_rewarded_chroniton_boost)) {
          SetDisabled();
          rewardsText.gameObject.SetActive(true);
          actionBtnAd.gameObject.SetActive(true);
          this.reward.gameObject.SetActive(true);
          this.reward.itemCanvas.alpha = 1;
          this.reward.Set(reward, true, null);
        } else {
          this.reward.gameObject.SetActive(false);
          rewardsText.gameObject.SetActive(false);
        }
      }
    }

    protected override void OnActivityChanged() {
      if (_activity.min_level > Account.Instance.character.level) {
        OnActivityDeleted();
        return;
      }

      // DOTween's OnComplete replaces the SetupUI callback set in BuildClaimSequence. After the
      // claim animation, the row only clears the claimed state and rebuilds the window.
      AdContext.Default.TryReserve(VideoAds.stt_rewarded_chroniton_boost);
      var seq = BuildClaimSequence();
      seq.OnComplete(() => {
        ToggleClaimed(false);
        SetBoostWindow();
      });
    }
  }
}
