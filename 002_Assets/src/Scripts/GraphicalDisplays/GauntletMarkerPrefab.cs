/*
 * Drives the gauntlet entry marker. Setup shows it only when the environment enables the gauntlet,
 * sets the feature unlock display, and wires the button to open GauntletPanel or, below the unlock
 * level, show an error naming that level. When unlocked, Setup also calls Gauntlet.UpdateGauntlet
 * with an empty callback. UpdatePips sets the notification count, and Start hides the timer group
 * and the animating object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Events = UnityEngine.Events;

public class GauntletMarkerPrefab : MonoBehaviour {
    /// <summary>
    /// Feature key used both for the unlock display and for the unlock-level lookup.
    /// </summary>
    private const string kFeatureUnlock = "gf_gauntlet";

    public Button button;
    public TMPro.TextMeshProUGUI timeTxt;
    public CanvasGroup timeGroup;
    public GameObject iconObj;
    public GameObject animatingObj;
    public NotificationIcon notification;

    public CanvasGroup overallGroup;

    private int _requiredLevel;

    ///////////////////////////////////////////////////////
    public void Setup() {
        if (Account.Instance.environment.gauntletEnabled) {
            EnableMarker(true);
            notification.SetCount(0);
            FeatureUnlockDisplay featureUnlockDisplay = GetComponentInChildren<FeatureUnlockDisplay>();
            if (featureUnlockDisplay != null) {
                featureUnlockDisplay.SetFeatureUnlock(kFeatureUnlock);
            }
            button.onClick.AddListener(() => {

                if (!IsLocked()) {
                    UIMgr.Instance.GotoPanel(typeof(GauntletPanel));
                }
                else {
                    // Looked up again at click time; with an unlock level of 10, the format string
                    // receives 10 as its first argument.
                    int requiredLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(kFeatureUnlock);
                    string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                    string format = LanguageManager.instance.GetValue("GauntletLockedError");
                    string message = string.Format(format, requiredLevel);
                    ErrorPanel.DoStandardError(title, message);
                }
            });

            if (!IsLocked()) {
                Gauntlet.UpdateGauntlet(noOp, false);
            }
        } else {
            EnableMarker(false);
        }
    }

    private void noOp() {
    }

    public void UpdatePips(int count) {
        notification.SetCount(count);
    }

    /// <summary>
    /// Locked while the character's level is below the feature's unlock level, so at level 10 with
    /// an unlock level of 10 it is open.
    /// </summary>
    private bool IsLocked() {
        int requiredLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(kFeatureUnlock);
        return Account.Instance.character.level < requiredLevel;
    }

    private void Start() {
        timeGroup.alpha = 0;
        animatingObj.SetActive(false);
    }

    private void Update() {

    }

    private void EnableMarker(bool enable) {
        overallGroup.gameObject.SetActive(enable);
    }
}
