/*
 * Draws one faction's row in a factions list: name, icon, reputation, mission rewards, owned
 * shuttle token count, event highlighting and an event-winner countdown. Show binds the row to a
 * Faction and listens to its FactionChanged event. Each change then runs OnFactionChanged, which
 * redraws the row and, while the row is marked shown, schedules a timed faction refresh. The buy
 * button either redeems a shuttle token or offers travel to the faction's home place and then
 * opens the faction store. Handlers on the faction, character events and the per-second
 * notification tick are removed before being re-added, and all are detached in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using TalreRia;

public class FactionSlotItem : MonoBehaviour
{
	public TextMeshProUGUI factionName;
	public WebSprite factionIcon;
	public CanvasGroup missionGroup;
	public CanvasGroup eventGroup;
	public TextMeshProUGUI reputationText;
	public TextMeshProUGUI currentTransmissionAmountText;
	public Image transmissionQuantityArea;
	public BuyButton spendTransmissionBtn;
	public TextMeshProUGUI missionRewardsLabel;
	public ItemDisplay missionRewardItemDisplay;
	public ItemDisplay missionRewardItemDisplaySecond;
	public ItemDisplay missionRewardItemDisplayThird;
	public GameObject eventWinner;
	public TextMeshProUGUI winTimer;
	public Image _backgroundFrame;
	public Image _backgroundHeader;
	public Image disputeHighlightImage;
	public Sprite disputeHighlightBg;
	public Color disputeHighlightColor;
	public Color normalColor;
	public Image focusHighlightImage;
	public Color focusHughlightColor;
	public Image eventHighlightImage;
	public Color eventHighlightColor;
	public Color transmissionDefaultColor;
	public Button _visitHomeWorld;

	private Faction _faction;
	private FactionsPanel _panel;
	private List<Dispute> _currentDisputes;
	private Coroutine _updateCoroutine;
	private bool _shown;
	/// <summary>
	/// The unexpired winner reward with the least time left, picked by UpdateEventWinnerInfo; null
	/// when there is none, which also hides eventWinner.
	/// </summary>
	private Faction.EventWinnerRewards _winnerRewards;
	public Slider _factionRepSlider;

	/// <summary>
	/// Listeners are attached here once and removed in OnDestroy; both click handlers read
	/// _faction, so Show must run before the buttons are used.
	/// </summary>
	void Start()
	{
		spendTransmissionBtn.button.onClick.AddListener(OnBuyClicked);
		_visitHomeWorld.onClick.AddListener(VisitFactionHome);
	}

	/// <summary>
	/// Unsubscribing from the previous faction first keeps a reused row from redrawing for a
	/// faction it no longer shows; the direct OnFactionChanged call draws the new faction without
	/// waiting for an event.
	/// </summary>
	public void Show(Faction faction, FactionsPanel panel)
	{
		_panel = panel;
		if(_faction != null)
		{
			_faction.FactionChanged -= OnFactionChanged;
		}
		_faction = faction;
		if(_faction != null)
		{
			_faction.FactionChanged += OnFactionChanged;
		}
		OnFactionChanged();
	}

	/// <summary>
	/// Matches the no-token branch of OnBuyClicked but leaves the button state alone: if the player
	/// already stands in this faction's location and it has a shop layout, the store opens at once,
	/// otherwise a travel prompt to the home place is shown.
	/// </summary>
	private void VisitFactionHome()
	{
		Faction playerFaction = Account.Instance.character.GetFactionForCurrentLocation();
		if(playerFaction != null && playerFaction.id == _faction.id && playerFaction.shop_layout != null)
		{
			// player is already at destination
			ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", playerFaction.shop_layout);
			UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
			UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
			return;
		}

		string arrivalText = LanguageManager.Get("FactionCenterTravelMessage");
		
		var promptBuilder = TravelConfirmationPopup.Build();
		promptBuilder.Text(arrivalText);
		promptBuilder.Destination(_faction.FindHomePlace());
		// On confirm, the shuttle bay closes and HUD gets a delegate that swaps in the "faction"
		// storefront and opens the store; the delegate reads _faction when it runs, so it uses
		// whichever faction the row holds at that moment. Cancelling does nothing.
		promptBuilder.OnComplete(
			(bool success) => {
				if(success){
					UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
					HUD.SetActionPendingTravel(delegate {
						ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", _faction.shop_layout);
						UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
					});
				}
			}
		);
		promptBuilder.Show();
	}

	// update everything
	void OnFactionChanged()
	{
		// Order matters below: the token branch sets disputeHighlightImage's color, and
		// ApplyEventHighlight then overwrites it with the event color while an event runs, so the
		// event look wins over the token look.
		_currentDisputes = Account.Instance.character.CurrentDisputesForFaction(_faction.id);
		factionIcon.ImageRef = _faction.icon;
		factionName.text = _faction.name;
		_factionRepSlider.value = _faction.reputation;
		// For an undiscovered faction this hides the buy button; the interactable flag below is
		// still computed, but the button stays hidden.
		DrawUndiscoveredState();
		
		Item item = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);
		NavMap.Place place = _faction.FindHomePlace();
		// Usable when a token is owned (redeem) or the faction has a home place (travel); with
		// neither, the button is disabled.
		spendTransmissionBtn.button.interactable = (item != null || place != null);

		ColorBlock colors = spendTransmissionBtn.button.colors;

		// manual label (quantity/icon) if we own any, or faction name and cost if not
		if(item != null)
		{
			disputeHighlightImage.color = disputeHighlightColor;
			colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);
			spendTransmissionBtn.SetManual(
				LanguageManager.Get("GetFactionMission"),
				1,
				_faction.shuttle_token_preview_item.icon,
				LanguageManager.Get("TransmissionCost"));
		}
		else
		{
			disputeHighlightImage.color = normalColor;
			colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
			spendTransmissionBtn.Set(LanguageManager.Get("GetFactionMissionTransmissions"), null);
		}

		spendTransmissionBtn.button.colors = colors;

		// Shows 0 when no token item exists, otherwise the stack quantity; a stack of 4 tokens
		// shows "4".
		int currentTransmissions = 0;
		if(item != null)
		{
			currentTransmissions = item.Quantity;
		}
		string text = string.Format("{0}", currentTransmissions);
		currentTransmissionAmountText.text = text;

		ApplyEventHighlight();

		UpdateEventWinnerInfo();
		
		// The timed refresh is only scheduled for a shown row; OnShown schedules it when the row
		// first appears.
		if(_shown)
		{
			UpdateRefreshCoroutine();
		}
	}

	/// <summary>
	/// Removing the handler first keeps at most one EventsChanged subscription. It is re-added only
	/// while the event runs, so once a change finds the event over, the default colors return and
	/// the row stops listening.
	/// </summary>
	public void ApplyEventHighlight()
    {
		Account.Instance.character.EventsChanged -= ApplyEventHighlight;

		GameEvent activeEvent = _faction.FindGameEventForShuttleTokens();
		if (activeEvent != null && activeEvent.IsRunning())
		{
			_backgroundFrame.enabled = false;
			disputeHighlightImage.color = eventHighlightColor;
			transmissionQuantityArea.color = eventHighlightColor;
			_backgroundHeader.color = eventHighlightColor;
			eventHighlightImage.gameObject.SetActive(true);
			eventGroup.gameObject.SetActive(true);
			Account.Instance.character.EventsChanged += ApplyEventHighlight;
		}
		else
        {
			eventHighlightImage.gameObject.SetActive(false);
			eventGroup.gameObject.SetActive(false);
			_backgroundHeader.color = transmissionDefaultColor;
			transmissionQuantityArea.color = transmissionDefaultColor;
			_backgroundFrame.enabled = true;
		}
	}

	public void ApplyDisputeHighlight()
    {
		disputeHighlightImage.sprite = disputeHighlightBg;
	}

	/// <summary>
	/// Returns 0 when no faction is bound.
	/// </summary>
	public int GetCurrentFactionID()
    {
		if (_faction != null)
        {
			return _faction.id;
        }
		return 0;
    }

	public void ShowFactionInfoClicked()
    {
		_panel.ResetFactionFocusHighlights();
	}

	/// <summary>
	/// The button is disabled at once to block repeated clicks. After a redeem, only the next
	/// OnFactionChanged turns it back on; a cancelled travel prompt re-enables it directly.
	/// </summary>
	public void OnBuyClicked()
	{
		_panel.ResetFactionFocusHighlights();
		spendTransmissionBtn.button.interactable = false;
		Item item = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);
		if(item != null)
		{
			item.RedeemShuttleToken();
		}
		else
		{
			Faction playerFaction = Account.Instance.character.GetFactionForCurrentLocation();
			if(playerFaction != null && playerFaction.id == _faction.id && playerFaction.shop_layout != null)
			{
				// player is already at destination
				ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", playerFaction.shop_layout);
				UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
				UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
				return;
			}

			string text = LanguageManager.Get("FactionCenterTravelWarning");

			var promptBuilder = TravelConfirmationPopup.Build();
			promptBuilder.Text(text);
			promptBuilder.Destination(_faction.FindHomePlace());
			promptBuilder.OnComplete(
				(bool success) => {
					if(success){
						UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
						HUD.SetActionPendingTravel(delegate {
							ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", _faction.shop_layout);
							UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
						});
					}else{
						spendTransmissionBtn.button.interactable = true;
					}
				}
			);
			promptBuilder.Show();
		}
	}

	/// <summary>
	/// A row without a focus highlight image ignores the call.
	/// </summary>
	public void SetFocusHighlight(bool enabled)
    {
		if(focusHighlightImage == null)
        {
			return;         // nothing to do
        }
		if(enabled)
        {
			focusHighlightImage.color = focusHughlightColor;
			focusHighlightImage.gameObject.SetActive(true);
        }
		else
        {
			focusHighlightImage.gameObject.SetActive(false);
        }
    }

	public void OnShown()
	{
		_shown = true;
		UpdateRefreshCoroutine();
	}

	public void OnHidden()
	{
		_shown = false;
		CancelRefreshCoroutine();
	}

	/// <summary>
	/// Cancels any pending timer so at most one runs, then waits for the earliest expires_in among
	/// all winner rewards. Rewards expiring in 30 and 90 seconds give a 30-second wait; an empty
	/// array leaves the float.MaxValue sentinel in place and starts nothing.
	/// </summary>
	private void UpdateRefreshCoroutine()
	{
		CancelRefreshCoroutine();
		
		if(_faction != null && _faction.event_winner_rewards != null)
		{
			float expirationTimeToUpdate = float.MaxValue;
			
			for(int i = 0; i < _faction.event_winner_rewards.Length; i++)
			{
				// This local shadows the _winnerRewards field, so the field is not changed here.
				Faction.EventWinnerRewards _winnerRewards = _faction.event_winner_rewards[i];

				expirationTimeToUpdate = Mathf.Min(_winnerRewards.expires_in.SecondsFromNow, expirationTimeToUpdate);
			}
			
			if(expirationTimeToUpdate < float.MaxValue){
				_updateCoroutine = StartCoroutine(UpdateFactionIn(expirationTimeToUpdate));
			}
		}
	}

	private void CancelRefreshCoroutine()
	{
		if(_updateCoroutine != null)
		{
			StopCoroutine(_updateCoroutine);
			_updateCoroutine = null;
		}
	}

	/// <summary>
	/// After the wait, asks for a fresh copy of this faction; if that raises FactionChanged,
	/// OnFactionChanged schedules the next wait while the row is shown.
	/// </summary>
	private IEnumerator UpdateFactionIn(float seconds)
	{
		yield return Yielders.Seconds(seconds);
		CharacterMessages.RefreshFaction(_faction.id, null, null);
	}

	// display info if the faction is undiscovered
	private void DrawUndiscoveredState()
	{
		// A discovered faction shows reputation and rewards. An event's shuttle override takes
		// precedence over the faction's own rewards, which arrive through the GetShuttleRewards
		// callback.
		if (_faction.discovered)
		{
			reputationText.gameObject.SetActive(true);
			reputationText.text = _faction.GetReputationLabel();
			missionRewardsLabel.text = LanguageManager.Get("FactionItemMissionRewards");
			GameEvent.ShuttleOverride data = _faction.FindGameEventShuttleDataForShuttleTokens();

			if (data != null)
			{
				DrawShuttleRewards(data.shuttle_mission_rewards);
			}
			else
			{
				_faction.GetShuttleRewards(DrawShuttleRewards);	
			}
		}
		else
		{
			// An undiscovered faction hides reputation, all three reward displays and the buy
			// button; DrawShuttleRewards shows the button again once the faction is discovered.
			reputationText.gameObject.SetActive(false);
			missionRewardsLabel.text = LanguageManager.Get("FactionItemUndiscovered");
			missionRewardItemDisplay.gameObject.SetActive(false);
			missionRewardItemDisplaySecond.gameObject.SetActive(false);
            missionRewardItemDisplayThird.gameObject.SetActive(false);
			spendTransmissionBtn.gameObject.SetActive(false);
		}
	}

	private void DrawShuttleRewards(Reward[] shuttleRewards)
    {
		// Rewards are sorted into three slots, keeping the first of each kind: faction rewards go
		// to the third display, crew training items to the second, and anything else to the first.
		Dictionary<Reward, int> qtyMap = new Dictionary<Reward, int>();
		Reward[] rewards = Reward.FlattenAndSort(shuttleRewards, ref qtyMap);
		Reward rewardFirst = null;
		Reward rewardSecond = null;
		Reward rewardThird = null;

		if (rewards != null)
		{
			for (int i = 0; i < rewards.Length; i++)
			{
				Reward reward = rewards[i];

				if (reward.type == Reward.Type.faction)
				{
					if (rewardThird == null) rewardThird = reward;
				}
				else if (reward.type == Reward.Type.item && reward.itemType == ItemType.CrewExperienceTraining)
				{
					if (rewardSecond == null) rewardSecond = reward;
				}
				else
				{
					if (rewardFirst == null) rewardFirst = reward;
				}
			}
		}

		// if we still don't have a first reward, use the first available (faction or training)
		if (rewardFirst == null && rewards != null && rewards.Length > 0)
        {
			// This fallback can repeat a reward: for [faction A, training B], the first slot gets
			// A from rewards[0], the second gets B and the third gets A again.
			rewardFirst = rewards[0];
		}

		// show first reward badge
		if (rewardFirst != null)
		{
			// Only the first display gets a badge.
			missionRewardItemDisplay.Set(rewardFirst, true);
			missionRewardItemDisplay.EnableBadge(rewardFirst, true);
			missionRewardItemDisplay.gameObject.SetActive(true);
		}

		// show second reward badge
		if (rewardSecond != null)
        {
			missionRewardItemDisplaySecond.Set(rewardSecond, true);
			missionRewardItemDisplaySecond.gameObject.SetActive(true);
		}

		// show third reward badge
		if (rewardThird != null)
		{
			missionRewardItemDisplayThird.Set(rewardThird, true);
			missionRewardItemDisplayThird.gameObject.SetActive(true);
		}

		// Re-shows the button that DrawUndiscoveredState hides for undiscovered factions.
		spendTransmissionBtn.gameObject.SetActive(true);
	}

	/// <summary>
	/// Picks the unexpired winner reward with the fewest seconds left. With rewards at 120 and 45
	/// seconds plus one already complete, the 45-second one is chosen. The per-second handler is
	/// removed first and re-added only when a reward is found, so there is never more than one
	/// subscription.
	/// </summary>
	private void UpdateEventWinnerInfo()
	{
		_winnerRewards = null;
		Notification.instance.EverySecond -= UpdateWinnerRewardsExpirationTime;
		if(_faction.event_winner_rewards != null)
		{
			for(int i = 0; i < _faction.event_winner_rewards.Length; i++)
			{
				Faction.EventWinnerRewards _winnerReward = _faction.event_winner_rewards[i];
				if(_winnerReward.expires_in.IsComplete)
				{
					continue;
				}
				if(_winnerRewards == null || _winnerReward.expires_in.SecondsFromNow < _winnerRewards.expires_in.SecondsFromNow)
                {
					_winnerRewards = _winnerReward;
				}
			}
		}
		eventWinner.SetActive(_winnerRewards != null);
		if(_winnerRewards != null)
		{
			UpdateWinnerRewardsExpirationTime();
			Notification.instance.EverySecond += UpdateWinnerRewardsExpirationTime;
		}
	}

	/// <summary>
	/// Runs every second while a winner reward is shown. Once it completes, re-running the
	/// selection moves to the next unexpired reward, or hides eventWinner and stops the ticks.
	/// </summary>
	private void UpdateWinnerRewardsExpirationTime()
	{
		if(_winnerRewards.expires_in.IsComplete)
		{
			UpdateEventWinnerInfo();
		}
		else
		{
			winTimer.text = _winnerRewards.expires_in.FormatSecondsFromNow();
		}
	}

	/// <summary>
	/// Detaches every handler this row added, so the character, the faction and the notification
	/// tick do not call into a destroyed object.
	/// </summary>
	public void OnDestroy()
	{
		spendTransmissionBtn.button.onClick.RemoveListener(OnBuyClicked);
		_visitHomeWorld.onClick.RemoveListener(VisitFactionHome);
		if(_faction != null)
		{
			_faction.FactionChanged -= OnFactionChanged;
		}
		Account.Instance.character.EventsChanged -= ApplyEventHighlight;
		Notification.instance.EverySecond -= UpdateWinnerRewardsExpirationTime;
	}

}
