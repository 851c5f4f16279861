/*
 * Shows a full-screen panel that lists the player's shuttles, an optional event-voting row and
 * every faction in one virtual grid, plus a "galactic hub" strip with one entry per faction.
 * OnEnter subscribes to the character's shuttle events and builds the hub, and any shuttle change
 * runs UpdateShuttleAndFactionDisplay. That method may first refresh factions from the server,
 * then re-sorts the lists and hands this panel to gridList as its source. The grid then calls
 * Count, PrefabAt and SetItem, which all map a flat index onto voting row, shuttles and factions
 * using the same offset rule.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * The new Hangar Bay using the scrolling grid (SMALL-3078)
 */
public class ShuttleBayPanel : UIPanel, VirtualList.IListSource, VirtualList.IPrefabSource
{
    public GameObject shuttleItemPrefab;
    public GameObject factionItemPrefab;
    public GameObject factionEventVotingPrefab;
    public ScrollRect factionListScrollRect;
    public RectTransform shuttleListRoot;
    public Button btnClose;

    // ID of the faction we want to focus on
    // This is set from SmallShopItem when it's being viewed for a faction
    // when the connection ribbon is tapped
    public int focusFactionId = 0;
    /// <summary>
    /// Panel to reopen after closing; OnCloseClick reopens it if set, and Start and OnExit clear
    /// it.
    /// </summary>
    public UIPanel openingContext;
    /// <summary>
    /// Virtual grid that reads its rows back through Count, PrefabAt and SetItem once
    /// SetSource(this) is called.
    /// </summary>
    public VirtualList.VirtualGridList gridList;

    public TopHudBar topHudBar;
    public TMPro.TextMeshProUGUI shuttleAmountTxt;

    [Header("Galactic Hub")]
    public GameObject gHubRoot;
    public GalacticHubFactionInstance gHubFactionPrefab;
    /// <summary>
    /// Items are added on each SetGalacticHub call; the list is not cleared when gHubRoot's
    /// children are.
    /// </summary>
    private List<GalacticHubFactionInstance> _gHubFactionListItems = new List<GalacticHubFactionInstance>();

    private List<Faction> _sortedEventFactions = new List<Faction>(); // Factions who have the in-process event
    private List<Faction> _sortedFactions = new List<Faction>();
    private List<Shuttle> _sortedShuttles = new List<Shuttle>();

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    /// <summary>
    /// EnsurePanel's callback sets focusFactionId before Open, so the value is in place when
    /// OnEnter runs.
    /// </summary>
    public static void OpenToFaction(int factionId)
    {
        UIMgr.Instance.EnsurePanel<ShuttleBayPanel>(panel =>
        {
            panel.focusFactionId = factionId;
            panel.Open();
        });
    }

