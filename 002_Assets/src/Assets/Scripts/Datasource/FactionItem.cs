/*
 * Two Unity UI components for a faction and shuttle screen, both reading the player's state from
 * Account.Instance.character. FactionItem draws one faction's row: icon, name, reputation, up to
 * three mission reward slots, token count, a spend button, an event highlight and an event-winner
 * countdown. It redraws on the faction's FactionChanged event and, while shown, asks for a faction
 * refresh when the earliest winner reward runs out. FactionShuttleListItem draws one shuttle card
 * according to the shuttle's state and updates its timer once a second while enabled. Its button
 * opens, completes or requests shuttles depending on that state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using TMPro;

using System;

using TalreRia;


/// <summary>
/// One faction row inside the ShuttleBayPanel. Show must be called before the drawing methods,
/// because they read _faction without checking it for null.
/// </summary>
public class FactionItem : MonoBehaviour {
	#region Public Properties
	public TextMeshProUGUI factionName;
	public WebSprite factionIcon;
	public CanvasGroup missionGroup;
	public CanvasGroup eventGroup;
	public TextMeshProUGUI reputationText;
	public TextMeshProUGUI currentTransmissionAmountText;
	public UnityEngine.UI.Image transmissionQuantityArea;
	public BuyButton spendTransmissionBtn;
	public TextMeshProUGUI missionRewardsLabel;
	public ItemDisplay missionRewardItemDisplay;
	public ItemDisplay missionRewardItemDisplaySecond;
	public ItemDisplay missionRewardItemDisplayThird;
	public GameObject eventWinner;
	public TextMeshProUGUI winTimer;
    public UnityEngine.UI.Image disputeHighlightImage;
    public Sprite disputeHighlightBg;
	public Color disputeHighlightColor;
	public Color normalColor;
    public UnityEngine.UI.Image focusHighlightImage;
	public Color focusHughlightColor;
    public UnityEngine.UI.Image eventHighlightImage;
	public Color eventHighlightColor;
    public Color transmissionDefaultColor;
	#endregion Public Properties
	#region Private Properties
	/// <summary>
	/// The faction whose FactionChanged event this item is subscribed to. Show moves the
	/// subscription whenever the faction is replaced.
	/// </summary>
	Faction _faction = null;   
	ShuttleBayPanel _panel;
	List<Dispute> _currentDisputes;
	/// <summary>
	/// Handle of the pending faction-refresh wait. UpdateRefreshCoroutine cancels it before
	/// starting a new one, so at most one is pending.
	/// </summary>
	Coroutine _updateCoroutine = null;
	/// <summary>
	/// Set by OnShown and cleared by OnHidden, so a hidden row never schedules refreshes from
	/// OnFactionChanged.
	/// </summary>
	bool _shown = false;
	/// <summary>
	/// The unexpired winner reward with the least time left, or null. It drives eventWinner and
	/// winTimer.
	/// </summary>
	Faction.EventWinnerRewards _winnerRewards;
    #endregion Private Properties

    #region Unity Callbacks

    void Start()
    {
        spendTransmissionBtn.button.onClick.AddListener(OnBuyClicked);
    }

    /// <summary>
    /// Detaches every handler this item may have added, so the faction and the singletons stop
    /// calling into a destroyed component. Removing a handler that was never added has no effect.
    /// </summary>
    void OnDestroy()
    {
        if (_faction != null)
            _faction.FactionChanged -= OnFactionChanged;

        Account.Instance.character.EventsChanged -= ApplyEventHighlight;
        Notification.instance.EverySecond -= UpdateWinnerRewardsExpirationTime;
    }
    #endregion Unity Callbacks

    #region Public Functions
    /// <summary>
    /// Unsubscribing from the previous faction before subscribing to the new one means repeated
    /// calls never stack handlers, even with the same faction. It then draws straight away, so the
    /// faction passed in must not be null.
    /// </summary>
    public void Show(Faction faction, ShuttleBayPanel panel) 
	{
		_panel = panel;

		if (_faction != null)
			_faction.FactionChanged -= OnFactionChanged;

		_faction = faction;

		if (_faction != null)
			_faction.FactionChanged += OnFactionChanged;

		OnFactionChanged();
	}

	void OnFactionChanged()
    {
        _currentDisputes = Account.Instance.character.CurrentDisputesForFaction(_faction.id);

        factionIcon.ImageRef = _faction.icon;
		factionName.text = _faction.name;

		DrawUndiscoveredState();

		Item tokens = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);
		NavMap.Place place = _faction.FindHomePlace();

		// The button works in two cases. If the player holds this faction's token, the click
		// redeems it; if the faction has a home place, the click goes through the store or travel
		// path.
		spendTransmissionBtn.button.interactable = tokens != null || place != null;

		var colors = spendTransmissionBtn.button.colors;

		// The dispute highlight colour set here may be overwritten later by ApplyEventHighlight.
		// In that way a running event takes priority over the token-based colour.
		if (tokens != null) 
		{
			disputeHighlightImage.color = disputeHighlightColor;

			colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);

            spendTransmissionBtn.SetManual(LanguageManager.Get("GetFactionMission"), 1, _faction.shuttle_token_preview_item.icon, LanguageManager.Get("TransmissionCost"));
		} 
		else 
		{
            disputeHighlightImage.color = normalColor;

            colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
			spendTransmissionBtn.Set(LanguageManager.Get("GetFactionMissionTransmissions"), null);
        }

		spendTransmissionBtn.button.colors = colors;

		// When the player owns no token item, the count shows 0.
		int tokenAmount = 0;

		if(tokens != null)
			tokenAmount = tokens.Quantity;

		string missionTransmissionAmount = string.Format("{0}", tokenAmount);
		currentTransmissionAmountText.text = missionTransmissionAmount;

		ApplyEventHighlight ();	

		UpdateEventWinnerInfo ();

		// The refresh timer is only rescheduled while the row is visible. OnShown schedules it on
		// its own later.
		if(_shown)
			UpdateRefreshCoroutine();
	}

    /// <summary>
    /// Removes its own EventsChanged handler and re-adds it only while the event is running, so
    /// there is at most one subscription. Once the event stops, the next call leaves it detached.
    /// The else branch does not reset disputeHighlightImage, which keeps the colour
    /// OnFactionChanged gave it.
    /// </summary>
    public void ApplyEventHighlight()
    {
		Account.Instance.character.EventsChanged -= ApplyEventHighlight;

		GameEvent gameEvent = _faction.FindGameEventForShuttleTokens();

		if (gameEvent != null && gameEvent.IsRunning()) 
		{
			disputeHighlightImage.color = eventHighlightColor;

			transmissionQuantityArea.color = eventHighlightColor;

			eventHighlightImage.gameObject.SetActive(true);
			eventGroup.gameObject.SetActive(true);

			Account.Instance.character.EventsChanged += ApplyEventHighlight;
		} 
		else 
		{
			eventHighlightImage.gameObject.SetActive(false);
			eventGroup.gameObject.SetActive(false);
			transmissionQuantityArea.color = transmissionDefaultColor;
		}
    }

    public void ApplyDisputeHighlight()
    {
        disputeHighlightImage.sprite = disputeHighlightBg;
    }

	/// <summary>
	/// Returns 0 when no faction has been shown yet.
	/// </summary>
	public int GetCurrentFactionID()
	{
		if (_faction != null) 
			return _faction.id;

		return 0;
	}

    public void ShowFactionInfoClicked()
	{
		_panel.ResetFactionFocusHighlights ();
    }

    /// <summary>
    /// Disables the button first to block repeat clicks. It then either redeems a held token, or
    /// opens the faction store directly if the player is at this faction's location and a shop
    /// layout exists. Otherwise it asks for travel confirmation. Cancelling travel re-enables the
    /// button.
    /// </summary>
    public void OnBuyClicked()
	{
		_panel.ResetFactionFocusHighlights ();

		spendTransmissionBtn.button.interactable = false;

        Item tokens = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);
        if (tokens != null) 
		{
            tokens.RedeemShuttleToken();
		} 
		else 
		{
            Faction faction = Account.Instance.character.GetFactionForCurrentLocation( );

            // Both ids must match; being at a different faction's location falls through to the
            // travel prompt.
            if (faction != null && faction.id == _faction.id && faction.shop_layout != null) 
			{
                ConfigFromServer.Instance.platform.commerce.ReplaceStorefront ("faction", faction.shop_layout);
                UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
                UIMgr.Instance.ClosePanel<ShuttleBayPanel> ();
            } else {
				string travelConfirmationText = LanguageManager.Get ("FactionCenterTravelWarning");

				TravelConfirmationPopup.Build().
					Text(travelConfirmationText).
					Destination(_faction.FindHomePlace()).
					OnComplete((bool success) => {
						if (success) {
							UIMgr.Instance.ClosePanel<ShuttleBayPanel> ();
							// The pending action runs after travel, and it reads
							// _faction.shop_layout at that moment, not when the click happened.
							HUD.SetActionPendingTravel(() => {
								ConfigFromServer.Instance.platform.commerce.ReplaceStorefront ("faction", _faction.shop_layout);
								UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
							});
						} else {
							spendTransmissionBtn.button.interactable = true;
						}
					}).Show();
			}
		}
    }

	/// <summary>
	/// With no focus image assigned, the call does nothing. When disabling, the colour is left
	/// unchanged.
	/// </summary>
	public void SetFocusHighlight(bool enabled)
	{
		if (focusHighlightImage == null)
			return;

		if (enabled) {
			focusHighlightImage.color = focusHughlightColor;
			focusHighlightImage.gameObject.SetActive (true);
		} 
		else
			focusHighlightImage.gameObject.SetActive (false);
	}

	/// <summary>
	/// The null check covers OnShown arriving before Show. UpdateRefreshCoroutine does its own null
	/// check.
	/// </summary>
	public void OnShown()
	{
		_shown = true;
		if (_faction != null)
			UpdateEventWinnerInfo ();
		UpdateRefreshCoroutine ();
	}

	/// <summary>
	/// Stops the per-second countdown and any pending refresh. UpdateEventWinnerInfo resubscribes
	/// on the next OnShown.
	/// </summary>
	public void OnHidden()
	{
		_shown = false;
		Notification.instance.EverySecond -= UpdateWinnerRewardsExpirationTime;
		CancelRefreshCoroutine ();
	}

	#endregion Public Functions
	#region Private Functions
	/// <summary>
	/// Waits for the smallest SecondsFromNow across all winner rewards, expired ones included. For
	/// example, rewards due in 30 s and 90 s schedule one refresh after 30 s. An empty array leaves
	/// the minimum at float.MaxValue, so nothing is scheduled.
	/// </summary>
	void UpdateRefreshCoroutine()
	{
		CancelRefreshCoroutine ();

		if (_faction != null && _faction.event_winner_rewards != null) 
		{
			float minSecondsRemaining = float.MaxValue;

			for (int ii = 0; ii < _faction.event_winner_rewards.Length; ++ii) 
			{
				Faction.EventWinnerRewards rewards = _faction.event_winner_rewards [ii];

				minSecondsRemaining = Mathf.Min (rewards.expires_in.SecondsFromNow, minSecondsRemaining);
			}

			if (minSecondsRemaining < float.MaxValue) 
				_updateCoroutine = StartCoroutine (UpdateFactionIn (minSecondsRemaining));
		}
	}

	void CancelRefreshCoroutine()
	{
		if (_updateCoroutine != null) 
		{
			StopCoroutine (_updateCoroutine);
			_updateCoroutine = null;
		}
	}

	/// <summary>
	/// Waits the given time, then asks for this faction to be refreshed by id.
	/// </summary>
	IEnumerator UpdateFactionIn(float seconds)
	{
		yield return Yielders.Seconds (seconds);
		CharacterMessages.RefreshFaction (_faction.id);
	}
		
	/// <summary>
	/// Discovered factions show their reputation and rewards. A game event's shuttle override takes
	/// the place of the faction's own rewards, which arrive through a callback. Undiscovered
	/// factions hide every reward slot and the spend button; only DrawShuttleRewards shows the
	/// button again.
	/// </summary>
	void DrawUndiscoveredState()
	{
		if (_faction.discovered) 
		{
			reputationText.gameObject.SetActive (true);
			reputationText.text = _faction.GetReputationLabel ();
			missionRewardsLabel.text = LanguageManager.Get ("FactionItemMissionRewards");

			GameEvent.ShuttleOverride eventOverride = _faction.FindGameEventShuttleDataForShuttleTokens();

			if (eventOverride != null) 
				DrawShuttleRewards (eventOverride.shuttle_mission_rewards);
			else
				_faction.GetShuttleRewards (DrawShuttleRewards);
		} 
		else 
		{
			reputationText.gameObject.SetActive (false);
			missionRewardsLabel.text = LanguageManager.Get ("FactionItemUndiscovered");
			missionRewardItemDisplay.gameObject.SetActive (false);
			missionRewardItemDisplaySecond.gameObject.SetActive (false);
			missionRewardItemDisplayThird.gameObject.SetActive (false);
			spendTransmissionBtn.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Sorts the flattened rewards into three slots. The first faction reward goes in the third
	/// slot, the first crew experience training item in the second, and the first of any other kind
	/// in the first. If nothing fits the first slot, it takes rewards[0]. For example, [faction A,
	/// training B] shows A, B, A. Only the first slot gets a badge, and slots that receive no
	/// reward are left as they were.
	/// </summary>
	void DrawShuttleRewards(Reward[] shuttleRewards)
	{
		Dictionary<Reward, int> out_rewardMap = new Dictionary<Reward, int>();
		Reward[] rewards = Reward.FlattenAndSort (shuttleRewards, ref out_rewardMap);
		Reward shipUpgradeReward = null;
		Reward experienceReward = null;
		Reward factionReward = null;
		for (int ii = 0; ii < rewards.Length; ++ii) 
		{
			Reward reward = rewards [ii];

			if (reward.type == Reward.Type.faction) 
			{
				if (factionReward == null) 
					factionReward = reward;
			} 
			else if (reward.type == Reward.Type.item && reward.itemType == ItemType.CrewExperienceTraining) 
			{
				if (experienceReward == null) 
					experienceReward = reward;
			}
			else 
			{
				if (shipUpgradeReward == null) 
					shipUpgradeReward = reward;
			}
		}

		if (shipUpgradeReward == null && rewards.Length > 0)
			shipUpgradeReward = rewards [0];

		if (shipUpgradeReward != null) 
		{
			missionRewardItemDisplay.Set (shipUpgradeReward, true);
			missionRewardItemDisplay.EnableBadge (shipUpgradeReward, true);
			missionRewardItemDisplay.gameObject.SetActive (true);
		}

		if (experienceReward != null) 
		{
			missionRewardItemDisplaySecond.Set (experienceReward, true);
			missionRewardItemDisplaySecond.gameObject.SetActive (true);
		}

		if (factionReward != null) 
		{
			missionRewardItemDisplayThird.Set (factionReward, true);
			missionRewardItemDisplayThird.gameObject.SetActive (true);
		}

        spendTransmissionBtn.gameObject.SetActive(true);
	}

	/// <summary>
	/// Picks the unexpired reward with the least time left. For example, from expired, 120 s and 45
	/// s, it takes the 45 s one. It unsubscribes before the scan, so repeated calls never add a
	/// second per-second handler.
	/// </summary>
	void UpdateEventWinnerInfo()
	{
		_winnerRewards = null;

		Notification.instance.EverySecond -= UpdateWinnerRewardsExpirationTime;

		if (_faction.event_winner_rewards != null) 
		{
			for (int ii = 0; ii < _faction.event_winner_rewards.Length; ++ii) 
			{
				Faction.EventWinnerRewards rewards = _faction.event_winner_rewards [ii];

				if (rewards.expires_in.IsComplete)
					continue;
				
				if (_winnerRewards == null || rewards.expires_in.SecondsFromNow < _winnerRewards.expires_in.SecondsFromNow)
					_winnerRewards = rewards;
			}
		}

		eventWinner.SetActive (_winnerRewards != null);

		if (_winnerRewards != null) 
		{
			UpdateWinnerRewardsExpirationTime ();
			Notification.instance.EverySecond += UpdateWinnerRewardsExpirationTime;
		}
	}

	/// <summary>
	/// Runs only while _winnerRewards is set. When the reward expires, it reselects instead of
	/// formatting. That either moves on to the next reward or hides eventWinner and stops the
	/// ticks.
	/// </summary>
	void UpdateWinnerRewardsExpirationTime()
	{
		if (_winnerRewards.expires_in.IsComplete) 
			UpdateEventWinnerInfo ();
		else
			winTimer.text = _winnerRewards.expires_in.FormatSecondsFromNow ();
	}
    #endregion Private Functions
}


/// <summary>
/// One shuttle card in the FactionsPanel. Its appearance and button action follow _shuttle.state,
/// and a null shuttle makes the button open transmissions.
/// </summary>
public class FactionShuttleListItem : MonoBehaviour 
{

    #region Public Fields	
    public TextMeshProUGUI missionTitle;
	public TextMeshProUGUI missionName;
	public TextMeshProUGUI missionDesc;
	public TextMeshProUGUI expirationTimerText;
	public TextMeshProUGUI timerTitleText;
    
	public UnityEngine.UI.Image titleBar;

    public WebSprite factionIcon;

	public UnityEngine.UI.Image bgBorder;

    public UnityEngine.UI.Button actionButton;
	public TextMeshProUGUI actionButtonText;

    public CanvasGroup completedGroup;
	public CanvasGroup progressGroup;
	public GameObject descriptionGroup;
	public ParticleSystem shuttleParticle;

    public WebSprite transmissionIcon;

    public Color shuttleAvailableColor;
	public Color shuttleOutColor;
    public Color shuttleEventColor;

    public Animation shuttleidleAnimation;
	public UnityEngine.UI.Image videoIcon;

    public WebSprite bgSprite;
    #endregion

    #region Private Fields
    Shuttle _shuttle;
    Faction _faction;
	Coroutine _timeRemainingCoroutine;
	/// <summary>
	/// Loop flag for TimeRemainingCoroutine. It is set when the timer starts and cleared in Start
	/// if no timer is running.
	/// </summary>
	bool _updateTime;
	FactionsPanel _panel;
	/// <summary>
	/// Makes sure an expired Revealed shuttle notifies the panel only once per card, even though
	/// redraws keep happening.
	/// </summary>
	bool _parentUpdate = false;
    #endregion Private Fields

    #region UIBehaviour Functions
    void Start () {
        actionButton.onClick.AddListener (OnButtonClicked);

        if (_faction != null) 
			factionIcon.ImageRef = _faction.icon;

        if (_timeRemainingCoroutine == null)
            _updateTime = false;
    }

	/// <summary>
	/// Clears the timer handle and stops the particle effect, so a disabled card keeps no running
	/// timer.
	/// </summary>
	void OnDisable()
	{
		CancelTimeRemainingCoroutine ();
		shuttleParticle.Stop();
	}

	/// <summary>
	/// Redraws when re-enabled, which also lets the state branches restart the timer now that the
	/// component is active.
	/// </summary>
	void OnEnable()
	{
		UpdateShuttleStateDisplay ();
	}
    #endregion UIBehaviour Functions

    #region Public Functions
    /// <summary>
    /// The faction comes from the shuttle's adventure, so shuttle must not be null. The timer text
    /// is filled right away because the coroutine's first tick comes only after one second.
    /// </summary>
    public void ShowShuttle(Shuttle shuttle, FactionsPanel panel)
	{
		_shuttle = shuttle;
		_faction = _shuttle.shuttleAdventure.GetFaction ();
		_panel = panel;

		factionIcon.ImageRef = _faction.icon;

		UpdateShuttleStateDisplay ();
		UpdateTimerDisplay ();
	}

	/// <summary>
	/// Only ever applies the event colours and never reverts them. Each state branch sets its
	/// normal colours before calling this, so an event shuttle ends up with event colours.
	/// </summary>
	public void ApplyEventHighlight()
    {
		if (_shuttle.gameEventData != null) 
		{
            titleBar.color = shuttleEventColor;
            bgBorder.color = shuttleEventColor;
            missionTitle.color = Color.white;
        } 
	}

	public int GetCurrentFactionID()
	{
		if (_faction != null) 
            return _faction.id;

        return 0;
	}
    #endregion Public Functions
    
    #region Private Functions
    /// <summary>
    /// Cancels any timer, then draws the current state. If a Revealed shuttle has reached zero, it
    /// is marked Expired locally and the panel is told to rebuild, once. States other than the
    /// three handled leave the card as it was, apart from description, name and button colours.
    /// Timers start only when isActiveAndEnabled, because StartCoroutine needs an active object.
    /// </summary>
    void UpdateShuttleStateDisplay()
	{
		CancelTimeRemainingCoroutine ();

		if (_shuttle != null) 
		{
			missionDesc.text = _shuttle.description;
            missionName.text = _shuttle.name;

            var colors = actionButton.colors;

            switch (_shuttle.state) 
			{
                case Shuttle.State.Revealed:
                    if (_shuttle.expires_in.SecondsFromNow <= 0f) 
					{
						if (!_parentUpdate) 
						{
							_parentUpdate = true;
                            _shuttle.state = Shuttle.State.Expired;
							_panel.OnShuttlesChanged ();
                        }
                    } 
					else 
					{
						descriptionGroup.SetActive (false);
						bgSprite.ImageRef = new ImageRef( "faction_missions/mission_federation" );
						progressGroup.SetVisible( false );  
                        timerTitleText.gameObject.SetActive(true);
                        completedGroup.gameObject.SetActive(false);

                        timerTitleText.text = LanguageManager.Get("Expires");

                        missionTitle.text = _shuttle.name;
                        missionTitle.color = Color.black;
						actionButtonText.text = LanguageManager.Get ("AssignCrew");
                        colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);

                        bgBorder.color = shuttleAvailableColor;
                        titleBar.color = shuttleAvailableColor;
                       
                        ApplyEventHighlight();

                        if (isActiveAndEnabled)
                            StartTimeRemainingCoroutine();
                    }
                    break;

				case Shuttle.State.InProcess:
					descriptionGroup.SetActive (true);
					bgSprite.ImageRef = new ImageRef("faction_missions/mission_default");
					progressGroup.SetVisible( true );
                    timerTitleText.gameObject.SetActive(true);
					timerTitleText.text = LanguageManager.Get("FreeIn");

                    missionTitle.text = LanguageManager.Get ("InProgress");
                    missionTitle.color = Color.white;
                    actionButtonText.text = LanguageManager.Get("ViewMission");
					colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);

					shuttleParticle.Play ();

                    bgBorder.color = shuttleOutColor;
                    titleBar.color = shuttleOutColor;

					completedGroup.gameObject.SetActive(false);

					ApplyEventHighlight();

                    if (isActiveAndEnabled)
                        StartTimeRemainingCoroutine();
                    break;

                // Completed shuttles show no countdown, so no timer is started here.
                case Shuttle.State.Completed:
					descriptionGroup.SetActive (true);
					bgSprite.ImageRef = new ImageRef( "faction_missions/mission_bajoran" );
					progressGroup.SetVisible( false );
                    timerTitleText.gameObject.SetActive(false);

                    missionTitle.text = LanguageManager.Get ("Done");
					missionTitle.color = Color.black;
					actionButtonText.text = LanguageManager.Get("CompleteShuttle");
					colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);

                    bgBorder.color = shuttleAvailableColor;
                    titleBar.color = shuttleAvailableColor;
					shuttleParticle.Stop();
					completedGroup.gameObject.SetActive(true);
                  
                    ApplyEventHighlight();
                    break;
            }

			actionButton.colors = colors;
		} else {
			CancelTimeRemainingCoroutine ();
        }
    }


	/// <summary>
	/// Updates the countdown text while time remains. At zero it stops the timer and redraws, which
	/// for a Revealed shuttle leads to the expiry path.
	/// </summary>
	void UpdateTimerDisplay()
	{
		if (_shuttle != null) 
		{
			if (_shuttle.expires_in.SecondsFromNow > 0f) 
			{
				expirationTimerText.text = _shuttle.expires_in.FormatSecondsFromNow ();
			}
			else 
			{
				CancelTimeRemainingCoroutine ();
				UpdateShuttleStateDisplay ();
			}
		} 
	}

    /// <summary>
    /// Revealed and InProcess shuttles open the shuttle panel. Completed ones send the completion
    /// and show the rewards in its callback, while the bay panel closes immediately without waiting
    /// for the response.
    /// </summary>
    public void OnButtonClicked()
	{
		_panel.ResetFactionFocusHighlights ();

        if (_shuttle != null) 
		{
			switch(_shuttle.state) 
			{

				case Shuttle.State.Revealed:
				case Shuttle.State.InProcess:
                    ShuttlePanel.Show(_shuttle);
					break;

				case Shuttle.State.Completed:
					_shuttle.Complete(delegate( Shuttle.CompleteResponse result )
					{
						RewardsPanel.Build().
							Crew(result.shuttle_results.crew.ToArray()).
							Rewards(result.rewards).
							Success(result.shuttle_results.success).
							NarrativeText(result.shuttle_results.message).
							IsShuttle(true).Show();
					});

					shuttleParticle.Stop();
					UIMgr.Instance.ClosePanel<ShuttleBayPanel> ();
					break;
            }
        } 
		else {
            _panel.ShowTransmissions();
        }
    }

    /// <summary>
    /// Sets the loop flag before starting, so the new coroutine keeps ticking until it is stopped.
    /// </summary>
    void StartTimeRemainingCoroutine()
	{
		CancelTimeRemainingCoroutine ();
        _updateTime = true;
        _timeRemainingCoroutine = StartCoroutine(TimeRemainingCoroutine());
    }

    void CancelTimeRemainingCoroutine()
	{
        if (_timeRemainingCoroutine != null) 
		{
            StopCoroutine(_timeRemainingCoroutine);
			_timeRemainingCoroutine = null;
        }
    }

    /// <summary>
    /// Updates once per second, with the first update one second after starting.
    /// </summary>
    protected IEnumerator TimeRemainingCoroutine() 
	{
        while( _updateTime ) 
		{
            yield return Yielders.Seconds( 1f );
            UpdateTimerDisplay();
        }
    }

	#endregion Private Functions
}
