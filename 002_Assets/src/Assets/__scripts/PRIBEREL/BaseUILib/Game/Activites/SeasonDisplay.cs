/*
 * Drives the season panel. Show hands the season to the progress display, builds a TierListSource
 * for the virtual tier list and centres the list on the actionable tier, then sets up the
 * exclusive crew art, starts the premium offer display and fires tutorial events. Two stacked
 * sprites take turns as front and back. Update cross-fades between them every _cycleRate seconds,
 * and a coroutine swaps the crew name and stars shortly afterwards. Hide detaches and disposes the
 * list source that Show created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Game.Season;
using VirtualList;

namespace Game.Activities
{
    public class SeasonDisplay : MonoBehaviour
    {
        /// <summary>
        /// Deals with the season progress bar and claiming of season rewards
        /// </summary>
        [SerializeField]
        private SeasonProgressDisplay _seasonProgressDisplay;

        [SerializeField]
        private AbstractVirtualList _tierRoot;

        /// <summary>
        /// Two entries are used: the visible front sprite and the back sprite that receives the
        /// next art before a cross-fade. Each needs a CanvasGroup.
        /// </summary>
        [SerializeField]
        private WebSprite[] _exclusiveCrewSprites;

        [SerializeField]
        private SeasonPremiumTierOfferDisplay _premiumTierOfferDisplay;

        [SerializeField]
        private TextMeshProUGUI _exclusiveCrewName;
        /// <summary>
        /// UpdateRarityStars indexes this array from 0 to 4, so it needs at least five stars.
        /// </summary>
        [SerializeField]
        private GameObject[] _rarityStars;

        private List<Season.Season.ExclusiveCrewDescription> _exclusiveCrew;
        /// <summary>
        /// Index into _exclusiveCrew of the crew currently named on screen. It wraps with the list
        /// length.
        /// </summary>
        private int _artIndex;

        private TierListSource _listSource;

        [SerializeField]
        private float _tweenDelay;
        [SerializeField]
        private float _tweenFadeOut;
        [SerializeField]
        private float _tweenFadeIn;
        [SerializeField]
        private float _displayChangeDelay;
        [SerializeField]
        private float _cycleRate = 4f;
        /// <summary>
        /// Seconds since the last art swap. It only advances while there are two or more crew.
        /// </summary>
        private float _cycleCounter;
        /// <summary>
        /// Which of the two sprites is visible. The other one is always (index + 1) % 2.
        /// </summary>
        private int _frontSpriteIndex;

        public void Show(UIPanel parent, Season.Season season)
        {
            gameObject.SetActive(true);
            _seasonProgressDisplay.Show(parent, season);
            _listSource = new TierListSource(season, _seasonProgressDisplay);
            var actionable = season.ActionableThreshold();
            // Centres on the actionable tier's index, or on tier 0 when there is none.
            _tierRoot.SetSourceAndCenterOn(_listSource, actionable != null ? actionable.Index : 0);
            _artIndex = 0;
            _cycleCounter = 0;
            _frontSpriteIndex = 0;
            _exclusiveCrew = season.exclusiveCrew;
            // Requires at least one exclusive crew entry. The second sprite is preloaded only when
            // a second crew exists.
            _exclusiveCrewSprites[0].ImageRef = _exclusiveCrew[0].fullBody;
            if(_exclusiveCrew.Count > 1)
            {
                _exclusiveCrewSprites[1].ImageRef = _exclusiveCrew[1].fullBody;
            }
            // Resets the pair so that sprite 0 is fully visible and sprite 1 is transparent,
            // matching _frontSpriteIndex = 0.
            _exclusiveCrewSprites[_frontSpriteIndex].GetComponent<CanvasGroup>().alpha = 1f;
            var currentBackSpriteInd = (_frontSpriteIndex + 1) % 2;
            _exclusiveCrewSprites[currentBackSpriteInd].GetComponent<CanvasGroup>().alpha = 0f;
            _exclusiveCrewName.text = _exclusiveCrew[_artIndex].name;
            UpdateRarityStars();

            _premiumTierOfferDisplay.Show(season);

            TriggerTutorialEvents(season);
        }

        public void Hide()
        {
            // The list drops its source before the source unsubscribes from its events and clears
            // its season.
            _tierRoot.SetSource(null);
            if (_listSource != null)
            {
                _listSource.Dispose();
                _listSource = null;
            }

            gameObject.SetActive(false);
        }

        private void Update() {
            // Short-circuiting means the counter only grows when there is more than one crew. With
            // _cycleRate 4, a swap happens once at least four seconds have accumulated.
            if (_exclusiveCrew != null && _exclusiveCrew.Count > 1 && (_cycleCounter += Time.deltaTime) >= _cycleRate) {
                _cycleCounter = 0f;
                // With three crew the index runs 0, 1, 2, 0.
                _artIndex = (_artIndex + 1) % _exclusiveCrew.Count;

                var currentBackSpriteInd = (_frontSpriteIndex + 1) % 2;
                WebSprite frontSprite = _exclusiveCrewSprites[_frontSpriteIndex];
                WebSprite backSprite = _exclusiveCrewSprites[currentBackSpriteInd];
                CanvasGroup frontIND = frontSprite.GetComponent<CanvasGroup>();
                CanvasGroup backIND = backSprite.GetComponent<CanvasGroup>();

                // The hidden sprite receives the next art and then becomes the front. The next
                // cycle therefore loads into the sprite that is fading out now.
                backSprite.ImageRef = _exclusiveCrew[_artIndex].fullBody;
                _frontSpriteIndex = currentBackSpriteInd;

                Sequence tween = DOTween.Sequence();
                // Join runs both fades in parallel: the old front fades out over _tweenFadeOut
                // while the new front fades in over _tweenFadeIn after _tweenDelay.
                tween.Append(frontIND.DOFade(0f, _tweenFadeOut).SetEase(Ease.InSine));
                tween.Join(backIND.DOFade(1, _tweenFadeIn).SetEase(Ease.InSine).SetDelay(_tweenDelay));

                StartCoroutine(ChangeExclusiveCrewDisplay());
            }
        }

        /// <summary>
        /// Waits _displayChangeDelay so the name and stars change partway through the cross-fade
        /// instead of at its start. It reads _artIndex at that later moment.
        /// </summary>
        IEnumerator ChangeExclusiveCrewDisplay()
        {
            yield return new WaitForSeconds(_displayChangeDelay);
            _exclusiveCrewName.text = _exclusiveCrew[_artIndex].name;
            UpdateRarityStars();
        }

        private void UpdateRarityStars()
        {
            for (int i = 0; i < 5; ++i)
            {
                // A star shows when its index is below maxRarity. For example, maxRarity 3 lights
                // stars 0, 1 and 2.
                _rarityStars[i].SetActive(i < _exclusiveCrew[_artIndex].maxRarity);
            }
        }

        private void TriggerTutorialEvents(Season.Season season)
        {
            TutorialStateMachineManager stateManager = TutorialStateMachineManager.Instance;
            // The panel-open event fires on every Show.
            stateManager.FireEvent(new Dictionary<string, string>() { { "event", "seasons_panel_open" } });

            // A configured threshold of zero or less disables this event. With a threshold of 3,
            // it fires once three or more tier thresholds are met.
            if (Account.Instance.environment.season123TierThreshold > 0)
            {
                if (season.NumTierThresholdsMet >= Account.Instance.environment.season123TierThreshold)
                {
                    stateManager.FireEvent(new Dictionary<string, string>() { { "event", "seasons_tier_threshold" } });
                }
            }

            // The no-premium variant is only considered while the season lacks premium
            // entitlement.
            if (!season.HasPremiumEntitlement())
            {
                if (Account.Instance.environment.season123NoPremiumTierThreshold > 0)
                {
                    if (season.NumTierThresholdsMet >= Account.Instance.environment.season123NoPremiumTierThreshold)
                    {
                        stateManager.FireEvent(new Dictionary<string, string>() { { "event", "seasons_tier_threshold_no_premium" } });
                    }
                }
            }
        }
    }
}
