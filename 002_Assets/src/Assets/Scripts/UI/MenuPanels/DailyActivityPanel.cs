/*
 * Drives one row of the daily activity list, showing a DailyActivity's icon, texts, reward
 * preview, progress bar, countdown and action button. Set fills the row by category: daily
 * rewards, the energy boost window, rank activities, or any other activity. SetupAsMonthlyCard
 * fills it from a monthly card offer instead. Clicking the button either claims through server
 * messages or jumps to the activity's area. A Changed event replays a claim animation and re-runs
 * Set without new listeners, and a Deleted event fades the row out and destroys it. One countdown
 * at a time is kept in the three timer fields and ticked by a once-per-second notification event.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class DailyActivityPrefab :  MonoBehaviour {
	public WebSprite icon;
	public TextMeshProUGUI description;
	public TextMeshProUGUI status;
	public TextMeshProUGUI timerText;
	public TextMeshProUGUI buttonText;

	public Slider progressBar;
	public ItemDisplay reward;

	public DailyActivity activityData;
	public Button actionBtn;
	public Button actionBtnAd;
	public CanvasGroup claimedGroup;
	public Image claimedImg;
	public TextMeshProUGUI claimedTxt;

	public CanvasGroup canvasGroup;
	public Image bgImg;
	public Material[] rarityMaterials;

	/// <summary>
	/// Shared countdown state written by EnableTimer and read by UpdateTimer; a new EnableTimer
	/// call replaces the running countdown and its callback.
	/// </summary>
	string _timerLocKey;
	Timestamp _secondsLeft;
	System.Action _timerCompleteCallback;

	/// <summary>
	/// Maps the row to a band value checked in this order: monthly cards int.MaxValue, daily meta
	/// MaxValue-1, claimable daily rewards MaxValue-2, boost window MaxValue-3, other claimable
	/// MaxValue-4, fully claimed others MinValue+1, and otherwise the activity's own weight.
	/// </summary>
	public int SortOrder
	{
		get
		{
			//Monthly cards always go first
			if((activityData.category == DailyActivity.Category.monthly_card_daily_collect) ||
				(activityData.category == DailyActivity.Category.monthly_card_daily_renewal) ||
				(activityData.category == DailyActivity.Category.purchase_monthly_card))
			{
				return int.MaxValue;
			}

			//Then dailies
			if(activityData.IsDailyMeta()) { return int.MaxValue-1; }

			//Then daily rewards, unless they're claimed, then they just get sorted normally;
			if (activityData.category == DailyActivity.Category.daily_rewards)
			{
				if(activityData.Claimable())
				{
					return int.MaxValue-2;
				}

				// A daily reward that can't be claimed sits at int.MinValue, one below other
				// claimed activities.
				return int.MinValue;
			}

			if (activityData.category == DailyActivity.Category.energy_boost_window)
			{
				return int.MaxValue - 3;
			}

			
			//all other daily activities we check to see if they can claim immedietly
			if (activityData.Claimable()) { return int.MaxValue - 4; }

			//Rewards that have been claimed that aren't monthly cards or dailies go last
			if(activityData.AllRewardsClaimed()) { return int.MinValue+1; }

			//all other activities we return the activity weight
			return activityData.weight;
		}
	}

	void OnDestroy()
	{
		// Listeners are only attached once activityData is set, so a row that was never filled has
		// nothing to unsubscribe.
		if(activityData != null)
		{
			activityData.Changed -= OnActivityChanged;
			activityData.Deleted -= OnActivityDeleted;

			// The exists check keeps unsubscribing from touching the notification instance when
			// that object is already gone.
			if(TalreRia.Notification.exists)
			{
				TalreRia.Notification.instance.EverySecond -= UpdateTimer;
			}

		}

		// Dropping the callback stops a pending timer from running code against a destroyed row.
		_timerCompleteCallback = null;
	}

	/// <summary>
	/// Passing registerListeners as true adds another event subscription and click listener on
	/// every call. OnActivityChanged re-runs this with false, so the row keeps exactly one of each.
	/// </summary>
	public void Set(DailyActivity activity, bool registerListeners = true)
	{
		activityData = activity;
		icon.ImageRef = activity.icon;

		SetDescription();
		SetStatus();

		// The timer starts hidden. Only the boost window branch and a daily reward that was
		// already taken today show it again.
		timerText.gameObject.SetActive(false);

		if(activity.category == DailyActivity.Category.daily_rewards)
		{
			ShowButton();

			SetButtonText();

			//Daily rewards get a special preview
			Reward rewardToDisplay = Account.Instance.character.dailyRewardsState.RewardForToday();
			reward.Set(rewardToDisplay);
			reward.gameObject.SetActive(rewardToDisplay != null);
			progressBar.gameObject.SetActive(false);
			timerText.gameObject.SetActive(false);

			// When today's reward is already taken, a countdown to the next reward replaces the
			// preview.
			if(!Account.Instance.character.CanClaimTodaysDailyReward())
			{
				EnableTimer(Account.Instance.character.dailyRewardsState.timeUntilNextReward, "DailyMissions_DailyRewardTimer");
				reward.gameObject.SetActive(false);
			}
		}
		else if (activity.category == DailyActivity.Category.energy_boost_window)
		{
			ShowButton();
			SetButtonText();
			progressBar.gameObject.SetActive(false);
			timerText.gameObject.SetActive(true);
			SetBoostWindow();
		}
		else if(activity.IsRankActivity())
		{
			//DailyQuests are the same as regular activities, but manually award rewards.
			//They also have special sorting & claim logic (no claim if rank activity is *not* complete
			if(activity.rewards.Length > 0)
			{
				ShowButton();
				SetButtonText();

				reward.Set(activity.rewards[0]);

				// Rank activities have no partial progress: the bar is full when claimable, else
				// empty.
				progressBar.value = activity.Claimable() ? 1 : 0;
			}
			else
			{
				// An activity with no rewards left is shown as already claimed.
				ShowClaimed();
				reward.gameObject.SetActive(false);
				progressBar.value = 1;
			}
		}
		else
		{
			if(activity.rewards.Length > 0)
			{
				ShowButton();
				SetButtonText();

				reward.Set(activity.rewards[0]);
			}
			else
			{
				ShowClaimed();
				reward.gameObject.SetActive(false);
			}

			progressBar.gameObject.SetActive(true);
			// The bar shows progress as a fraction of goal.
			progressBar.value = activity.progress / activity.goal;
		}

		// Rarity values outside the materials array leave the background material unchanged.
		SetRarity(activity.rarity);

		if(registerListeners)
		{
			activity.Changed += OnActivityChanged;
			activity.Deleted += OnActivityDeleted;
			actionBtn.onClick.AddListener(OnActionClick);
			actionBtnAd.onClick.AddListener(OnVideoActionClick);
		}
	}

	/// <summary>
	/// Asks the character's energy for the current or next boost window through ref outputs. During
	/// an active window it cancels the rewarded boost ad and shows the window's local start and end
	/// times with its reward. Before a window it starts a countdown, hides the main button and
	/// offers the ad button when an ad is active and its reward quantity is positive. In any other
	/// case, only the ad button is hidden.
	/// </summary>
	void SetBoostWindow()
	{
		Character.BoostWindow boostWindow = null;
		bool hasWindowStarted = false;
		// Starts at -1, so unless NextBoostWindow reports a positive wait, the countdown branch is
		// skipped.
		int secondsUntilNextWindow = -1;
		Character.ReplayEnergy chroniton = Account.Instance.character.energy;
		chroniton.NextBoostWindow(ref boostWindow, ref hasWindowStarted, ref secondsUntilNextWindow);

		actionBtnAd.gameObject.SetActive(false);

		if (hasWindowStarted && boostWindow != null)
		{
			// Once the window is running, the rewarded boost ad is cancelled and its button stays
			// hidden.
			JalvoLio.Ads.AdContext.Default.CancelActive(VideoAds.stt_rewarded_chroniton_boost);

			timerText.text = LanguageManager.Get("DailyMissions_EnergyBoostFlavor", boostWindow.LocalStartTime.ToString("HH:mm:ss"), boostWindow.LocalEndTime.ToString("HH:mm:ss"));

			reward.gameObject.SetActive(true);
			reward.Set(boostWindow.reward);
		}
		else if (secondsUntilNextWindow > 0)
		{
			// One extra second is added, so the completion callback fires after the reported start
			// rather than at it. That callback re-runs this method and rebuilds the row for the
			// started window.
			EnableTimer(Timestamp.FromOffset(secondsUntilNextWindow + 1), "DailyMissions_EnergyBoostTimer", () =>
			{
				//Because we only want the unlocked-complete button on the end of the timer,
				//not when the activity data must be received from the server, we use our
				//custom callback
				ShowButton();
				SetBoostWindow();
			});

			// The main button stays hidden while waiting; the timer's completion callback calls
			// ShowButton to bring it back.
			actionBtn.gameObject.SetActive(false);

			Reward ccReward = chroniton.videoAdChronitonBoostReward;
			if (ccReward != null && ccReward.quantity > 0 && JalvoLio.Ads.AdContext.Default.IsActive(VideoAds.stt_rewarded_chroniton_boost))
			{
				actionBtnAd.gameObject.SetActive(true);

				reward.gameObject.SetActive(true);
				reward.itemCanvas.alpha = 1;
				reward.Set(ccReward);
			}
			else
			{
				reward.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Handles three cases. An owned entitlement builds the activity from it and shows the claim
	/// button only in the granted state. An unowned currency card builds a purchase prompt. A card
	/// owned under any other offer leaves activityData null.
	/// </summary>
	public void SetupAsMonthlyCard(MonthlyOffer offer)
	{
		ShowButton();

		Entitlements.Entitlement ent = Account.Instance.entitlements.FindOwnedDetailed(offer.ent_collect);
		if(ent != null)
		{
			activityData = DailyActivity.CreateFromMonthlyCard(offer, ent);

			reward.Set(activityData.rewards[0]);

			// The entitlement's ecount parameter is inserted into the localized title format.
			string ecount = ent.GetParam("ecount");
			description.text = LanguageManager.instance.GetValue(offer.monthly_card_title_with_day, ecount);
			status.text = string.Empty;

			timerText.gameObject.SetActive(true);
			progressBar.gameObject.SetActive(false);

 			if(ent.state == "granted")
			{
				actionBtn.gameObject.SetActive(true);
				buttonText.text = LanguageManager.instance.GetValue(offer.claim_str);
			}
			else if(ent.state == "claimed")
			{
				actionBtn.gameObject.SetActive(false);
			}
		}
		else if(offer == MonthlyOffer.Currency)
		{
			activityData = DailyActivity.CreateUnownedMonthlyCard(offer);

			reward.Set(activityData.rewards[0]);

			description.text = LanguageManager.instance.GetValue(offer.purchase_title_str);
			timerText.text = LanguageManager.instance.GetValue(offer.purchase_desc_str);
			buttonText.text = LanguageManager.instance.GetValue(offer.purchase_button_str);

			timerText.gameObject.SetActive(true);
			progressBar.gameObject.SetActive(false);
		}
		else
		{
			//The monthly card is owned, but not for currency
			activityData = null;
		}

		// Clearing first means repeated setup leaves a single OnActionClick handler on the button.
		actionBtn.onClick.RemoveAllListeners();
		actionBtn.onClick.AddListener(OnActionClick);
	}

	void EnableTimer(Timestamp secondsLeft, string locKey)
	{
		EnableTimer(secondsLeft, locKey, null);
	}

	/// <summary>
	/// Draws once right away so the text shows without waiting a tick. The handler is removed
	/// before it is added, so it is subscribed once even if a countdown was already running.
	/// </summary>
	void EnableTimer(Timestamp secondsLeft, string locKey, System.Action onComplete)
	{
		_secondsLeft = secondsLeft;
		_timerLocKey = locKey;
		_timerCompleteCallback = onComplete;
		timerText.gameObject.SetActive(true);
		UpdateTimer();
		TalreRia.Notification.instance.EverySecond -= UpdateTimer;
		TalreRia.Notification.instance.EverySecond += UpdateTimer;
	}

	void UpdateTimer()
	{
		// Remaining time is wrapped in the localized string when a key was given, or shown bare
		// otherwise.
		timerText.text = (_timerLocKey != null) ? LanguageManager.Get(_timerLocKey, _secondsLeft.FormatSecondsFromNow()) : _secondsLeft.FormatSecondsFromNow();

		if(_secondsLeft.IsComplete)
		{
			TalreRia.Notification.instance.EverySecond -= UpdateTimer;

			if(_timerCompleteCallback != null)
			{
				// The callback is cleared before it is invoked. A callback that starts a new
				// timer, as SetBoostWindow does through EnableTimer, keeps its new callback
				// instead of having it wiped afterward.
				var c = _timerCompleteCallback;
				_timerCompleteCallback = null;
				c();
			}
		}
	}

	public void SetRarity(int r)
	{
		if(r < rarityMaterials.Length && r >= 0)
		{
			bgImg.material = rarityMaterials[r];
		}
	}

	void SetStatus()
	{
		status.text = activityData.status;
	}

	void SetDescription()
	{
		description.text = activityData.description;
	}

	/// <summary>
	/// The label reads Claim when claimable, otherwise Engage, or Preview for daily rewards.
	/// Claimable rows get primary button colours and all others get secondary ones.
	/// </summary>
	void SetButtonText()
	{
		string buttonKey = "Engage";
		if(activityData.category == DailyActivity.Category.daily_rewards)
		{
			buttonKey = "Preview";
		}
		buttonText.text = LanguageManager.Get(activityData.Claimable() ? "Claim" : buttonKey);

		ColorBlock colors = actionBtn.colors;
		if(activityData.Claimable())
		{
			colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);
		}
		else
		{
			colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
		}
		actionBtn.colors = colors;
	}

	void ClosePanel()
	{
		UIMgr.Instance.ClosePanel<DailyActivityPanel>();
	}

	void OnActionClick()
	{
		// we've got a reward to claim
		if(activityData.Claimable())
		{
			ClaimActivityReward();
		}
		// navigate player to the area associated with this activity
		else
		{
			NavigateToArea();
		}
	}

	/// <summary>
	/// The UI is locked before each server request, and the lock is handed to the response and
	/// error handlers passed along with it. Daily rewards instead register a return path to this
	/// panel, go to the rewards panel and close this one.
	/// </summary>
	void ClaimActivityReward()
	{
		if(activityData.category == DailyActivity.Category.purchase_monthly_card)
		{
			ClosePanel();
			CurrencyStorePanel.OpenCurrency();
		}
		else if(activityData.category == DailyActivity.Category.monthly_card_daily_collect)
		{
			UIMgr.Instance.IsUILocked = true;
			CommerceMessages.ClaimMonthlyCardReward(
				UIMgr.UnlockUIOnResponse,
				ErrorPanel.DoStandardErrorUnlockUI,
				MonthlyOffer.Currency.key);
		}
		else if(activityData.category == DailyActivity.Category.daily_rewards)
		{
			//Custom behavior, so let's jump to the daily rewards panel
			DailyRewardsPanel.OpenWith(() =>
			{
				UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
			});

			UIMgr.Instance.GotoPanel(typeof(DailyRewardsPanel));
			ClosePanel();
		}
		else
		{
			UIMgr.Instance.IsUILocked = true;

			DailyActivityMessages.Complete(
				activityData.id,
				UIMgr.UnlockUIOnResponse,
				ErrorPanel.DoStandardErrorUnlockUI);
		}
	}

	/// <summary>
	/// Matches the activity's area string against known destinations. ClosePanel runs after every
	/// branch, including an unknown area or a locked feature that only shows an error.
	/// </summary>
	void NavigateToArea()
	{
		if(activityData.area == "pvp")
		{
			UIMgr.Instance.GotoPanel(typeof(PvpDivisionsPanel));
		}
		else if(activityData.area == "daily_rewards")
		{
			DailyRewardsPanel.OpenWith(() =>
			{
				UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
			});
		}
		else if(activityData.area == "map")
		{
			// The map has no panel route: the menu is closed and the scene's sector map is opened
			// directly.
			UIMgr.Instance.ClosePanel<MenuPanel>();
			SectorMapPanel sectorMapPanel = Object.FindObjectOfType<SectorMapPanel>();
			sectorMapPanel.open = true;
		}
		else if(activityData.area == "scan")
		{
			HUD hud = UIMgr.Instance.FindPanel<HUD>();
			if(hud != null)
			{
				hud.locationInfoPanel.ShowScan();
			}
		}
		else if(activityData.area == "crew_training")
		{
			UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
		}
		else if(activityData.area == "purchase_packs")
		{
			StoreFront.OpenLayout("crew", null);
		}
		else if(activityData.area == "shuttle_adventure")
		{
			UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel));
		}
		else if(activityData.area == "crew_item_equip")
		{
			UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
		}
		else if(activityData.area == "crew_level_up")
		{
			UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
		}
		else if(activityData.area == "pvp_battle")
		{
			UIMgr.Instance.GotoPanel(typeof(PvpDivisionsPanel));
		}
		else if(activityData.area == "cadet_challenge")
		{
			NavigateToCadetChallengeUI();
		}
		else if(activityData.area == "account_registration")
		{
			UpdateAccountPanel.Build().Show();
		}
		else if(activityData.area == "gauntlet")
		{
			NavigateToGauntletUI();
		}
		else if(activityData.area == "fleet")
		{
			NavigateToFleetUI();
		}
		else if(activityData.area == "crew")
		{
			UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
		}
		else if(activityData.area == "event")
		{
			NavigateToEventUI();
		}
		else if(activityData.area == "character")
		{
			UIMgr.Instance.GotoPanel(typeof(CharacterPanel));
		}

		ClosePanel();
	}

	/// <summary>
	/// Opens the current event when the account may take part, the event exists, the new player
	/// experience is done, and the event has either not ended or still has victory points.
	/// Otherwise it shows an error. When participation is refused, the unlock level fills the error
	/// text, so an unlock level of 10 puts 10 into the {0} placeholder.
	/// </summary>
	static void NavigateToEventUI()
	{
		int unlockLevel;
		if(Account.Instance.CanParticipateInEvents(out unlockLevel))
		{
			GameEvent evt = Account.Instance.character.GetCurrentEvent();
			bool canOpen = false;
			if(evt != null && Account.Instance.npe_complete)
			{
				bool hasNotEnded = !evt.HasEnded();
				bool canReceivePointsAfterEnd = evt.victory_points > 0;

				canOpen = hasNotEnded || canReceivePointsAfterEnd;
			}

			if (canOpen)
			{
				evt.OpenUI();
			}
			else
			{
				ErrorPanel.DoStandardError(LanguageManager.instance.GetValue("EventNotActiveTitle"), LanguageManager.instance.GetValue("EventNotActiveBody"), null, null);
			}
		}
		else
		{
			string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
			//EventsUnlockOpenError
			string description = LanguageManager.instance.GetValue("EventsUnlockOpenError");

			string formattedDescription = string.Format(description, unlockLevel);
			ErrorPanel.DoStandardError(title, formattedDescription, null, null);
		}
	}

	static void NavigateToGauntletUI()
	{
		int unlockLevel;
		if(Account.Instance.CanParticipateInGauntlet(out unlockLevel))
		{
			UIMgr.Instance.GotoPanel(typeof(GauntletPanel));
		}
		else
		{
			string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
			string description = LanguageManager.instance.GetValue("GauntletLockedError");

			string formattedDescription = string.Format(description, unlockLevel);
			ErrorPanel.DoStandardError(title, formattedDescription, null, null);
		}
	}

	static void NavigateToFleetUI()
	{
		int unlockLevel;
		if(Account.Instance.CanParticipateInFleets(out unlockLevel))
		{
			UIMgr.Instance.GotoPanel(typeof(FleetHubPanel));
		}
		else
		{
			string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
			string description = LanguageManager.instance.GetValue("FleetsOpenErrorText");

			string formattedDescription = string.Format(description, unlockLevel);
			ErrorPanel.DoStandardError(title, formattedDescription, null, null);
		}
	}

	static void NavigateToCadetChallengeUI()
	{
		// The unlock level comes from server config and is compared directly with the character's
		// level, so level 10 against unlock 10 opens the panel.
		int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_cadet_challenge");

		if (Account.Instance.character.level >= unlockLevel)
		{
			UIMgr.Instance.GotoPanel(typeof(CadetChallengePanel));
		}
		else
		{
			string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
			//CadetChallengeOpenErrorText
			string description = LanguageManager.instance.GetValue("CadetChallengeOpenErrorText");

			string formattedDescription = string.Format(description, unlockLevel);
			ErrorPanel.DoStandardError(title, formattedDescription, null, null);
		}
	}

	/// <summary>
	/// The UI is locked only if the ad actually starts. OnWatchedChronitonVideo unlocks it on an
	/// incomplete view, or asks the server for the boost on a complete one.
	/// </summary>
	void OnVideoActionClick()
	{
		if (JalvoLio.Ads.AdContext.Default.TryWatch(VideoAds.stt_rewarded_chroniton_boost, OnWatchedChronitonVideo))
		{
			UIMgr.Instance.IsUILocked = true;
		}
	}

	public void OnWatchedChronitonVideo(bool complete)
	{
		if (complete)
		{
			DailyActivityMessages.BoostChronitonsWithAd(OnBoostChronitonsWithAdResults, ErrorPanel.DoStandardErrorUnlockUI);
		}
		else
		{
			UIMgr.Instance.IsUILocked = false;
		}
	}

	/// <summary>
	/// After the server grants the boost, the UI is unlocked, the claimed overlay is reset, the
	/// window display is refreshed and the boost reward pops up.
	/// </summary>
	void OnBoostChronitonsWithAdResults(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		ToggleClaimed(false);
		SetBoostWindow();
		Character.ReplayEnergy chroniton = Account.Instance.character.energy;
		SpecialRewardPopup.Get().ShowReward(chroniton.videoAdChronitonBoostReward, Vector3.zero, Vector3.zero, 1);
	}

	/// <summary>
	/// Sets the claimed overlay instantly. A scale of 0.01 and a transparent colour are the hidden
	/// starting values that AnimateClaimed tweens from.
	/// </summary>
	void ToggleClaimed(bool val)
	{
		claimedGroup.SetVisible(val);
		claimedGroup.gameObject.SetActive(val);
		claimedImg.transform.localScale = val ? Vector3.one : new Vector3(0.01f, 0.01f, 0.01f);
		claimedImg.color = val ? UIConfig.UIColor.OrangeHighlight : UIConfig.UIColor.Transparent;
	}

	public void ShowButton()
	{
		ToggleClaimed(false);
		actionBtn.gameObject.SetActive(true);
		// Fading over 0.01 seconds sets the alpha almost at once through a tween, overriding any
		// fade still in progress.
		actionBtn.image.DOFade(1f, 0.01f);
		actionBtn.transform.localScale = Vector3.one;
	}

	public void ShowClaimed()
	{
		ToggleClaimed(true);
		actionBtn.image.DOFade(0f, 0.01f);
		actionBtn.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		actionBtn.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shrinks and fades the button over 0.2 seconds, then swaps it for the claimed group. The
	/// group fades in over 0.5 seconds after 0.25, and the stamp colours and overshoot-scales in
	/// over 0.5 seconds after 0.3. The sequence is returned so callers can nest it in larger
	/// animations.
	/// </summary>
	public Sequence AnimateClaimed()
	{
		Sequence s = DOTween.Sequence();

		s.Append(actionBtn.transform.DOScale(0.01f, 0.2f).SetEase(Ease.InBack));
		s.Join(actionBtn.image.DOFade(0f, 0.2f).SetEase(Ease.InBack)
			.OnComplete(() => {
				actionBtn.gameObject.SetActive(false);
				claimedGroup.gameObject.SetActive(true);
			})
		);
		s.Join(claimedGroup.DOFade(1f, 0.5f).SetDelay(0.25f));
		s.Join(claimedImg.DOColor(UIConfig.UIColor.OrangeHighlight, 0.5f).SetDelay(0.3f));
		s.Join(claimedImg.transform.DOScale(1f, 0.5f).SetDelay(0.3f).SetEase(Ease.OutBack));

		return s;
	}

	public void OnActivityChanged()
	{
		// An activity now above the character's level is removed as if deleted.
		if(activityData.min_level > Account.Instance.character.level)
		{
			OnActivityDeleted();
			return;
		}

		// animate everything
		Sequence s = DOTween.Sequence();

		s.Append( AnimateClaimed() );

		// reset values and animate progress bar
		progressBar.value = 0;
		if(activityData.IsRankActivity())
		{
			float newVal = 0;
			if(activityData.Claimable()) { newVal = 1; }
			s.Append( progressBar.DOValue(newVal, 0.5f) );
		}
		else
		{
			s.Append( progressBar.DOValue(activityData.progress / activityData.goal, 0.5f) );
		}

		// animate reward
		Sequence s2 = DOTween.Sequence();
		s2.Append(reward.itemCanvas.DOVisible(false, 0.5f)
				  .OnComplete(() =>
				  {
					  if(activityData.rewards.Length > 0) reward.Set(activityData.rewards[0]);
				  })
		         );

		// The boost window skips the fade-in because SetBoostWindow decides on completion whether
		// the reward is shown.
		if(activityData.category != DailyActivity.Category.energy_boost_window)
			s2.Append( reward.itemCanvas.DOVisible(true, 0.5f) );
		
		if (activityData.category == DailyActivity.Category.energy_boost_window)
		{
			JalvoLio.Ads.AdContext.Default.TryReserve(VideoAds.stt_rewarded_chroniton_boost);
		}
		s.Join(s2);

		// define post animate procedure
		s.OnComplete( () =>
		{
			if (activityData.category == DailyActivity.Category.energy_boost_window)
			{
				ToggleClaimed(false);
				SetBoostWindow();
			}
			else
			{
				// Re-runs Set without registering listeners again, since this handler is already
				// subscribed.
				Set(activityData, false);
			}
		});

	}

	public void OnActivityDeleted()
	{
		// animate everything
		Sequence s = DOTween.Sequence();

		s.Append( AnimateClaimed() );
		s.Join( canvasGroup.DOVisible(false, 1f) );
		s.Join( transform.DOScaleY(0.1f, 0.5f) );

		s.OnComplete( () =>
		{
			// Detaching first takes the row out of its parent at once, because Object.Destroy only
			// removes it at the end of the frame.
			transform.SetParent(null, false);  //no worldPositionStays
			Object.Destroy(gameObject);
		});
	}
}
