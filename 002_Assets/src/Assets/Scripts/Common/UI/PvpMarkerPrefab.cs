/*
 * Marker for PvP ship battles whose button opens the divisions panel when the captain meets the
 * feature's unlock level, or an error naming that level otherwise. While enabled, and only if the
 * environment has PvP on, it updates each second from the shared notification tick. It shows a
 * countdown until PvP opens or a ticket becomes spendable, or else an animated icon with a badge
 * when tickets remain. Setup only wires the button, while OnEnable subscribes to the tick and
 * OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using TalreRia;

public class PvpMarkerPrefab : MonoBehaviour {
    private const string kFeatureUnlock = "gf_pvp_ship_battle";

    public Button button;
    public TextMeshProUGUI timeTxt;
    public CanvasGroup timeGroup;
    public GameObject iconObj;
    public GameObject animatingObj;

    public NotificationIcon notification;

    public CanvasGroup overallGroup;
    Character _character;
    Character.Tickets _tickets;
    int _requiredLevel;

    static UnityAction bpt;

    public void Setup() {
        var unlock = GetComponentInChildren<FeatureUnlockDisplay>();
        if (unlock != null) {
            unlock.SetFeatureUnlock(kFeatureUnlock);
        }

        button.onClick.AddListener(() => {
            // The unlock level is read at click time; _requiredLevel is filled only in OnEnable.
            var requiredLevel =
                ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(kFeatureUnlock);
            if (Account.Instance.character.level >= requiredLevel) {
                UIMgr.Instance.GotoPanel(typeof(PvpDivisionsPanel));
                return;
            }

            var title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
            var needLevelMsg = LanguageManager.instance.GetValue("PVPShipBattleOpenError");
            string message = string.Format(needLevelMsg, requiredLevel);
            ErrorPanel.DoStandardError(title, message, null, null);
        });
    }

    void Start() {
    }

    void OnEnable() {
        _character = Account.Instance.character;
        // With PvP off, the marker is hidden and no tick subscription is made.
        if (!Account.Instance.environment.pvpEnabled) {
            if (overallGroup != null) {
                overallGroup.SetVisible(false);
            }

            return;
        }

        overallGroup.SetVisible(true);
        _tickets = _character.pvpTickets;
        _requiredLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(kFeatureUnlock);
        Notification.instance.EverySecond += UpdateTimer;
        UpdateTimer();
    }

    void OnDisable() {
        // Skipped when Notification.exists is false, so no unsubscribe is attempted then.
        if (Notification.exists) {
            Notification.instance.EverySecond -= UpdateTimer;
        }

        _tickets = null;
        _character = null;
    }

    void UpdateTimer() {
        bool showTime = true;
        bool showNotification = false;

        if (_character.pvpTimer != null) {
            _character.pvpTimer.CheckForRefresh();
        }

        // Branch order sets priority: below the unlock level, the timer and animation are hidden.
        // Next comes the countdown to PvP opening, then the ticket countdown. Otherwise the icon
        // animates and the badge shows if any tickets remain.
        if (_character.level < _requiredLevel) {
            showTime = false;
            animatingObj.SetActive(false);
        }
        else if (_character.pvpTimer != null && !_character.pvpTimer.pvpAllowed) {
            timeTxt.text = _character.pvpTimer.changesAt.FormatSecondsFromNow();
        }
        else if (_tickets.spendIn.IsIncomplete) {
            timeTxt.text = _tickets.spendIn.FormatSecondsFromNow();
        }
        else {
            showTime = false;
            showNotification = _tickets.Balance > 0;
        }

        timeGroup.SetVisible(showTime);
        iconObj.SetActive(showTime);
        // The animation shows only when no countdown is displayed and the level requirement is
        // met.
        animatingObj.SetActive(!showTime && _character.level >= _requiredLevel);

        if (notification != null) {
            // Passing 1 or 0 makes NotificationIcon act as a plain show-or-hide badge.
            notification.SetCount(showNotification ? 1 : 0);
        }
    }
}
