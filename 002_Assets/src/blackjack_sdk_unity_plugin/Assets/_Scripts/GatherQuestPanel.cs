/*
 * Runs a game event's gather phase: it shows either a faction grid with one item per phase goal
 * or, once the context has an adventure pool, a virtual list of that pool's adventures in a stable
 * order. Static helpers reach the panel through UIMgr to switch to a goal's pool or to show the
 * crafting or item-get sub panel inside it. OnEnter draws through UpdateContent and subscribes to
 * content and event changes, and OnExit unsubscribes. UpdateContent is the central redraw, and it
 * stops with a phase-complete error whenever the event's opened phase is no longer current. Pool
 * refreshes go from the header button through a cost or confirm popup to a locked-UI network
 * request.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GatherQuestPanel : UIPanel, VirtualList.IListSource
{
	[Header("Faction Buckets")]
	public GameObject factionItemsGroup;
	public GatherFactionItem[] gatherFactionItems;

	[Header("Gather Quest List")]
	public GameObject gatherAdventuresGroup;
	public VirtualList.AbstractVirtualList gatherAdventureList;

	[Header("Top HUD")]
	public TopHudBar topHUDBar;

	[Header("Goal Points Area")]
	public EventGoalProgressPoller singleGoalPoller;
	public EventGoalProgressPoller multiGoalPoller;

	[Header("Threshold Footer")]
	public EventThresholdRewardsProgress thresholdProgress;

	[Header("Sub Panels")]
	public GameObject subPanelWrapper;
	public ItemGetPanel itemGetPanel;
	public SpecialistCraftingPanel specialistCraftingPanel;

	[Header("Event Footer")]
	public GameObject phaseProgressGroup;
	public TextMeshProUGUI currentFactionVPAmount;
	public TextMeshProUGUI totalFactionVPAmount;

	[HideInInspector]
	public GatherPanelContext context;

	/// <summary>
	/// Holds adventure ids in display order and persists across redraws, so adventures that survive
	/// a pool refresh keep their rows; SetItem maps each list index through it.
	/// </summary>
	List<int> adventureSortOrder = new List<int>();

	EventsPanelHeader _header;
	GameEvent _gameEvent;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

	void Start()
	{
		// SetEvent uses _header, so it depends on Start having run first.
		_header = GetComponent<EventsPanelHeader>();
		_header.btnClose.onClick.AddListener(Close);
		_header.backBtn.onClick.AddListener(OnBack);

		if (specialistCraftingPanel != null)
		{
			specialistCraftingPanel.craftingPanel.OnFollowSource += () => { Close(); };
			specialistCraftingPanel.OnClose += () => { EnableSubPanel(null); };
		}

		if (itemGetPanel != null)
		{
			itemGetPanel.OnFollowSource += () => { Close(); };
			itemGetPanel.OnClose += () => { EnableSubPanel(null); };
		}
	}

	public void SetEvent(GameEvent gameEvent)
	{
		_header.Set(gameEvent);
		_gameEvent = gameEvent;
		// Both pollers stay off until UpdateProgressPollers picks the one that matches the phase's
		// goal count.
		singleGoalPoller.PollingEnabled = false;
		multiGoalPoller.PollingEnabled = false;
	}

	void OnBack()
	{
		bool goalPoolsKnown = context.AdventurePool != null;
		// When an adventure list is showing and the phase offers a goal choice, clearing poolId
		// and drawing the faction grid steps back one level inside this panel.
		if (goalPoolsKnown && !_gameEvent.CurrentPhase().NoGoalChoice)
		{
			context.poolId = 0;
			SetFactionChoices();
		}
		else
		{
			// For goal-less phases, there's no reason to go back to faction selection.
			// Instead, go back to the EventsPanel.
			var eventsPanel = UIMgr.Instance.FindPanel<EventsPanel>();
			eventsPanel.SetEvent(context.GameEvent);
			eventsPanel.Open();
		}

		UpdateGatherRefreshButton();
	}

	public static void Open(GatherPanelContext context)
	{
		UIMgr.Instance.EnsurePanel<GatherQuestPanel>(panel =>
		{
			panel.context = context;
			panel.SetEvent(context.GameEvent);
			panel.Open();
		});
	}

	public override Action Resumer()
	{
		// The event and the context are captured now, so the returned action reopens with these
		// values even if the fields change before it runs.
		var ge = _gameEvent;
		var ctx = context;

		return () =>
		{
			context = ctx;
			SetEvent(ge);
			Open();
		};
	}

	protected override void OnEnter()
	{
		UpdateContent();

		_gameEvent.OnContentChanged += OnContentChanged;
		Account.Instance.character.EventsChanged += OnEventChanged;

		thresholdProgress.Set(this, _gameEvent);
		topHUDBar.Open(true);
	}

	void OnContentChanged()
	{
		// The redraw is queued through NetMsg.AfterDeserialize instead of running immediately.
		NetMsg.AfterDeserialize(response => UpdateContent());
	}

	void UpdateContent()
	{
		var currentPhase = _gameEvent.CurrentPhase();

		if (CheckPhaseCompletion(currentPhase))
		{
			return;
		}

		if (context.AdventurePool != null)
		{
			SetAdventures(currentPhase);
		}
		else
		{
			SetFactionChoices();
		}

		// The phase progress footer is shown only for phases without a goal choice.
		phaseProgressGroup.SetActive(currentPhase != null && currentPhase.NoGoalChoice);

		EnableSubPanel(null);
		UpdateProgressPollers();
		UpdateGatherRefreshButton();
	}

	void OnEventChanged()
	{
		var currentPhase = _gameEvent.CurrentPhase();

		if (CheckPhaseCompletion(currentPhase))
		{
			return;
		}
	}

	bool CheckPhaseCompletion(GameEvent.Phase currentPhase)
	{
		// A missing current phase, or a current phase other than the one the event opened, counts
		// as complete. Dismissing the error closes the panel, and callers stop drawing when this
		// returns true.
		if (currentPhase == null || _gameEvent.opened_phase != currentPhase.index)
		{
			var title = LanguageManager.instance.GetValue("EventPhaseComplete");
			var message = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
			ErrorPanel.DoStandardError(title, message, Close, null);
			return true;
		}

		return false;
	}

	void SetAdventures(GameEvent.Phase currentPhase)
	{
		// The title is replaced with the faction name only when goal_index falls inside the
		// phase's goal list and that goal has a faction.
		if (currentPhase != null && context.AdventurePool.goal_index < currentPhase.goals.Count)
		{
			var faction = currentPhase.goals[context.AdventurePool.goal_index].faction;
			if (faction != null)
			{
				_header.OverrideTitleDirect(faction.name);
			}
		}

		BuildAdventureSortOrder();
		gatherAdventureList.SetSource(this);

		gatherAdventuresGroup.SetActive(true);
		factionItemsGroup.SetActive(false);
	}

	void BuildAdventureSortOrder()
	{
		// Ensure the AdventurePool matches our pre-defined sort order.
		// We figure this out by first removing adventures from our current sort order
		// that no longer exist in the AdventurePool. These indices then
		// get re-used first as adventures get added into the current sort.
		var removedSortIndices = new List<int>();
		// Worked example: order [5,7,9] with pool [7,9,12]. Id 5 is missing, so slot 0 becomes -1
		// and is recorded; 12 is new and reuses slot 0, giving [12,7,9]. If the pool also held 14,
		// it would be appended, giving [12,7,9,14].
		for (var i = 0; i < adventureSortOrder.Count; ++i)
		{
			var found = false;
			for (var j = 0; j < context.AdventurePool.adventures.Count; ++j)
			{
				if (adventureSortOrder[i] == context.AdventurePool.adventures[j].id)
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				adventureSortOrder[i] = -1;
				removedSortIndices.Add(i);
			}
		}

		// The golden octopus is pulled out of the sorting work here
		// because the order may not be useful when refreshing pools where
		// it may not exist before and after a refresh.
		GatherAdventure octopus = null;

		for (var i = 0; i < context.AdventurePool.adventures.Count; ++i)
		{
			var adventure = context.AdventurePool.adventures[i];

			if (adventure.golden_octopus)
			{
				octopus = adventure;
			}

			if (adventureSortOrder.Contains(adventure.id))
			{
				continue;
			}

			if (removedSortIndices.Count > 0)
			{
				var index = removedSortIndices[0];
				removedSortIndices.RemoveAt(0);
				adventureSortOrder[index] = adventure.id;
			}
			else
			{
				adventureSortOrder.Add(adventure.id);
			}
		}

		// Leftover -1 slots remain only when more adventures were removed than added.
		adventureSortOrder.RemoveAll(id => id == -1);

		if (octopus != null)
		{
			adventureSortOrder.Remove(octopus.id);
			adventureSortOrder.Insert(0, octopus.id);
		}
	}

	void UpdateProgressPollers()
	{
		singleGoalPoller.PollingEnabled = false;
		multiGoalPoller.PollingEnabled = false;

		var currentPhase = _gameEvent.CurrentPhase();
		if (currentPhase != null && currentPhase.goals != null && currentPhase.goals.Count > 0)
		{
			if (currentPhase.goals.Count == 1)
			{
				singleGoalPoller.Set(_gameEvent);
				singleGoalPoller.PollingEnabled = true;
			}
			else // If there are more than 1
			{
				multiGoalPoller.Set(_gameEvent);
				multiGoalPoller.PollingEnabled = true;
			}
		}
	}

	/// <summary>
	/// BuildAdventureSortOrder runs before SetSource, which gives the order list one entry per pool
	/// adventure, so indices below Count are valid in SetItem.
	/// </summary>
	public int Count => context.AdventurePool.adventures.Count;

	public void SetItem(GameObject view, int index)
	{
		var item = view.GetComponent<GatherQuestItem>();

		GatherAdventure questData = null;

		var adventureIdToLookup = adventureSortOrder[index];
		for (var i = 0; i < context.AdventurePool.adventures.Count; ++i)
		{
			if (context.AdventurePool.adventures[i].id == adventureIdToLookup)
			{
				questData = context.AdventurePool.adventures[i];
				break;
			}
		}

		// When the id is not in the pool, the view keeps its earlier content.
		if (questData != null)
		{
			item.Set(questData, context);
		}
	}

	void SetFactionChoices()
	{
		_header.OverrideTitleDirect(null);

		var currentPhase = _gameEvent.CurrentPhase();
		for (var i = 0; i < gatherFactionItems.Length; ++i)
		{
			// Items beyond the phase's goal count are hidden; goals beyond the number of items are
			// not shown.
			if (i >= currentPhase.goals.Count)
			{
				gatherFactionItems[i].gameObject.SetActive(false);
				continue;
			}

			gatherFactionItems[i].gameObject.SetActive(true);
			gatherFactionItems[i].Set(currentPhase.goals[i]);
		}

		gatherAdventuresGroup.SetActive(false);
		factionItemsGroup.SetActive(true);
	}

	protected override void OnExit()
	{
		// specialistCraftingPanel is used here without a null check, unlike itemGetPanel.
		specialistCraftingPanel.Entered = false;
		if (itemGetPanel != null)
		{
			itemGetPanel.Entered = false;
			itemGetPanel.Cleanup();
		}

		gatherAdventureList.Clear();
		_header.Cleanup();

		thresholdProgress.Set(null, null);
		_gameEvent.OnContentChanged -= OnContentChanged;
		Account.Instance.character.EventsChanged -= OnEventChanged;

		singleGoalPoller.PollingEnabled = false;
		multiGoalPoller.PollingEnabled = false;

		topHUDBar.Close();
	}

	public override void OnEscapePressed()
	{
		if (specialistCraftingPanel.Entered)
		{
			specialistCraftingPanel.OnEscapePressed();
		}
		else if (itemGetPanel != null && itemGetPanel.Entered)
		{
			itemGetPanel.Close();
		}
		else
		{
			base.OnEscapePressed();
		}
	}

	// Static helper: open the SpecialistCraftingPanel as an inner panel on THIS outer panel
	public static void OpenSpecialistCrafting(SpecialistCraftPanelContext context)
	{
		var pan = UIMgr.Instance.FindPanel<GatherQuestPanel>();
		pan.specialistCraftingPanel.Open(context);
		pan.EnableSubPanel(pan.specialistCraftingPanel.gameObject);
	}

	// Static helper: open the ItemGetPanel as an inner panel on THIS outer panel
	public static void OpenItemGet(EquipmentArchetype archetype)
	{
		var pan = UIMgr.Instance.FindPanel<GatherQuestPanel>();
		pan.itemGetPanel.Open(pan.context, archetype);
		pan.EnableSubPanel(pan.itemGetPanel.gameObject);
	}

	// Static helper: open a gather pool for a particular faction from within this outer panel
	// This would replace the faction choice view within this panel; it does not close this panel.
	public static void OpenGoalPool(GameEvent.PhaseGoal goal)
	{
		var pan = UIMgr.Instance.FindPanel<GatherQuestPanel>();
		// Only gather content has pools; for any other content this returns without changing
		// anything.
		var gatherContent = pan._gameEvent.content as GameEvent.GatherEventContent;
		if (gatherContent == null)
			return;

		var pool = gatherContent.PoolForGoal(goal);
		// poolId is written before the null check, so a goal without a pool resets it to 0 without
		// redrawing.
		pan.context.poolId = pool == null ? 0 : pool.id;

		if (pool == null)
			return;

		// When the panel is already entered it redraws in place; otherwise Open leads to OnEnter,
		// which calls UpdateContent.
		if (pan.Entered)
			pan.UpdateContent();
		else
			pan.Open();
	}

	private void EnableSubPanel(GameObject subPanel)
	{
		// At most one sub panel is active and marked Entered; passing null hides both sub panels
		// and the wrapper.
		itemGetPanel.gameObject.SetActive(subPanel == itemGetPanel.gameObject);
		itemGetPanel.Entered = (subPanel == itemGetPanel.gameObject);

		specialistCraftingPanel.gameObject.SetActive(subPanel == specialistCraftingPanel.gameObject);
		specialistCraftingPanel.Entered = (subPanel == specialistCraftingPanel.gameObject);

		subPanelWrapper.SetActive(subPanel != null);
	}

	void UpdateGatherRefreshButton()
	{
		var gatherContent = _gameEvent.content as GameEvent.GatherEventContent;
		if (gatherContent != null)
		{
			// The refresh button appears only while an adventure list is showing, not on the
			// faction grid.
			if (context != null && context.AdventurePool != null)
			{
				_header.ShowRefreshButton(OnRefreshGatherPools);
			}
			else
			{
				_header.HideRefreshButton();
			}
		}
		else
		{
			_header.HideRefreshButton();
		}
	}

	void OnRefreshGatherPools()
	{
		var gatherContent = _gameEvent.content as GameEvent.GatherEventContent;

		// A positive cost asks for payment; a zero or negative cost asks only for confirmation.
		// Both paths end in RefreshGatherPools.
		if (gatherContent.refresh_cost.Amount > 0)
		{
			PurchasePopupPanel.Build()
				.Cost(gatherContent.refresh_cost)
				.DisableChronitonTimerText()
				.TMessage("GalaxyEvent_Refresh_DilithiumConfirm")
				.OnCompletion(RefreshGatherPools)
				.Show();
		}
		else
		{
			ConfirmationPopupPanel.Build()
				.TMessage("GalaxyEvent_Refresh_Confirm")
				.OnConfirm(RefreshGatherPools)
				.Show();
		}
	}

	void RefreshGatherPools()
	{
		UIMgr.Instance.IsUILocked = true;

		// The success callback only unlocks the UI, and the error handler unlocks it on failure;
		// this method does not redraw the panel itself.
		GatherMessages.Refresh(_gameEvent.instance_id, _gameEvent.opened_phase, context.poolId, (response) =>
		{
			UIMgr.Instance.IsUILocked = false;
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
