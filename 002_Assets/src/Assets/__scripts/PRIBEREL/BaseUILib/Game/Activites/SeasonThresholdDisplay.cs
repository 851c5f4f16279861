/*
 * Renders one tier row of the season list. A row has standard and premium reward slots with
 * locked, dimmed and claimed overlays, a button to buy up to this tier when it is unmet, and a
 * highlight frame with particle bursts. TierListSource.SetItem calls Set when a row view is bound
 * to an index. The row then re-renders on every OnUpdate from that source until Cleanup
 * unsubscribes it, either on rebinding or when the object is disabled. Tapping an unmet tier opens
 * a purchase confirmation for all tiers up to and including it.
 */
using UnityEngine;
using TMPro;
using Game.Season;
using UnityEngine.UI;

namespace Game.Activities
{
    public class SeasonTierDisplay : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _header;

        [SerializeField]
        private ItemDisplay _standardReward;
        [SerializeField]
        private GameObject _standardLocked;
        [SerializeField]
        private GameObject _standardDimmer;
        [SerializeField]
        private GameObject _standardClaimed;

        [SerializeField]
        private ItemDisplay _premiumReward;
        [SerializeField]
        private GameObject _premiumLocked;
        [SerializeField]
        private GameObject _premiumDimmer;
        [SerializeField]
        private GameObject _premiumClaimed;

        [SerializeField]
        private GameObject _purchaseTierIcon;

        [SerializeField]
        private GameObject _exclusiveTierFrame;
        [SerializeField]
        private Button _tierButton;
        /// <summary>
        /// ForeachBurst plays or stops every entry of this array together.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] _bursts = new ParticleSystem[4];

        public Color _headerDefault;
        public Color _headerActive;

        /// <summary>
        /// The list source this row listens to. It stays null until the first Set.
        /// </summary>
        private TierListSource _parent;
        private Tier _threshold;
        private Season.Season _season;
        private SeasonProgressDisplay _progressDisplay;
        private int _index;

        private void OnDisable()
        {
            // When bouncing back and forth between liveops and seasons, you'll get a new
            // SeasonTierDisplay instance without a call to 'Set'.
            Cleanup();
        }

        /// <summary>
        /// Set also calls this, so a recycled row drops its previous source subscription and button
        /// listeners before it is rebound.
        /// </summary>
        private void Cleanup()
        {
            if (_parent == null) {
                // We have not been set yet
                return;
            }

            _parent.OnUpdate -= SetUI;
            _threshold = null;
            _tierButton.onClick.RemoveAllListeners();
            _exclusiveTierFrame.SetActive(false);
            ForeachBurst(burst => burst.Stop());
        }

        public void Set(TierListSource parent, Season.Season season, SeasonProgressDisplay progressDisplay, int index)
        {
            Cleanup();
            // The tier is looked up first, so an index outside season.tiers throws before the row
            // subscribes to anything.
            _threshold = season.tiers[index];
            _parent = parent;
            _parent.OnUpdate += SetUI;
            _season = season;
            _progressDisplay = progressDisplay;
            _index = index;

            SetUI();
        }

        private void PurchaseThroughTier(Season.Season season, SeasonProgressDisplay progressDisplay, int index)
        {
            // For the currently active tier, if it's uncompleted (actionableThreshold.Index = NumTierThresholdsMet), we just need to purchase for the tier purchased
            // For any other case we need to buy for every tier left to the point we were purchasing
            int tiersLefttoPurchase = 1 + index - season.NumTierThresholdsMet;

            if (tiersLefttoPurchase > 0)
            {
                // Cost and awarded points both scale linearly with the tier count; three tiers
                // cost three times tierDilithiumCost.
                int cost = season.tierDilithiumCost * tiersLefttoPurchase;
                int seasonPointReward = season.pointsPerTier * tiersLefttoPurchase;
                PurchasePopupPanel.Build()
                    .TitleKey("PurchaseConfirm")
                    .Message(LanguageManager.Get("SeasonsPurchaseSeasonPoints", seasonPointReward))
                    .Cost(new Cost(cost, Currency.PremiumPurchasable))
                    .OnCompletion(() =>
                    {
                        // The server request runs only after the player confirms. On success the
                        // season's claim action refreshes the progress display; failures go to the
                        // standard error panel.
                        SeasonMessages.PurchaseThroughTier(season.id, index, season.GetOnClaimAction(progressDisplay.SetUI), ErrorPanel.DoStandardError);
                    })
                    .Show();
            }
        }

        private void SetUI()
        {

            _header.SetTextLocalized("SeasonThresholdDisplayHeader", _threshold.DisplayIndex);

            // Standard rewards stay locked and dimmed until the tier threshold is met.
            _standardLocked.SetActive(!_threshold.thresholdMet);
            _standardDimmer.SetActive(!_threshold.thresholdMet);

            if (_threshold.HasStandardRewards)
            {
                _standardReward.gameObject.SetActive(true);
                // Only the first reward in each list is shown on the row.
                _standardReward.Set(_threshold.rewards[0], true);
                _standardClaimed.SetActive(_threshold.standardClaimed);
            }
            else
            {
                _standardReward.gameObject.SetActive(false);
            }

            if (_threshold.HasPremiumRewards)
            {
                _premiumReward.gameObject.SetActive(true);
                _premiumReward.Set(_threshold.premiumRewards[0], true);

                // Premium stays locked without entitlement, even on met tiers. It also stays
                // locked on unmet tiers when the player has entitlement.
                if ((!_parent.HasPremiumEntitlement) || (!_threshold.thresholdMet))
                {
                    _premiumLocked.SetActive(true);
                    _premiumDimmer.SetActive(true);
                }
                else
                {
                    _premiumLocked.SetActive(false);
                    _premiumDimmer.SetActive(false);
                }

                _premiumClaimed.SetActive(_threshold.premiumClaimed);
            }
            else
            {
                _premiumReward.gameObject.SetActive(false);
            }

            // Met tiers are not purchasable, so the button is disabled and the purchase icon
            // hidden.
            if (_threshold.thresholdMet)
            {
                _purchaseTierIcon.SetActive(false);
                _tierButton.interactable = false;
            }
            else
            {
                _purchaseTierIcon.SetActive(true);
                _tierButton.interactable = true;
                // Listeners are cleared before adding, so repeated SetUI calls from OnUpdate leave
                // exactly one handler.
                _tierButton.onClick.RemoveAllListeners();
                // The lambda reads the fields at tap time, so it uses whatever Set assigned last.
                _tierButton.onClick.AddListener(() => PurchaseThroughTier(_season, _progressDisplay, _index));
            }

            if (_threshold.ShouldBeHighlighted) {
                _exclusiveTierFrame.SetActive(true);
                ForeachBurst(burst => burst.Play());
            } else {
                _exclusiveTierFrame.SetActive(false);
                ForeachBurst(burst => burst.Stop());
            }
        }

        private void ForeachBurst(System.Action<ParticleSystem> action)
        {
            foreach(ParticleSystem burst in _bursts)
            {
                action(burst);
            }
        }
    }
}
