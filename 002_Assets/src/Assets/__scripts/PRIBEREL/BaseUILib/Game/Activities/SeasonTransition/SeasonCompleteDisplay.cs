/*
 * Shows the end-of-season summary: the title, the total points, and the rewards from the tiers
 * reached. Standard and premium rewards are gathered separately from the leading run of met tiers.
 * Each reward container is hidden when its list is empty.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Game.Season;

namespace Game.Activities.SeasonTransition {
    public class SeasonCompleteDisplay : MonoBehaviour {
        [SerializeField]
        private TextMeshProUGUI _header;
        [SerializeField]
        private TextMeshProUGUI _pointsEarned;
        [SerializeField]
        private GameObject _rewardContainer;
        [SerializeField]
        private GameObject _premiumContainer;
        
        [SerializeField]
        private RewardScrollView _rewardDisplay;
        [SerializeField]
        private RewardScrollView _premiumRewardDisplay;

        private Season.Season _season;

        public void Show(UIPanel parent, Season.Season season) {
            gameObject.SetActive(true);
            _season = season;

            _header.SetTextLocalized("SeasonTransitionCompleteHeader", _season.title);
            _pointsEarned.text = _season.points.ToString();

            List<Reward> overallRewards = new List<Reward>();
            // Collection stops at the first unmet tier. For met, met, unmet, met, only the first
            // two tiers count.
            foreach (Tier tier in season.tiers) {
                if (!tier.thresholdMet) {
                    break;
                }
                overallRewards.AddRange(tier.rewards);
            }

            if (overallRewards.Count > 0) {
                // Reset clears the scroll view before the new array is set.
                _rewardDisplay.Reset();
                _rewardDisplay.Set(overallRewards.ToArray(), true, true);
                _rewardContainer.SetActive(true);
            } else {
                _rewardContainer.SetActive(false);
            }

            List<Reward> overallPremiumRewards = new List<Reward>();
            // Premium rewards are gathered over the same tiers without checking premium
            // entitlement.
            foreach (Tier tier in season.tiers) {
                if (!tier.thresholdMet) {
                    break;
                }
                overallPremiumRewards.AddRange(tier.premiumRewards);
            }

            if (overallPremiumRewards.Count > 0) {
                _premiumRewardDisplay.Reset();
                _premiumRewardDisplay.Set(overallPremiumRewards.ToArray(), true, true);
                _premiumContainer.SetActive(true);
            } else {
                _premiumContainer.SetActive(false);
            }
        }

        public void Hide() {
            gameObject.SetActive(false);
            _season = null;
        }
    }
}
