/*
 * Shows a season's timer, title, tier progress and claim state, and lets the player claim rewards.
 * Show wires the claim button and subscribes to season changes and entitlement updates; each of
 * these refreshes badge counts and the UI. Hide removes all of these and clears the season, so
 * Show and Hide are meant to be called in pairs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.Activities
{
    public class SeasonProgressDisplay : MonoBehaviour
    {
        [SerializeField]
        private TimerDisplay _timerDisplay;
        [SerializeField]
        private Slider _progressSlider;

        [SerializeField]
        private TextMeshProUGUI _headerLabel;
        [SerializeField]
        private TextMeshProUGUI _currentTierLabel;
        [SerializeField]
        private TextMeshProUGUI _progressLabel;

        [SerializeField]
        private Button _claimButton;
        [SerializeField]
        private TextMeshProUGUI _tierClaimCount;

        public ParticleSystem _claimParticles;

        private Season.Season _season;

        public void Show(UIPanel parent, Season.Season season)
        {
            _season = season;

            _claimButton.onClick.AddListener(() =>
            {
                // The claim callback can arrive after Hide has cleared _season. In that case the
                // UI refresh is skipped, but badge counts still update.
                _season.Claim(() =>
                {
                    ActivitiesBadger.UpdateCounts();
                    if (_season != null)
                    {
                        SetUI();
                    }
                });
            });

            _season.OnChanged += UpdateCountsAndSetUI;
            Account.Instance.entitlements.OnEntitlementsUpdated += UpdateCountsAndSetUI;

            SetUI();
        }

        public void Hide()
        {
            // Removes every listener on the button, including any that were added elsewhere.
            _claimButton.onClick.RemoveAllListeners();

            _season.OnChanged -= UpdateCountsAndSetUI;
            Account.Instance.entitlements.OnEntitlementsUpdated -= UpdateCountsAndSetUI;

            _season = null;
        }

        public void UpdateCountsAndSetUI()
        {
            ActivitiesBadger.UpdateCounts();
            SetUI();
        }
        public void SetUI()
        {
            // Every step here reads _season, so SetUI must only run between Show and Hide.
            _timerDisplay.Set(_season.endAt);

            _headerLabel.text = _season.title;
            SetProgress();

            // The button is enabled and the particles play only while unclaimed rewards remain.
            _claimButton.interactable = _season.HasUnclaimedRewards;
            if(_season.HasUnclaimedRewards)
            {
                _claimParticles.Play();
            }
            else
            {
                _claimParticles.Stop();
            }
            _tierClaimCount.SetTextLocalized("SeasonTierRedeemableRewardCount", _season.NumUnclaimedTierRewards);
        }

        private void SetProgress()
        {
            var threshold = _season.ActiveThreshold();
            if (threshold == null)                              // Active season update triggers before expiration update, causing actionableThreshold to not exist, so we need this protection
            {                                                    // there
                return;
            }

            // For example, a DisplayIndex of 4 shows 3.
            _currentTierLabel.text = (threshold.DisplayIndex - 1).ToString();        // CurrentTierLabel refers to current tier COMPLETED, need to offset for that

            // The slider and the label both pass in the season's total points and let the
            // threshold work out its share of them.
            _progressSlider.value = threshold.CurrentProgressPercent(_season.points);
            _progressLabel.SetTextLocalized("SeasonTierProgress", threshold.CurrentProgressPoints(_season.points), threshold.GoalProgressPoints, threshold.DisplayIndex);
        }
    }
}
