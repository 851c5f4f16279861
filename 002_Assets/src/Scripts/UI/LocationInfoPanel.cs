/*
 * Drives the location strip of the UI. It shows the current place's name, switches between the
 * planet buttons, the scan panel and a back button, and only opens the scan and shuttle buttons
 * once the captain's level is high enough. Setup wires the click listeners and subscribes to the
 * character's location, destination, shuttle and item events. CleanUp removes those same
 * subscriptions and the per-second shuttle timer, so it should follow each Setup. Visibility lives
 * in CanvasGroups toggled through SetVisible, and ShowPlanets is the resting state that location
 * changes, the back button and a started scan all return to.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalreRia;

public class LocationInfoPanel : MonoBehaviour {
	public CanvasGroup canvas;
	public Button backBtn;
	public CanvasGroup backBtnCanvas;
	public CanvasGroup buttonsCanvas;
	public CanvasGroup locationTextCanvas;
	public TextMeshProUGUI txtOrbitalName;
	public Button openScanBtn;
	public ScanButtonPanel scanBtnPanel;
	public CanvasGroup scanPanelCanvas;
	public Button shuttleBtn;
	public NotificationIcon shuttleNotification;
	public TextMeshProUGUI shuttleTimeTxt;
	public CanvasGroup shuttleTimeGroup;
	public UIPulse shuttlePulse;
	
	/// <summary>
	/// Each call adds the click listeners and character subscriptions again, so one Setup pairs
	/// with one CleanUp.
	/// </summary>
	public void Setup() {
		buttonsCanvas.SetVisible(true);
		scanPanelCanvas.SetVisible(false);
		shuttleTimeGroup.SetVisible(false);

		backBtn.onClick.AddListener(ShowPlanets);

		FeatureUnlockDisplay featureUnlockComponent = null;
		if (openScanBtn != null) {
			featureUnlockComponent = openScanBtn.GetComponentInChildren<FeatureUnlockDisplay>();
			if (featureUnlockComponent != null) {
				featureUnlockComponent.SetFeatureUnlock("gf_scanning");
			}
			// The unlock level is read on every click rather than once at setup. Example: with an
			// unlock level of 5 and a captain at level 4, the error text is formatted with 5.
			openScanBtn.onClick.AddListener(() => {
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_scanning");
				if (Account.Instance.character.level >= unlockLevel) {
					ShowScan();
				} else {
					string titleText = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string formattedString = LanguageManager.instance.GetValue("ScanningOpenErrorText");
					string errorText = string.Format(formattedString, unlockLevel);
					ErrorPanel.DoStandardError(titleText, errorText, null, null);
				}
			});
			if (scanBtnPanel != null) {
				// Starting a scan from the scan panel drops the view back to the planet buttons.
				scanBtnPanel.onScanStarted = ShowPlanets;
			}
		}

		// OnLocationChanged fills in the place name and calls ShowPlanets. ShowUndiscovered then
		// hides the buttons and shows the back button, and the final ShowPlanets restores the
		// resting layout, so the lasting effect of ShowUndiscovered here is hiding the scan
		// tutorial highlight.
		OnLocationChanged();
		ShowUndiscovered();
		ShowPlanets();

		Character c = Account.Instance.character;
		c.LocationChanged += OnLocationChanged;
		c.DestinationChanged += OnTravelBegin;

		if (shuttleBtn != null) {
			featureUnlockComponent = shuttleBtn.GetComponentInChildren<FeatureUnlockDisplay>();
			if (featureUnlockComponent != null) {
				featureUnlockComponent.SetFeatureUnlock("gf_shuttleadventures");
			}
			shuttleBtn.onClick.AddListener(()=> {
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
				if (Account.Instance.character.level >= unlockLevel) {
					new CustomEvent(this, "action_click")
						.Category("faction_button").Send();
					UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
				} else {
					string titleText = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string format = LanguageManager.instance.GetValue("ShuttleAdventuresOpenError");
					string errorText = string.Format(format, unlockLevel);
					ErrorPanel.DoStandardError(titleText, errorText, null, null);
				}
			});
		}
		// Both handlers are removed again in CleanUp.
		Account.Instance.character.ShuttlesChanged += RefreshShuttlesNotifications;
		Account.Instance.character.ItemsChanged += RefreshShuttlesNotifications;
		// Refreshing once here sets the badge and timer before any shuttle or item event arrives.
		RefreshShuttlesNotifications();
	}

	public void CleanUp() {
		Character c = Account.Instance.character;
		c.LocationChanged -= OnLocationChanged;
		c.DestinationChanged -= OnTravelBegin;
		Account.Instance.character.ShuttlesChanged -= RefreshShuttlesNotifications;
		Account.Instance.character.ItemsChanged -= RefreshShuttlesNotifications;
		// Removing a handler from a C# event it was never added to does nothing, so this is
		// harmless when the timer never started.
		Notification.instance.EverySecond -= UpdateShuttleTimer;
	}

	public void ShowScan() {
		if (openScanBtn != null && openScanBtn.IsActive()) {
			// Expects a TutorialHighlight under the scan button whenever that button is active.
			openScanBtn.GetComponentInChildren<TutorialHighlight>().Hide();
		}
		// Refreshes the scan panel's video button before the panel is shown.
		scanBtnPanel.UpdateScanVideoButton();
		buttonsCanvas.SetVisible(false);
		scanPanelCanvas.SetVisible(true);
		backBtnCanvas.SetVisible(true);
	}

	public void HideScan() {
		buttonsCanvas.SetVisible(true);
		scanPanelCanvas.SetVisible(false);
		backBtnCanvas.SetVisible(false);
	}

	/// <summary>
	/// Null-checked throughout, so it is safe to call before every reference is assigned; it leaves
	/// only the back button showing.
	/// </summary>
	private void ShowUndiscovered() {
		if (buttonsCanvas != null) {
			buttonsCanvas.SetVisible(false);
		}
		if (backBtnCanvas != null) {
			backBtnCanvas.SetVisible(true);
		}
		if (scanPanelCanvas != null) {
			scanPanelCanvas.SetVisible(false);
		}
		if (openScanBtn != null && openScanBtn.IsActive()) {
			TutorialHighlight tutorialComponent = openScanBtn.GetComponentInChildren<TutorialHighlight>();
			if (tutorialComponent != null) {
				tutorialComponent.Hide();
			}
		}
	}

	public void ShowPlanets() {
		buttonsCanvas.SetVisible(true);
		backBtnCanvas.SetVisible(false);
		scanPanelCanvas.SetVisible(false);
		locationTextCanvas.SetVisible(true);
	}

	private void OnTravelBegin() {
		if (openScanBtn != null && openScanBtn.IsActive()) {
			openScanBtn.GetComponentInChildren<TutorialHighlight>().Hide();
		}
		// While travelling, the name reads as en route and the planet buttons stay hidden until
		// OnLocationChanged runs.
		txtOrbitalName.text = LanguageManager.Get("EnRoute");
		buttonsCanvas.SetVisible(false);
	}

	private void OnLocationChanged() {
		Location l = Account.Instance.character.location;
		// Takes the display name from the place that matches the character's current location.
		txtOrbitalName.text = l.FindPlace().displayName;
		ShowPlanets();
	}

	public void OnDestinationReached() {
		OnLocationChanged();
	}

	/// <summary>
	/// Chooses between the completed-count badge and the countdown. Example: 0 completed and 2
	/// running with the timer hidden subscribes and shows the timer; 3 completed unsubscribes,
	/// hides it and shows a badge of 3; 0 completed and 0 running with the timer showing hides it.
	/// </summary>
	private void RefreshShuttlesNotifications() {
		int numCompleted = Account.Instance.character.GetCompletedShuttleAdventuresCount();
		int numRunning = Account.Instance.character.NumShuttlesInProgress();
		if (shuttleNotification != null) {
			shuttleNotification.SetCount(numCompleted);
		}
		// switch to timer if there's no completed but at least one running
		if (numCompleted <= 0 && numRunning > 0 && !UIExtensions.IsVisibleInHierarchy(shuttleTimeGroup.gameObject)) {
			Notification.instance.EverySecond += UpdateShuttleTimer;
			// Runs once right away so the text is filled before the first tick.
			UpdateShuttleTimer();
			shuttleTimeGroup.SetVisible( true );
		}
		// switch back to normal button if there's no 
		else if (numCompleted > 0) {
			Notification.instance.EverySecond -= UpdateShuttleTimer;
			shuttleTimeGroup.SetVisible( false );
		}
		else if (numRunning <= 0 && UIExtensions.IsVisibleInHierarchy(shuttleTimeGroup.gameObject)) {
			Notification.instance.EverySecond -= UpdateShuttleTimer;
			shuttleTimeGroup.SetVisible( false );
		}
	}

	private void UpdateShuttleTimer() {
		// Returning early leaves the last text in place.
		if (Account.Instance.character == null) { return; }
		Shuttle shuttle = Account.Instance.character.ShuttleReturningSoonest();
		if (shuttle == null) { return; }
		shuttleTimeTxt.text = shuttle.expires_in.FormatSecondsFromNow();
	}
}
