/*
 * Runs the store panel for the faction at the player's current location. OnEnter swaps the HUD's
 * top bar for this panel's own, fills the header and reputation display, and opens the "faction"
 * store layout with RefreshResponse as its callback; OnExit undoes those steps. RefreshResponse
 * stores the paid-refresh cost and the time left until the free refresh. RefreshCoroutine then
 * counts down once a second and refreshes the layout when the time is up. The mission notification
 * shows how many faction missions could start right now.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalreRia;
using TMPro;

public class FactionStorePanel : UIPanel 
{
	public TopHudBar topHudBar;
	public Button storeCloseButton;
	public TextMeshProUGUI headerText;
	public LayoutInsert storeLayout;
    public string layoutName = "faction";
    public int gutterSize = 40;
	public Vector2 gridSize = new Vector2(0, 0);
    public TextMeshProUGUI refreshTimerTxt;
	public Button refreshButton;
	public FactionReputationDisplay factionReputationSlider;
	public WebSprite factionReSprite;

	public Faction _faction;
	public Button factionMissionButton;
	/// <summary>
	/// True while the countdown coroutine should keep running; cleared when the duration completes.
	/// </summary>
	private bool _updateRefresh = false;
	private Coroutine refreshCoroutine;
	private Cost _cost;
	private Timestamp _duration;
	public Color activeTabColor;
	public Color inactiveTabColor;
	public CanvasGroup factionStoreGroup;
	public NotificationIcon factionMissionNotification;

	public override UIMgr.LayerNames Layer 
	{
		get { return UIMgr.LayerNames.Panel; }
	}

	/// <summary>
	/// Called by the store layout with the refresh cost and time left. Any running countdown is
	/// stopped first so only one updates the timer text, and the refresh controls hidden in OnEnter
	/// are shown.
	/// </summary>
	public void RefreshResponse(CurrencyAmount currency, Timestamp duration)
	{
		_cost = new Cost(currency.amount, CurrencyUtils.FromString(currency.currency_type));
		_duration = duration;
		_updateRefresh = true;

		if (refreshCoroutine != null)
		{
			StopCoroutine(refreshCoroutine);
			refreshCoroutine = null;
		}

		if (refreshCoroutine == null)
		{
			refreshCoroutine = StartCoroutine(RefreshCoroutine());
		}

		refreshTimerTxt.gameObject.SetActive(true);
		refreshButton.gameObject.SetActive(true);
	}

	// on open
    protected override void OnEnter() 
	{
		base.OnEnter();
		TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>{{"event", "factions_center_opened"}});

		Account.Instance.character.ShuttlesChanged += UpdateFactionMissionNotification;
		Account.Instance.character.ItemsChanged += UpdateFactionMissionNotification;
		topHudBar.Open(true);
		// The store scrolls back to its start on every opening.
		storeLayout.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0f;

		TopHudBar hudTopHudBar = UIMgr.Instance.FindPanel<HUD>().topHudBar;
		hudTopHudBar.gameObject.SetActive(false);

		_faction = Account.Instance.character.GetFactionForCurrentLocation();
		if (_faction != null)
		{
			factionReputationSlider.Set(_faction, true);
		}
		headerText.text = _faction.name + " " + LanguageManager.instance.GetValue("faction_store_title");

		// close
		storeCloseButton.onClick.AddListener(delegate {
			UIMgr.Instance.TogglePanel(GetType());
		});

		// Hidden until the layout reports refresh data through RefreshResponse.
		refreshTimerTxt.gameObject.SetActive(false);
		refreshButton.gameObject.SetActive(false);
		storeLayout.Set(layoutName, gridSize, gutterSize, RefreshResponse, storeLayout.Open);
		storeLayout.Open();

		factionReSprite.ImageRef = _faction.representative_full_body;
		UpdateFactionMissionNotification();
	}

	// on close
    protected override void OnExit() 
	{
		base.OnExit();

		topHudBar.Close();

		TopHudBar hudTopHudBar = UIMgr.Instance.FindPanel<HUD>().topHudBar;
		hudTopHudBar.UpdateVisibility();
		hudTopHudBar.gameObject.SetActive(true);

		Account.Instance.character.ShuttlesChanged -= UpdateFactionMissionNotification;
		Account.Instance.character.ItemsChanged -= UpdateFactionMissionNotification;
		headerText.text = null;
		refreshTimerTxt.text = string.Empty;
		// A close listener is added on every enter, so all are cleared here to keep them from
		// piling up.
		storeCloseButton.onClick.RemoveAllListeners();
		storeLayout.Close();
		if(refreshCoroutine != null){
			StopCoroutine(refreshCoroutine);
		}
	}

	void Start()
	{
		refreshButton.onClick.AddListener(ConfirmRefresh);
		factionMissionButton.onClick.AddListener(OnFactionMissionPress);
	}

	void ConfirmRefresh()
    {
		// Payment is asked for only while the countdown is still running and the cost is above
		// zero; otherwise the layout refreshes at once.
		if (_cost.Amount > 0 && !_duration.IsComplete)
		{
			PurchasePopupPanel
				.Build()
				.Cost(_cost)
				.TitleKey("PurchaseConfirm")
				.Message(LanguageManager.instance.GetValue("faction_store_refresh_ask"))
				.OnCompletion(storeLayout.RefreshLayout)
				.Show();
		}
		else
		{
			storeLayout.RefreshLayout();
		}
	}

	/// <summary>
	/// The count is the smaller of owned tokens and free shuttle bays. With 3 bays, 1 in progress
	/// and 5 tokens it shows 2; with no token item it shows 0.
	/// </summary>
	private void UpdateFactionMissionNotification()
	{
		// total amount of shuttle tokens
		int tokens = 0;
		Item item = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);
		if(item != null)
		{
			tokens += item.Quantity;
		}
		int numInProgress = Account.Instance.character.NumShuttlesInProgress();
		int nBays = Account.Instance.character.shuttleBays;
		int openBays = nBays - numInProgress;
		int show = Mathf.Min(openBays, tokens);
		factionMissionNotification.SetCount(show);
	}

	private void OnFactionMissionPress()
	{
		ShuttleBayPanel.OpenToFaction(_faction.id);
		Close();
	}

	protected IEnumerator RefreshCoroutine() 
	{
		// Updates the label every second. On completion the label is set one last time, the loop
		// ends and the layout refreshes.
		while (_updateRefresh)  // yield until timer has met or passed the duration
		{
			if (!_duration.IsComplete)
			{
				refreshTimerTxt.text = _duration.FormatSecondsFromNow();
			}
			else
			{
				refreshTimerTxt.text = _duration.FormatSecondsFromNow();
				_updateRefresh = false;
				storeLayout.RefreshLayout();    // update
			}
			yield return Yielders.Seconds(1f);
		}
	}
}