    public void Start()
    {
        openingContext = null;
        // Start resets both fields, so values set before the first Start would be overwritten.
        focusFactionId = 0;
        btnClose.onClick.AddListener(() => OnCloseClick());

        // Remove all the prefabs that we had just for layout purposes.
        shuttleListRoot.ClearChildren();
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // When in-progress shuttles equal the bay count, the tutorial gets a "shuttles_maxed"
        // event before the usual panel-opened event.
        if (Account.Instance.character.NumOwnedShuttlesInProgress() == Account.Instance.character.shuttleBays)
        {
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() {{"event", "shuttles_maxed"}});
        }

        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() {{"event", "faction_select_panel_opened"}});
        SetGalacticHub();
        // Both events share one handler; OnExit removes both, so a closed panel does not keep
        // redrawing on changes.
        Account.Instance.character.ShuttleBaysChanged += OnShuttlesChanged;
        Account.Instance.character.ShuttlesChanged += OnShuttlesChanged;

        topHudBar.Open(true);
        UpdateShuttleAndFactionDisplay();
    }

    protected override void OnExit()
    {
        base.OnExit();
        topHudBar.Close();
        Account.Instance.character.ShuttlesChanged -= OnShuttlesChanged;
        Account.Instance.character.ShuttleBaysChanged -= OnShuttlesChanged;
        openingContext = null;
    }

    #region IListSource & IPrefabSource

    /// <summary>
    /// Total rows are factions plus one voting row, if a votable event exists, plus shuttles; e.g.
    /// 5 factions, an event and 2 shuttles gives 8.
    /// </summary>
    public int Count
    {
        get
        {
            int count = _sortedFactions.Count;
            count += GetGameEventForVoting() == null ? 0 : 1;
            count += _sortedShuttles.Count;
            return count;
        }
    }

    public void SetItem(GameObject view, int index)
    {
        view.transform.localScale = Vector3.one;

        // Index layout, e.g. with an event and 2 shuttles: 0 is the voting row, 1 and 2 become
        // shuttles 0 and 1 after the decrement, and 3 becomes faction 0 (index 2 minus 2
        // shuttles).
        bool isEventActive = GetGameEventForVoting() != null;
        if (isEventActive && index == 0)
        {
            SetVotingItem(view, index);
            return;
        }
        else if (isEventActive)
        {
            index--;
        }

        // The shuttle boundary is read from the character's live shuttle list rather than
        // _sortedShuttles, matching PrefabAt.
        int shuttleCount = GetShuttleCount();
        if (shuttleCount > index)
        {
            SetShuttleItem(view, index);
        }
        else
        {
            SetFactionItem(view, index - shuttleCount);
        }
    }

    public void SetVotingItem(GameObject view, int index)
    {
        GameEvent.Phase currentPhase = GetGameEventForVoting().CurrentPhase();
        // Builds one goal per event faction in _sortedEventFactions order; List.Find yields null
        // for a faction with no goal in the current phase, and that null is still added to keep
        // positions aligned.
        List<GameEvent.PhaseGoal> phaseGoals = new List<GameEvent.PhaseGoal>();
        for (int i = 0; i < _sortedEventFactions.Count; i++)
        {
            GameEvent.PhaseGoal currentPhaseGoal = currentPhase.goals.Find(x => x.faction_id == _sortedEventFactions[i].id);
            phaseGoals.Add(currentPhaseGoal);
        }

        FactionVotingListItem item = view.GetComponent<FactionVotingListItem>();
        item.Init(GetGameEventForVoting(), phaseGoals);
        // The item's poller runs only while this panel is entered.
        item.poller.PollingEnabled = Entered;
    }

    public void SetShuttleItem(GameObject view, int index)
    {
        ShuttleListItem item = view.GetComponent<ShuttleListItem>();
        item.ShowShuttle(_sortedShuttles[index], this);
    }

    public void SetFactionItem(GameObject view, int index)
    {
        // Indexes past the faction list return early and leave the view as it was.
        if (index >= _sortedFactions.Count)
        {
            return;
        }

        Faction faction = _sortedFactions[index];
        FactionItem item = view.GetComponent<FactionItem>();
        item.Show(faction, this);
    }

    /// <summary>
    /// Applies the same index offset as SetItem; faction rows get null here, and the grid decides
    /// what to use for them.
    /// </summary>
    public GameObject PrefabAt(int index)
    {
        bool isEventActive = GetGameEventForVoting() != null;
        if (isEventActive && index == 0)
        {
            return factionEventVotingPrefab;
        }
        else if (isEventActive)
        {
            index--;
        }

        if (GetShuttleCount() > index)
        {
            return shuttleItemPrefab;
        }
        else
        {
            return null;
        }
    }

    public int GetShuttleCount()
    {
        return Account.Instance.character.AllShuttles().Count;
    }

    #endregion

    /// <summary>
    /// Collects one event per faction that has a shuttle-token event, so duplicates appear if
    /// factions share an event.
    /// </summary>
    public List<GameEvent> GetGameEvents()
    {
        var gameEvents = new List<GameEvent>();
        for (int i = 0; i < Account.Instance.character.factions.Count; i++)
        {
            var faction = Account.Instance.character.factions[i];
            var gameEvent = faction.FindGameEventForShuttleTokens();
            if (gameEvent != null)
            {
                gameEvents.Add(gameEvent);
            }
        }
        return gameEvents;
    }

    public void SetGalacticHub()
    {
        // Old children are removed so repeat calls do not stack duplicate entries under gHubRoot.
        gHubRoot.transform.ClearChildren();
        List<Faction> factions = Account.Instance.character.factions;
        for (int i = 0; i < factions.Count; i++)
        {
            GalacticHubFactionInstance factionItem = Instantiate(gHubFactionPrefab);
            factionItem.transform.SetParent(gHubRoot.transform);
            factionItem.transform.localScale = Vector3.one;
            factionItem.reputationSprite.ImageRef = factions[i].reputation_item_icon;
            factionItem.currentRepSlider.value = factions[i].reputation;
            _gHubFactionListItems.Add(factionItem);
            factionItem.currentLocation.SetActive(Account.Instance.character.GetFactionForCurrentLocation() == factions[i]);

            // At or above this reputation the max-rep marker is shown and the slider is hidden in
            // its place.
            if (factions[i].reputation >= 978)
            {
                factionItem.gHubFactionMaxRep.SetActive(true);
            }
            else
            {
                factionItem.gHubFactionMaxRep.SetActive(false);
            }
            factionItem.currentRepSlider.gameObject.SetActive(!factionItem.gHubFactionMaxRep.activeInHierarchy);

            // Copied into a local so each listener captures its own faction instead of the shared
            // loop counter i.
            Faction factionToTravelTo = factions[i];
            factionItem.btn.onClick.AddListener(() => TravelToFactionCenter(factionToTravelTo));
        }
    }

    public void TravelToFactionCenter(Faction _faction)
    {
        Faction currentFaction = Account.Instance.character.GetFactionForCurrentLocation();
        // Already at this faction with a shop layout: no travel is needed, so the storefront is
        // swapped and the store panel opened directly.
        if (currentFaction != null && currentFaction.id == _faction.id && currentFaction.shop_layout != null)
        {
            // We don't need to travel, just go the storefront
            ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", currentFaction.shop_layout);
            UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
            Close();
            return;
        }

        string message = LanguageManager.Get("FactionCenterTravelMessage");
        // Otherwise the player confirms travel to the faction's home place; on success this panel
        // closes and HUD is handed a callback that loads the faction storefront and opens the
        // store.
        TravelConfirmationPopup.Build().Text(message).Destination(_faction.FindHomePlace()).OnComplete(success =>
        {
            if (success)
            {
                UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
                HUD.SetActionPendingTravel(() =>
                {
                    ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", _faction.shop_layout);
                    UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
                });
            }
        }).Show();
    }

    // SHUTTLEBAY RELATED METHODS /////////////////////////////////////////////

    public void OnShuttlesChanged()
    {
        UpdateShuttleAndFactionDisplay();
    }

    private void UpdateShuttleAndFactionDisplay()
    {
        List<Faction> sorted = Account.Instance.character.factions;
        // A first faction without shuttle_mission_rewards is taken to mean faction data is
        // incomplete, so the UI is locked while all factions are refreshed, and unlocked again in
        // the success callback before redrawing; errors go to the ErrorPanel handler.
        if (sorted != null && sorted.Count > 0 && sorted[0].shuttle_mission_rewards == null)
        {
            UIMgr.Instance.IsUILocked = true;
            CharacterMessages.RefreshAllFactions((NetMsg.Response result) =>
            {
                UIMgr.Instance.IsUILocked = false;
                DoUpdateShuttleAndFactionDisplay();
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
        else
        {
            DoUpdateShuttleAndFactionDisplay();
        }
    }

    private void DoUpdateShuttleAndFactionDisplay()
    {
        // Sorting must come first because the grid source reads the sorted lists as soon as
        // SetSource is called.
        _sortFactionsAndShuttles();

        UpdateActiveShuttleText();
        gridList.SetSource(this);
    }

    private void UpdateActiveShuttleText()
    {
        int used = Account.Instance.character.NumShuttlesInProgress();
        int baysTotal = Account.Instance.character.shuttleBays;
        // Clamped so the text never shows a negative count: 4 bays with 5 in progress displays
        // "0/4".
        int available = baysTotal - used;
        if (available < 0)
        {
            available = 0;
        }

        shuttleAmountTxt.text = string.Format("{0}/{1}", available, baysTotal);
    }

    private void _sortFactionsAndShuttles()
    {
        // Comparator order is Completed, then InProcess, then Queued, then any other state; equal
        // states compare as 0, so List.Sort may reorder them.
        _sortedShuttles = Account.Instance.character.AllShuttles();
        _sortedShuttles.Sort((x, y) =>
        {
            if (x.state == y.state) return 0;
            if (x.state == Shuttle.State.Completed && y.state != Shuttle.State.Completed) return -1;
            if (y.state == Shuttle.State.Completed) return 1;
            if (x.state == Shuttle.State.InProcess) return -1;
            if (y.state == Shuttle.State.InProcess) return 1;
            if (x.state == Shuttle.State.Queued) return -1;
            if (y.state == Shuttle.State.Queued) return 1;
            return 0;
        });

        // Owned factions, those whose shuttle token item is in the inventory, go to the front and
        // unowned ones to the back; e.g. A owned, B unowned, C owned gives C, A, B, because each
        // owned one is inserted at index 0.
        _sortedFactions = new List<Faction>();
        List<Faction> allFactions = Account.Instance.character.factions;
        int factionCount = allFactions.Count;
        for (int i = 0; i < factionCount; i++)
        {
            Faction faction = allFactions[i];
            Item token = Account.Instance.character.FindItemByArchetypeId(faction.shuttle_token_id);

            if (token != null)
            {
                _sortedFactions.Insert(0, faction); // Push owned faction
            }
            else
            {
                _sortedFactions.Add(faction); // Push unowned faction
            }
        }

        GameEvent gameEvent = null;
        _sortedEventFactions = new List<Faction>();
        // Each faction with a shuttle-token event is moved to index 0 and recorded in
        // _sortedEventFactions; gameEvent keeps the last one found.
        for (int i = 0; i < factionCount; i++)
        {
            Faction faction = _sortedFactions[i];
            GameEvent factionGameEvent = faction.FindGameEventForShuttleTokens();
            if (factionGameEvent != null)
            {
                gameEvent = factionGameEvent;
                _sortedEventFactions.Add(faction);
                _sortedFactions.Remove(faction);
                _sortedFactions.Insert(0, faction); // Push event faction
            }
        }

        // sort event stuff
        if (gameEvent != null)
        {
            SortEventItems(gameEvent, _sortedEventFactions);
        }
    }

    private GameEvent GetGameEventForVoting()
    {
        // If several factions have events, the last one in the character's list wins.
        GameEvent gameEvent = null;

        for (int i = 0; i < Account.Instance.character.factions.Count; i++)
        {
            Faction faction = Account.Instance.character.factions[i];
            GameEvent factionGameEvent = faction.FindGameEventForShuttleTokens();
            if (factionGameEvent != null)
            {
                gameEvent = factionGameEvent;
            }
        }

        if (gameEvent != null)
        {
            GameEvent.Phase currentPhase = gameEvent.CurrentPhase();
            // Only returns an event whose current phase has multiple goals, so events without a
            // real choice add no voting row.
            if (currentPhase != null && currentPhase.HasMultipleGoals)
            {
                return gameEvent;
            }
        }

        return null;
    }

    private void SortEventItems(GameEvent gameEvent, List<Faction> eventItems)
    {
        string eventInstancePrefKey = "event_shuttle_order_id";
        string eventItemsPrefKey = "event_shuttle_order_value";

        var factionIds = new List<int>();

        // Use the same order that was seen by the player last time (so it doesn't refresh all the time)
        if (PlayerPrefs.HasKey(eventInstancePrefKey) && PlayerPrefs.GetInt(eventInstancePrefKey) == gameEvent.instance_id)
        {
            string allFactionIdsString = PlayerPrefs.GetString(eventItemsPrefKey);
            var factionIdStrings = allFactionIdsString.Split(',');
            for (int i = 0; i < factionIdStrings.Length; i++)
            {
                // Int32.Parse throws if the stored string holds a value that is not a number.
                factionIds.Add(Int32.Parse(factionIdStrings[i]));
            }
        }
        // Shuffle and save new order for the next time
        else
        {
            for (int i = 0; i < eventItems.Count; i++)
            {
                int factionId = eventItems[i].id;
                factionIds.Add(factionId);
            }
            // Shuffling depends on the environment flag; without it the order stays as in
            // _sortedFactions.
            if (Account.Instance.environment.factionEventOrderRandom)
            {
                factionIds.Shuffle();
            }

            string[] factionIdStrings = new string[eventItems.Count];
            for (int i = 0; i < factionIdStrings.Length; i++)
            {
                factionIdStrings[i] = factionIds[i].ToString();
            }

            string allFactionIdsString = String.Join(",", factionIdStrings);
            // The instance id and the comma-joined ids are saved together, so the next call for
            // the same event reads back this order.
            PlayerPrefs.SetInt(eventInstancePrefKey, gameEvent.instance_id);
            PlayerPrefs.SetString(eventItemsPrefKey, allFactionIdsString);
            PlayerPrefs.Save();
        }

        // Orders by position in factionIds; an id missing from the list gets IndexOf -1 and sorts
        // ahead of all listed ones.
        eventItems.Sort((x, y) => factionIds.IndexOf(x.id).CompareTo(factionIds.IndexOf(y.id)));
    }

    public void ShowTransmissions()
    {
    }

    private void SetInitialScrollLocation()
    {
        // Horizontal position 0 is the left end of the scroll range.
        factionListScrollRect.horizontalNormalizedPosition = 0.0f;
    }

    public void ResetFactionFocusHighlights()
    {

    }

    public void OnCloseClick()
    {
        // Put it back where we found it, so the next time it opens it's in the correct place.
        SetInitialScrollLocation();

        focusFactionId = 0;
        ResetFactionFocusHighlights();

        // Reopen the panel we came from, if applicable.
        UIPanel source = openingContext;
        Close();
        if (source != null)
        {
            source.Open();
        }
    }
}
