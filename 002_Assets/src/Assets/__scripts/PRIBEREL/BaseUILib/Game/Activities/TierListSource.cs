/*
 * Feeds season tiers to the virtual list. Count is the tier count, and SetItem binds a row's
 * SeasonTierDisplay to a tier index. It caches the season's premium entitlement and raises
 * OnUpdate on season changes and entitlement updates; each bound row uses that event to re-render.
 * Dispose unsubscribes and clears the season, after which Count and SetItem would fail, so the
 * list must be detached first.
 */
using System;
using ZentaLor.Payments;
using TMPro;
using UnityEngine;
using VirtualList;

namespace Game.Activities {
    public class TierListSource : IDisposable, IListSource {
        private Season.Season _season;
        private SeasonProgressDisplay _progressDisplay;
        private bool _hasPremiumEntitlement;

        public event Action OnUpdate;

        public bool HasPremiumEntitlement {
            get {
                return _hasPremiumEntitlement;
            }
        }

        public TierListSource(Season.Season season, SeasonProgressDisplay progressDisplay) {
            _season = season;
            _season.OnChanged += AfterUpdate;
            _progressDisplay = progressDisplay;

            Account.Instance.entitlements.OnEntitlementsUpdated += OnEntitlementsUpdated;
            // Initialises the cached flag. OnUpdate has no listeners yet at this point.
            OnEntitlementsUpdated();
        }

        private void OnEntitlementsUpdated() {
            _hasPremiumEntitlement = _season.HasPremiumEntitlement();
            AfterUpdate();
        }

        private void AfterUpdate() {
            if (OnUpdate != null) {
                OnUpdate();
            }
        }

        public int Count {
            get { return _season.tiers.Length; }
        }

        public void SetItem(GameObject view, int index) {
            // The view must carry a SeasonTierDisplay component.
            var display = view.GetComponent<SeasonTierDisplay>();
            display.Set(this, _season, _progressDisplay, index);
        }

        public void Dispose() {
            _season.OnChanged -= AfterUpdate;
            _season = null;
            Account.Instance.entitlements.OnEntitlementsUpdated -= OnEntitlementsUpdated;
        }
    }
}
