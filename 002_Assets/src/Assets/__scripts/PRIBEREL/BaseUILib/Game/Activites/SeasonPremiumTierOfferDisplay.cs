/*
 * Shows the premium-track offer for a season only when the player lacks premium entitlement and
 * the premium store is available; otherwise it hides itself. In the offer case it first subscribes
 * a one-shot handler to the buy button's purchase success. It then asks the commerce service for
 * active offers, and OnActiveOffers shows the button only when the season finds a matching
 * listing.
 */
using UnityEngine;

namespace Game.Activities {
    public class SeasonPremiumTierOfferDisplay : MonoBehaviour {
        [SerializeField]
        private SimpleOfferBuyButton _buyButton;
        [SerializeField]
        private GameObject _premiumLockOverlay;

        private Season.Season _season;

        public void Show(Season.Season season) {
            _season = season;

            if (season.HasPremiumEntitlement()) {
                // If we have premium entitlement, it's enabled and we can hide the display
                gameObject.SetActive(false);
                _premiumLockOverlay.SetActive(false);
            } else if (season.PremiumStoreAvailable()) {
                System.Action unlockPremiumTrack = null;
                // The delegate is declared first so the lambda can refer to itself. On its first
                // success it unsubscribes itself, then hides the offer and the lock overlay.
                unlockPremiumTrack = () => {
                    _buyButton.OnIAPSuccess -= unlockPremiumTrack;
                    gameObject.SetActive(false);
                    _premiumLockOverlay.SetActive(false);
                };
                _buyButton.OnIAPSuccess += unlockPremiumTrack;

                var config = ConfigFromServer.Instance.platform;
                var service = new ZentaLor.Payments.CommerceService(Config.GetString("platform"), config.realm.cid, config.realm.pid);
                service.GetActiveOffers(Account.Instance, OnActiveOffers);
            } else {
                gameObject.SetActive(false);
            }
        }

        private void OnActiveOffers(ZentaLor.Payments.CommerceService.GetOffersResponse response) {
            // Runs when the offer request completes, so it uses the season stored by the latest
            // Show.
            var listing = _season.FindListing(response.stores);

            if (listing == null) {
                _buyButton.gameObject.SetActive(false);
            }
            else {
                _buyButton.gameObject.SetActive(true);

                _buyButton.Set(listing);
            }
        }
    }
}
