/*
 * Row variant for a monthly card. SetupUI looks up the owned entitlement for the activity's offer.
 * If the card is owned, it shows the days left and a countdown to the close of the claim window;
 * for the unowned currency card, it shows a purchase prompt. SetupUI also re-subscribes itself to
 * entitlement updates. When the claim window closes, the row shows refresh text and asks for fresh
 * entitlements two seconds later.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalvoLio.Uogd;

using Coroutine = System.Collections.IEnumerator;

namespace Game.Activities {
  public class MonthlyCardActivityDisplay : ActivityDisplay {

    [SerializeField]
    TimerDisplay _timerDisplay;

    Entitlements.Entitlement _entitlement;

    protected override void Start() {
      base.Start();
      _slotArt.ImageRef = new ImageRef("daily_activities/activities_monthly_default");
      icon.ImageRef = new ImageRef("currency/monthly_deal");
    }

    protected override void Cleanup() {
      base.Cleanup();
      _timerDisplay.Clear();
      _entitlement = null;
      Account.Instance.entitlements.OnEntitlementsUpdated -= SetupUI;
    }

    protected override void SetupUI() {
      MonthlyOffer offer = _activity.MonthlyOffer;
      // This must run before SetButtonOrClaim, which reads _entitlement.
      _entitlement = Account.Instance.entitlements.FindOwnedDetailed(offer.ent_collect);

      SetButtonOrClaim();
      reward.Set(_activity.rewards[0], true, null);

      if (_entitlement != null) {
        string days_left = _entitlement.GetParam("ecount");
        description.SetTextLocalized(offer.monthly_card_title_with_day, days_left);

        // The countdown label uses the next-claim text once today's reward is claimed and the
        // available text otherwise, with the time placed at {0}.
        var extraFormat = LanguageManager.Get(_entitlement.IsClaimed ? offer.nextClaim_str : offer.available_str) + " {0}";
        _timerDisplay.Set(_entitlement.cwinTimeTillClose, OnClaimWindowComplete, null, extraFormat);

      } else if (offer == MonthlyOffer.Currency) {
        description.SetTextLocalized(offer.purchase_title_str);
        _timerDisplay.ValueTxt.SetTextLocalized(offer.purchase_desc_str);
      }

      Account.Instance.entitlements.OnEntitlementsUpdated -= SetupUI;
      Account.Instance.entitlements.OnEntitlementsUpdated += SetupUI;
    }

    /// <summary>
    /// No entitlement means the action button, which opens the currency store. A granted
    /// entitlement can be claimed, and one that is owned but not granted shows no button.
    /// </summary>
    protected override void SetButtonOrClaim() {
      if (_entitlement == null) {
        SetInProgress();
      } else if (_entitlement.IsGranted) {
        SetClaimable();
      } else {
        SetDisabled();
      }
    }

    protected override void OnActionClick() {
      _parent.Panel.Close();
      CurrencyStorePanel.OpenCurrency();
    }

    /// <summary>
    /// Purchase activities are sent to the store, and daily-collect activities send the claim for
    /// the Currency card.
    /// </summary>
    protected override void Claim() {

      if (_activity.category == DailyActivity.Category.purchase_monthly_card) {
        OnActionClick();
      }

      if (_activity.category == DailyActivity.Category.monthly_card_daily_collect) {
        ClaimRequest(MonthlyOffer.Currency.key);
      }
    }

    private void ClaimRequest(string key) {
      UIMgr.Instance.IsUILocked = true;
      CommerceMessages.ClaimMonthlyCardReward(UIMgr.UnlockUIOnResponse,
                                              ErrorPanel.DoStandardErrorUnlockUI,
                                              key);
    }

    void OnClaimWindowComplete() {
      SetDisabled();
      description.SetTextLocalized(_activity.MonthlyOffer.title_str);
      _timerDisplay.ValueTxt.SetTextLocalized(_activity.MonthlyOffer.refresh_str);
      StartCoroutine(WaitAndRefreshEntitlements());
    }

    private Coroutine WaitAndRefreshEntitlements() {
      yield return Yielders.Seconds(2);
      EntitlementMessages.RefreshEntitlements();
    }
  }
}
