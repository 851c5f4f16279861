/*
 * The main menu panel. It sends its buttons to other panels and shows badge counts for mail,
 * friend requests, buildable ships and claimable vault milestones. It also handles screen
 * recording, Google Play achievements and quitting. OnEnter wires click listeners and subscribes
 * to mailbox and ship-schematic events each time the panel opens, and OnExit removes them so the
 * next open adds each listener once. Most navigation buttons go to a target panel and then close
 * this one, and every button except closePanelButton is null-checked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Trollpants.CloudOnce;
using TalreRia;

public class MenuPanel : UIPanel {
	public Button closePanelButton;

	public Button shipButton;
	public Button buildChangeShipButton;
	public Button mailButton;
	public Button friendsButton;
	public Button settingsButton;
	public Button inventoryButton;
	public Button supportButton;
	public Button helpCenterButton;
	public Button communityButton;
	public Button googlePlayButton;
	public Button quitButton;
	public Button vaultButton;

	public TextMeshProUGUI recordingText;
	public Button recordVideoButton;
	public CanvasGroup recordingCanvas;
	public CanvasGroup stoppedCanvas;

	public NotificationIcon mailNotification;
	public NotificationIcon friendsNotification;
	public NotificationIcon itemNotification;
	
	public NotificationIcon buildShipsNotification;
	public NotificationIcon pvpNotification;
	public NotificationIcon cryoNotification;

	/// <summary>
	/// Puts this panel on UIMgr's panel layer.
	/// </summary>
	public override UIMgr.LayerNames Layer {
		get { return UIMgr.LayerNames.Panel; }
	}
	
	private void Start() {
	}

	/// <summary>
	/// Changes the canvases only when a record button is assigned.
	/// </summary>
	private void OnRecordingStarted() {
		if (recordVideoButton != null) {
			recordingCanvas.SetVisible( true );
			stoppedCanvas.SetVisible( false );
		}
	}

	private void OnRecordingStopped() {
		if (recordVideoButton != null) {
			recordingCanvas.SetVisible( false );
			stoppedCanvas.SetVisible( true );
		}
	}

	/// <summary>
	/// Starts recording without the microphone and closes the menu, or stops a recording already
	/// running.
	/// </summary>
	void OnVideoButtonPressed() {
		if (!ReplayKit.GetIsRecording()) {
			ReplayKit.StartRecording(false); // Start recording without mic
			Close();
		} else {
			ReplayKit.StopRecording();
		}
	}

	private void OnRecordingPreviewReady() {
		// There is a video recording available that can be discarded
		// or displayed.  Your app should ask whether the player would
		// like to see the preview.

		ConfirmationPopupPanel.Build()
			.Title( "Video Preview Ready!" )
			.Message( "Your video is ready. Press confirm to edit, save or share!" )
			.UseBigConfirm( true )
			.OnConfirm( ReplayKit.DisplayRecording )
			.OnCancel( ReplayKit.DiscardRecording )
			.Show();
	}

	private void OnMailboxChanged() {
		// The mail badge leaves out friend mail. Example: 7 received with 2 friend reasons gives
		// mail 5 and friends 2; null counts or reasons set both to 0.
		Mailbox.Counts counts = Account.Instance.mailboxCounts;
		if (counts != null && counts.reasons != null) {
			mailNotification.SetCount( counts.received - counts.reasons.friends );
			friendsNotification.SetCount( counts.reasons.friends );
		} else {
			mailNotification.SetCount( 0 );
			friendsNotification.SetCount( 0 );
		}
		// The item badge is set to zero each time mail counts change.
		itemNotification.SetCount( 0 );
	}

	void OnGoogleButtonPressed() {
		// When already signed in the overlay opens directly. Otherwise it authenticates first,
		// then saves the access token to the server only if one is loaded and the cloud copy is
		// empty, and then opens the overlay; on failure nothing is shown.
		if (Cloud.Provider.IsSignedIn) {
			Cloud.Provider.Achievements.ShowOverlay();
		} else {
			GooglePlayGames.PlayGamesPlatform.Instance.Authenticate((bool success) => {
				// handle success or failure
				if(success) {
					// if GooglePlay is available save user access tokens on our server
					if (AccessToken.IsTokenLoaded && AccessToken.IsCloudEmpty) {
						AccessToken.SaveInstance(AccessToken.TokenInstance);
					}
					Cloud.Provider.Achievements.ShowOverlay();
				}
			});
		}
	}

	//-------------------------------------
	// Quitting
	//-------------------------------------
	void OnQuitButtonPressed() {
		string title = LanguageManager.Get("QuitConfirmTitle");
		string text = LanguageManager.Get("QuitConfirmMessage");
		// When the confirmation popup is not available, the standard error panel is used instead,
		// with DoQuit passed as its callback.
		if (ConfirmationPopupPanel.IsAvailable()) {
			ConfirmationPopupPanel.Build()
				.UseBigConfirm(true)
				.Title( title )
				.Message( text )
				.OnConfirm( DoQuit )
				.Show();
		} else {
			ErrorPanel.DoStandardError( title, text, DoQuit, null );
		}
	}

	void DoQuit() {
		Application.Quit();
	}

	//-------------------------------------
	// Enter / Exit
	//-------------------------------------
	protected override void OnEnter() {
		base.OnEnter();
		// The close button toggles this panel's own type through UIMgr.
		closePanelButton.onClick.AddListener(() => { UIMgr.Instance.TogglePanel(GetType()); });

		// Subscribes, then calls once so the badges match the current counts.
		Account.Instance.mailboxCounts.OnCountChanges += OnMailboxChanged;
		OnMailboxChanged();
		ShipSchematicManager.instance.BuildableShipsChanged += OnShipSchematicsCountChanged;
		OnShipSchematicsCountChanged();

		if (helpCenterButton != null) {
			// The listener is added and the button shown only when the environment enables the
			// help center.
			if (Account.Instance.environment.helpCenterButtonEnabled) {
				helpCenterButton.onClick.AddListener(HelpCenter);
			}
			helpCenterButton.gameObject.SetActive( Account.Instance.environment.helpCenterButtonEnabled );
		}
		if(vaultButton != null) {
			// Only hides the vault button; nothing here shows it again.
			if(!Account.Instance.environment.stasisVaultEnabled) {
				vaultButton.gameObject.SetActive(false);
			}
		}
		if(googlePlayButton != null) {
			if(GooglePlayAvailability.IsAvailable()) {
				googlePlayButton.gameObject.SetActive(true);
				googlePlayButton.onClick.AddListener(OnGoogleButtonPressed);
			} else {
				googlePlayButton.gameObject.SetActive(false);
			}
		}
		if (quitButton != null) {
			// The quit button is hidden each time the menu opens.
			quitButton.gameObject.SetActive( false );
		}
		if (supportButton != null) {
			supportButton.onClick.AddListener(()=> {
				UIMgr.Instance.GotoPanel(typeof(ContactSupportPanel));
				Close();
			});
		}

		if (shipButton != null) {
			FeatureUnlockDisplay featureUnlockComponent = shipButton.GetComponentInChildren<FeatureUnlockDisplay>();
			if (featureUnlockComponent != null) {
				featureUnlockComponent.SetFeatureUnlock("gf_shipslotting");
			}
			// The level is checked on each click; at or above the unlock level the menu closes,
			// and below it an error shows the required level.
			shipButton.onClick.AddListener(()=> {
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shipslotting");
				if (Account.Instance.character.level >= unlockLevel) {
					UIMgr.Instance.ClosePanel<MenuPanel>();
				} else {
					string titleText = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string format = LanguageManager.instance.GetValue("ShipSlottingOpenError");
					string errorText = string.Format(format, unlockLevel);
					ErrorPanel.DoStandardError(titleText, errorText, null, null);
				}
			});
		}

		if (buildChangeShipButton != null) {
			buildChangeShipButton.onClick.AddListener(()=> {
				UIMgr.Instance.GotoPanel(typeof(ShipSelectPanel));
				UIMgr.Instance.ClosePanel<MenuPanel>();
			});
		}
		if (settingsButton != null) {
			settingsButton.onClick.AddListener(()=> {
				UIMgr.Instance.GotoPanel(typeof(SettingsPanel));
				UIMgr.Instance.ClosePanel<MenuPanel>();
			});
		}
		if (mailButton != null) {
			mailButton.onClick.AddListener(()=> {
				UIMgr.Instance.GotoPanel(typeof(MailPanel));
				UIMgr.Instance.ClosePanel<MenuPanel>();
			});
		}
		if (friendsButton != null) {
			friendsButton.onClick.AddListener(()=> {
				UIMgr.Instance.GotoPanel(typeof(FriendPanel));
				UIMgr.Instance.ClosePanel<MenuPanel>();
			});
		}

		if (inventoryButton != null) {
			inventoryButton.onClick.AddListener(()=> {
				UIMgr.Instance.GotoPanel(typeof(ItemsInventoryPanel));
				UIMgr.Instance.ClosePanel<MenuPanel>();
			});
		}

		if(vaultButton != null) {
			// The vault badge is set once per open from ClaimableMilestones, not updated by any
			// event.
			cryoNotification.SetCount(Account.Instance.character.ClaimableMilestones());
			vaultButton.onClick.AddListener(()=> {
				StasisVaultPanel.OpenPanel(null);
				UIMgr.Instance.ClosePanel<MenuPanel>();
			});
		}
	}

	void HelpCenter() {
		Application.OpenURL( "https://helpcenter.example/hc/en-us" );
	}

	void OnShipSchematicsCountChanged() {
		// Shows the number of ships that are ready to build on the badge.
		int buildableShips = ShipSchematicManager.instance.readyToBuildCount;
		buildShipsNotification.SetCount( buildableShips );
	}

	protected override void OnExit() {
		// Mirrors the subscriptions made in OnEnter.
		Account.Instance.mailboxCounts.OnCountChanges -= OnMailboxChanged;
		ShipSchematicManager.instance.BuildableShipsChanged -= OnShipSchematicsCountChanged;
		ReplayKit.RecordingStarted -= OnRecordingStarted;
		ReplayKit.RecordingStopped -= OnRecordingStarted;

		// RemoveAllListeners removes the listeners added at runtime in OnEnter, so reopening does
		// not stack click handlers.
		closePanelButton.onClick.RemoveAllListeners();
		if (shipButton != null) shipButton.onClick.RemoveAllListeners();
		if (mailButton != null) mailButton.onClick.RemoveAllListeners();
		if (friendsButton != null) friendsButton.onClick.RemoveAllListeners();
		if (inventoryButton != null) inventoryButton.onClick.RemoveAllListeners();
		if (settingsButton != null) settingsButton.onClick.RemoveAllListeners();
		if (recordVideoButton != null) recordVideoButton.onClick.RemoveAllListeners();
		if (supportButton != null) supportButton.onClick.RemoveAllListeners();
		if (buildChangeShipButton != null) buildChangeShipButton.onClick.RemoveAllListeners();
		
		if (googlePlayButton != null) googlePlayButton.onClick.RemoveAllListeners();
		if (quitButton != null) quitButton.onClick.RemoveAllListeners();
		if (helpCenterButton != null) helpCenterButton.onClick.RemoveAllListeners();
		if (vaultButton != null) vaultButton.onClick.RemoveAllListeners();
	}

}
