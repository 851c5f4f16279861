/*
 * Drives a full-screen panel with three tabs chosen by activePanel: 0 lists factions, 1 lists
 * shuttle missions, and 2 shows event voting. The voting tab appears only when a faction's
 * shuttle-token game event has a current phase with multiple goals. The panel feeds virtual grid
 * lists through Count, SetItem and PrefabAt, using sorted lists rebuilt by
 * _sortFactionsAndShuttles. OnEnter subscribes to shuttle changes and tab toggles, and OnExit
 * removes them. Shuttle changes and tab switches both go through DoUpdateShuttleAndFactionDisplay,
 * which re-sorts the data and rebinds the active view. The order of factions in an event is saved
 * in PlayerPrefs per event instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using TalreRia;

using Text = TMPro.TextMeshProUGUI;

public class FactionsPanel : UIPanel, VirtualList.IListSource, VirtualList.IPrefabSource {

	public GameObject shuttleItemPrefab;
	public GameObject factionItemPrefab;
	public GameObject factionEventVotingPrefab;

	public ScrollRect factionListScrollRect;
	public ScrollRect _missionScrollRect;

	public RectTransform shuttleListRoot;

	public Button btnClose;
	
	/// <summary>
	/// Set by OpenToFaction before opening; reset to 0 in Start and on close.
	/// </summary>
	public int focusFactionId;
	/// <summary>
	/// Panel to reopen when this one is closed with OnCloseClick; OnExit sets it back to null.
	/// </summary>
	public UIPanel openingContext;
	public VirtualList.VirtualGridList gridList;

    public VirtualList.VirtualGridList _activeList;

	public TopHudBar topHudBar;

	public Text shuttleAmountTxt;

	public ToggleImageTabDisplay[] _tabToggles;
	public GameObject[] _containers;

	public FactionEventSlotDisplay[] _eventSlots;
	public ToggleImageTabDisplay _factionToggle;
	public ToggleImageTabDisplay _activeMissionToggle;
	public ToggleImageTabDisplay _eventToggle;
    public FactionContainerDisplay _displayControl;

    public FactionVotingListItem _factionVoting;


    private List<Faction> _sortedEventFactions = new List<Faction>();
    private List<Faction> _sortedFactions = new List<Faction>();
	private List<Shuttle> _sortedShuttles = new List<Shuttle>();
	/// <summary>
	/// Current tab: 0 factions, 1 shuttles, 2 event voting; Count, SetItem and PrefabAt all branch
	/// on it.
	/// </summary>
	private int activePanel;
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	public static void OpenToFaction(int factionId) {
		UIMgr.Instance.EnsurePanel<FactionsPanel>(panel => {
			panel.focusFactionId = factionId;
			panel.Open();
		});
	}
	
	public void Start() {
		openingContext = null;
		focusFactionId = 0;

        btnClose.onClick.AddListener(() => { OnCloseClick(); }); 

        shuttleListRoot.ClearChildren();
		_activeList.gameObject.GetComponent<RectTransform>().ClearChildren();
	}

	protected override void OnEnter() {
		base.OnEnter();

        // The tutorial is told shuttles are maxed when the number of owned shuttles in progress
        // equals the bay count.
        if (Account.Instance.character.NumOwnedShuttlesInProgress() == Account.Instance.character.shuttleBays)
        {
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "shuttles_maxed" } });
        }
        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "faction_select_panel_opened" } });

        // The event tab stays hidden unless a voting event exists, in which case tab 2 becomes the
        // starting tab below.
        _eventToggle.gameObject.SetActive(false);
        Account.Instance.character.ShuttleBaysChanged += OnShuttlesChanged;
		Account.Instance.character.ShuttlesChanged += OnShuttlesChanged;

		topHudBar.Open(true);
		activePanel = 0;
        _displayControl.TransitionPanels(0, true);


        _factionToggle.toggle.onValueChanged.AddListener(FactionToggleOn);
		_activeMissionToggle.toggle.onValueChanged.AddListener(MissionsToggleOn);

		if (GetGameEventForVoting() != null)
		{
			_displayControl.TransitionPanels(2, true);
			activePanel = 2;
            _eventToggle.toggle.onValueChanged.AddListener(EventToggleOn);
			_eventToggle.gameObject.SetActive(true);
			_eventToggle.toggle.isOn = true;
		}

		UpdateShuttleAndFactionDisplay();

    }

	protected override void OnExit() {
		base.OnExit();
		topHudBar.Close();
		Account.Instance.character.ShuttlesChanged -= OnShuttlesChanged;
		Account.Instance.character.ShuttleBaysChanged -= OnShuttlesChanged;

		_factionToggle.toggle.onValueChanged.RemoveListener(FactionToggleOn);
		_activeMissionToggle.toggle.onValueChanged.RemoveListener(MissionsToggleOn);
		_eventToggle.toggle.onValueChanged.RemoveListener(EventToggleOn);
		openingContext = null;
		EnableDisableToggles(false);

	}

    /// <summary>
    /// The voting tab counts as a single item whenever any faction is in the event, since one
    /// voting view covers them all.
    /// </summary>
    public int Count
    {
        get 
		{
			int count = 0;
			if(activePanel == 0)
			{
				count = _sortedFactions.Count;
			}
			else if (activePanel == 2)
			{
                count = _sortedEventFactions.Count == 0 ? 0 : 1;
            }
			else if (activePanel == 1)
			{
				count = _sortedShuttles.Count;
			}
			return count; 

		}
	}

	/// <summary>
	/// Only tabs 0 and 1 are bound here; the voting view is filled by SetVotingItem or
	/// DoUpdateShuttleAndFactionDisplay.
	/// </summary>
	public void SetItem(GameObject view, int index) {

		view.transform.localScale = Vector3.one;
		if (activePanel == 0)
		{
			SetFactionItem(view, index);
		}
		else if (activePanel == 1 && _sortedShuttles.Count >= index)
		{
			SetShuttleItem(view, index);
        }

	}

	/// <summary>
	/// Builds one goal per event faction in _sortedEventFactions order. Find yields null for a
	/// faction without a goal, so the list length still matches the faction count.
	/// </summary>
	public void SetVotingItem(GameObject view, int index)
	{
        var phase = GetGameEventForVoting().CurrentPhase();

        var goals = new List<GameEvent.PhaseGoal>();
		for (int i = 0; i < _sortedEventFactions.Count; i++)
		{
			var goal = phase.goals.Find(x => x.faction_id == _sortedEventFactions[i].id);

			goals.Add(goal);
		}

		FactionVotingListItem item = view.GetComponent<FactionVotingListItem>();
		item.Init(GetGameEventForVoting(), goals);
		// The voting item polls only while the panel is entered.
		item.poller.PollingEnabled = Entered;
	}

    public void SetShuttleItem(GameObject view, int index)
    {
        FactionShuttleListItem item = view.GetComponent<FactionShuttleListItem>();
        item.ShowShuttle(_sortedShuttles[index], this);
    }

    public void SetFactionItem(GameObject view, int index) {

        if (index >= _sortedFactions.Count)
        {
            return;
        }

        var faction = _sortedFactions[index];
		FactionSlotItem item = view.GetComponent<FactionSlotItem>();
		item.Show(faction, this);

	}

    /// <summary>
    /// Returns shuttleItemPrefab only on tab 1 while index is below the shuttle count, and null in
    /// every other case.
    /// </summary>
    public GameObject PrefabAt(int index)
    {
		bool hasGameEvents = GetGameEventForVoting() != null;
		if (hasGameEvents && index == 0 && activePanel == 0)
		{
			index--;
		}

		if (GetShuttleCount() > index && activePanel == 1)
        {
			return shuttleItemPrefab;
		}
		return null;
    }

    public int GetShuttleCount()
    {
       return Account.Instance.character.AllShuttles().Count;
    }


	/// <summary>
	/// Collects one event per faction that has a shuttle-token event, so the same event can appear
	/// more than once.
	/// </summary>
	public List<GameEvent> GetGameEvents()
	{
		var events = new List<GameEvent>();

		for (int i = 0; i < Account.Instance.character.factions.Count; i++)
		{
			Faction faction = Account.Instance.character.factions[i];
			GameEvent tokenEvent = faction.FindGameEventForShuttleTokens();

			if (tokenEvent != null)
			{
				events.Add(tokenEvent);
			}
		}

		return events;
	}

	/// <summary>
	/// If the player is already at this faction's location and it has a shop layout, the store
	/// opens at once. Otherwise a travel confirmation is shown; on success the panel closes, and
	/// opening the store is queued to run after travel.
	/// </summary>
	public void TravelToFactionCenter(Faction _faction) {
		
		Faction faction = Account.Instance.character.GetFactionForCurrentLocation();
		if (faction != null && faction.id == _faction.id && faction.shop_layout != null) {
			ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", faction.shop_layout);
			UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
			Close();
		}
		else {
			string message = LanguageManager.Get("FactionCenterTravelMessage");
			TravelConfirmationPopup
				.Build()
				.Text(message)
				.Destination(_faction.FindHomePlace())
				.OnComplete(success => {
					if(success) {
						UIMgr.Instance.ClosePanel<FactionsPanel>();
						HUD.SetActionPendingTravel(() => {
							ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", _faction.shop_layout);
							UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
				} );


					}
				})
				.Show();
			}

	}


	public void OnShuttlesChanged() {
		UpdateShuttleAndFactionDisplay();
	}

	/// <summary>
	/// A missing shuttle_mission_rewards on the first faction is taken as the sign that faction
	/// data must be fetched again; the UI stays locked until that fetch returns.
	/// </summary>
	private void UpdateShuttleAndFactionDisplay()	{
		List<Faction> factions = Account.Instance.character.factions;
		if(factions != null && factions.Count > 0 && factions[0].shuttle_mission_rewards == null) {
			UIMgr.Instance.IsUILocked = true;
			CharacterMessages.RefreshAllFactions(
				response => {
					UIMgr.Instance.IsUILocked = false;
					DoUpdateShuttleAndFactionDisplay();
				},
				ErrorPanel.DoStandardErrorUnlockUI
			);
		}
		else {
			DoUpdateShuttleAndFactionDisplay();
		}
	}

	private void DoUpdateShuttleAndFactionDisplay()
    {

        _sortFactionsAndShuttles();

        UpdateActiveShuttleText();

		_activeMissionToggle.UpdateNotification(GetShuttleCount());

		if (GetShuttleCount() == 0)
		{
			// With no shuttles, leftover shuttle views are removed, since the list would bind
			// nothing to replace them.
			_activeList.gameObject.GetComponent<RectTransform>().ClearChildren();
		}

		if (activePanel == 0)
        {
			gridList.SetSourceAndCenterOn(this, 0);
		}
		else if (activePanel == 1)
        {
	        // Clearing before setting the source makes the shuttle list rebuild from the freshly
	        // sorted data.
	        _activeList.Clear();
            _activeList.SetSourceAndCenterOn(this, 0);
        }	
		else if (activePanel == 2)
		{
            // Each event faction gets a card in _eventSlots in sorted order, and a goal list in
            // the same order for the voting view.
            var phase = GetGameEventForVoting().CurrentPhase();

            var goals = new List<GameEvent.PhaseGoal>();
			for (int i = 0; i < _sortedEventFactions.Count; i++)
			{
				if(_eventSlots != null)
				{
					_eventSlots[i].SetCard(_sortedEventFactions[i]);
				}

				var goal = phase.goals.Find(x => x.faction_id == _sortedEventFactions[i].id);

				goals.Add(goal);
			}

			_factionVoting.Init(GetGameEventForVoting(), goals);
			_factionVoting.poller.PollingEnabled = Entered;
		}

	}

	/// <summary>
	/// Shows free bays over total, clamped at zero. For example, 5 bays with 2 in progress show
	/// 3/5, and 3 bays with 4 in progress show 0/3.
	/// </summary>
	private void UpdateActiveShuttleText()
    {
        int activeMissions = Account.Instance.character.NumShuttlesInProgress();
		int shuttleBays = Account.Instance.character.shuttleBays;
		int availableShuttles =  shuttleBays - activeMissions;
	    if (availableShuttles < 0) availableShuttles = 0;
	    shuttleAmountTxt.text = string.Format("{0}/{1}", availableShuttles, shuttleBays);
    }

    /// <summary>
    /// Shuttles are ordered Completed, then InProcess, then Available, then any other state.
    /// List.Sort is not stable, so shuttles in the same state can change order.
    /// </summary>
    private void _sortFactionsAndShuttles()
    {
        _sortedShuttles = Account.Instance.character.AllShuttles();
        _sortedShuttles.Sort(delegate(Shuttle x, Shuttle y) {
			if (x.state == y.state) {
				return 0;
			}
			if (x.state == Shuttle.State.Completed && y.state != Shuttle.State.Completed) {
				return -1;
			}
			if (y.state == Shuttle.State.Completed) {
				return 1;
			}
			if (x.state == Shuttle.State.InProcess) {
				return -1;
			}
			if (y.state == Shuttle.State.InProcess) {
				return 1;
			}
			if (x.state == Shuttle.State.Available) {
				return -1;
			}
			if (y.state == Shuttle.State.Available) {
				return 1;
			}
			
			return 0;
		});

        // Factions whose shuttle token the character holds go to the front. Insert(0) reverses
        // their order: A, B, C with tokens in B and C become C, B, A.
        _sortedFactions = new List<Faction>();

        var factions = Account.Instance.character.factions;
		var length = factions.Count;

		for (int i = 0; i < length; i++)
		{
			var faction = factions[i];

			var item = Account.Instance.character.FindItemByArchetypeId(faction.shuttle_token_id);

			if (item != null)
			{
				_sortedFactions.Insert(0, faction);
			}
			else
			{
				_sortedFactions.Add(faction);
			}
		}

		_sortedEventFactions = new List<Faction>();

		var gameEvent = (GameEvent)null;

		// Factions with a token event are then moved to the front, the last one found ending
		// first. gameEvent keeps only the last event seen, and that event decides the saved order.
		for (int i = 0; i < length; i++)
		{
			var faction = _sortedFactions[i];

			var factionEvent = faction.FindGameEventForShuttleTokens();

			if (factionEvent != null)
			{
				gameEvent = factionEvent;
				_sortedEventFactions.Add(faction);

				_sortedFactions.Remove(faction);
				_sortedFactions.Insert(0, faction);
			}
		}

		if (gameEvent != null)
		{
			SortEventItems(gameEvent, _sortedEventFactions);
		}
	}

	/// <summary>
	/// Prints each sorted shuttle's name to the console.
	/// </summary>
	private void SortingCheck()
	{
		for (int i = 0; i < _sortedShuttles.Count; i++)
		{
			print("Slot " + i + ": " + _sortedShuttles[i].name);
		}
	}

    /// <summary>
    /// The last faction with a token event decides the result. It is returned only if its current
    /// phase exists and has multiple goals, which is what shows the voting tab.
    /// </summary>
    private GameEvent GetGameEventForVoting()
    {
        var gameEvent = (GameEvent)null;

        for (int i = 0; i < Account.Instance.character.factions.Count; i++)
        {
            Faction faction = Account.Instance.character.factions[i];

            GameEvent factionEvent = faction.FindGameEventForShuttleTokens();
            if (factionEvent != null)
            {
                gameEvent = factionEvent;
            }
        }

        if (gameEvent != null)
        {
            var phase = gameEvent.CurrentPhase();
            if (phase != null && phase.HasMultipleGoals)
            {
                return gameEvent;
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps the order of event factions fixed for one event instance: a saved comma-separated id
    /// list is reused when its stored instance_id matches. Otherwise the current order is taken,
    /// shuffled if the environment asks, and saved. With a saved "7,3,9", factions sort as 7, 3, 9;
    /// an id missing from the list gets IndexOf -1 and sorts first.
    /// </summary>
    private void SortEventItems(GameEvent gameEvent, List<Faction> eventItems)
	{
        var shuttleKey = "event_shuttle_order_id";
        var shuttleValKey = "event_shuttle_order_value";





		var factionIds = new List<int>();

        if (PlayerPrefs.HasKey(shuttleKey) && PlayerPrefs.GetInt(shuttleKey) == gameEvent.instance_id)
        {
            var idArray = PlayerPrefs.GetString(shuttleValKey).Split(',');
            for (int i = 0; i < idArray.Length; i++)
            {
                factionIds.Add(Int32.Parse(idArray[i]));
            }
        }
		else
        {
			for (int j = 0; j < eventItems.Count; j++)
            {
				int id = eventItems[j].id;
				factionIds.Add(id);
			}

			if (Account.Instance.environment.factionEventOrderRandom)
            {
                factionIds.Shuffle();
            }

            var stringArray = new string[eventItems.Count];
            for (int i = 0; i < stringArray.Length; i++)
            {
                stringArray[i] = factionIds[i].ToString();
            }
		
            var idString = String.Join(",", stringArray);

            PlayerPrefs.SetInt(shuttleKey, gameEvent.instance_id);
            PlayerPrefs.SetString(shuttleValKey, idString);
            PlayerPrefs.Save();
        }

		eventItems.Sort((x, y) => factionIds.IndexOf(x.id).CompareTo(factionIds.IndexOf(y.id)));
	}

	public void ShowTransmissions()
	{
		
	}

	/// <summary>
	/// Scrolls both horizontal lists back to the start, so the next opening begins at the left.
	/// </summary>
	private void SetInitialScrollLocation()
	{
		factionListScrollRect.horizontalNormalizedPosition = 0;
		_missionScrollRect.horizontalNormalizedPosition = 0;
	}

	public void ResetFactionFocusHighlights() {
	}

	// This is for the x and the back button
	public void OnCloseClick() {

		SetInitialScrollLocation();

		focusFactionId = 0;
		ResetFactionFocusHighlights();

		// Copied before Close, because OnExit sets openingContext to null.
		UIPanel panelToOpen = openingContext;
		Close();
		if(panelToOpen != null) {
			panelToOpen.Open();
		}

	}

	private void EnableDisableToggles(bool isEnabled)
	{
	}

	//This opens the faction panel when the toggle is turned on
	private void	FactionToggleOn (bool value)
	{
		// The off event is ignored; the handler of the newly selected tab does the switch.
		if (value)
		{
			activePanel = 0;
			_displayControl.TransitionPanels(0);
			DoUpdateShuttleAndFactionDisplay();
		}

	}

	//This does the same as its name says, toggles the active shuttle panel
	private void MissionsToggleOn(bool value)
	{
		if (value)
		{
            activePanel = 1;
			_displayControl.TransitionPanels(1);
			DoUpdateShuttleAndFactionDisplay();
		}
	}

	/// <summary>
	/// Same pattern as the other tab handlers: set the tab, animate to it, then rebind its data.
	/// </summary>
	private void EventToggleOn(bool value)
	{
		if (value)
		{
            activePanel = 2;
			_displayControl.TransitionPanels(2);
			DoUpdateShuttleAndFactionDisplay();
		}
	}
}
