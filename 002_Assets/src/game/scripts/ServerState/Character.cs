/*
 * Holds the client's copy of a player's character as the server sends it, and turns each update
 * into change events, scheduled notifications and popups. Serialize reads the server keys in a
 * fixed order. When a read reports a change, the matching event is raised. A pass that starts
 * while id is still 0 counts as initial hydration, which suppresses the level-up and new-ship
 * reactions. The many Find and Get helpers are linear scans over the lists that Serialize fills.
 * Nested types parse energy, boost windows, stored immortals and tickets, and ReplayEnergy
 * computes the live energy balance from a basis time set while reading.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JalvoLio;
using Assets.AlvaTra.Scripts.ServerState.Starbase;
using TalreRia;

[System.Serializable]
public class Character : NetMsg.RootObject, JsonSerializable.ISerializable
{
	/// <summary>
	/// Predicate for FindAllCrewWithSymbol; returning false leaves that crew out of the result.
	/// </summary>
	public delegate bool CrewFilter(Crew crew);

	public int id;
	public string display_name;
	public bool usingDefaultName;
	public int xp;
	public int xp_for_current_level;
	public int xp_for_next_level;
	public int max_level;
	public int itemLimit;
	public int crewLimit;
	public int crewLimitIncreasePerPurchase;
	public Cost nextCrewLimitIncreaseCost;
	public bool canPurchaseCrewLimitIncrease;
	public CrewAvatar crewAvatar;
	public DailyRewardsState dailyRewardsState;
	public List<Pvp.Division> pvpDivisions;
	public Pvp.RewardTimer pvpTimer;
	public Timestamp scanCooldown;
	public int scanSpeedupsToday;
	public int currentShipId;
	public NavMap navMap;
	public List<NavMapCallToAction> navMapCallsToAction;
	public Conflict.ConflictProgress activeConflict;
	public List<Faction> factions;
	public int shuttleBays;
	public Cost nextShuttleBayCost;
	public bool canPurchaseShuttleBay;
	public List<GameEvent> events;
	public bool traveling;
	public int tng_the_game_level;
	public Timestamp nextDailyActivityReset;
	public Timestamp nextStarbaseDonationReset;
	public bool levelUpEventHappened;
	public bool shipChangeEventHappened;
	public bool conflictGodMode;
	public int itemGodMode;
	public DaboWheel dabo;
	public Tickets cadetTickets;
	public Tickets pvpTickets;
	public Tickets eventTickets;
	public Cadet.Schedule cadetSchedule;
	public bool cadetOverridden;
	public List<Gauntlet> gauntlets;
	public StimPack stimpack;
	public bool stimpackAlreadyExpired;
	public Timestamp nextFleetActivityReset;
	public string locationChannelPrefix;
	public int fakePvpRewardMonth;
	public AntiMacroQuestion antiMacroQuestion;
	public List<BossFight> bossFights;
	/// <summary>
	/// Becomes true after the first loading pass of Serialize, so every later load is treated as a
	/// reload and compared against previousCrew.
	/// </summary>
	private bool everRead;
	/// <summary>
	/// Honor paid per rarity step; GetHonorValueOfCrew indexes it by a crew's maxRarity minus one.
	/// </summary>
	public int[] dismissHonorPerStar;
	/// <summary>
	/// Read as a list from the server, but only its first entry is exposed, through the Starbase
	/// property.
	/// </summary>
	private List<Starbase> starbase;
	private List<StarbaseRoomData> starbaseRooms;
	public List<VoyageDescription> voyageDescriptions;
	public VoyageSummaryFlavor voyageSummaryFlavor;
	public List<Reroll> rerollDescriptions;
	private MissionFetcher missionFetcher;
	/// <summary>
	/// True while Serialize runs on a character whose id was still 0 at the start of the call. It
	/// is assigned only there, so it keeps its value until the next Serialize call, which lets
	/// DispatchBossFightAdded and RegisterFaction tell hydration apart from later updates.
	/// </summary>
	private bool _performingInitialHydration;
	public int level = 1;
	public Location location = new Location();
	public Location destination = new Location();
	public List<Item> items = new List<Item>();
	public List<OwnedCrew> crew = new List<OwnedCrew>();
	public List<UnownedCrew> crewBorrows = new List<UnownedCrew>();
	public List<CrewShare> crewShares = new List<CrewShare>();
	public List<StoredImmortal> storedImmortals = new List<StoredImmortal>();
	public List<OpenPack> openPacks = new List<OpenPack>();
	public BattleStations.Roster battleStations = new BattleStations.Roster();
	public List<Ship> ships = new List<Ship>();
	public int shipCount = 1;
	public List<Mission> accepted_missions = new List<Mission>();
	public List<Quest> freestandingQuests = new List<Quest>();
	public List<ShuttleAdventure> shuttle_adventures = new List<ShuttleAdventure>();
	public List<Dispute> disputes = new List<Dispute>();
	public List<DailyActivity> dailyActivities = new List<DailyActivity>();
	public List<Dispute.History> disputeHistories = new List<Dispute.History>();
	public List<TutorialProgress> tutorialProgress = new List<TutorialProgress>();
	public List<FleetActivity> fleetActivities = new List<FleetActivity>();
	public List<Buff> crewCollectionBuffs = new List<Buff>();
	public List<Buff> starbaseBuffs = new List<Buff>();
	/// <summary>
	/// Level held just before the most recent level rise seen by Serialize; -1 until a rise
	/// happens.
	/// </summary>
	public int previousKnownLevel = -1;
	/// <summary>
	/// Ship count taken at the start of each Serialize, compared afterwards to detect a newly
	/// gained ship.
	/// </summary>
	public int previousKnownShipCount = -1;
	/// <summary>
	/// Snapshot of crew taken before a reload so that newly obtained crew can be found.
	/// </summary>
	private List<OwnedCrew> previousCrew = new List<OwnedCrew>();
	public List<Voyage> voyages = new List<Voyage>();
	public List<CryoCollection> cryoCollections = new List<CryoCollection>();
	public Game.Season.Manager seasonManager = new Game.Season.Manager();
	public ReplayEnergy energy = new ReplayEnergy();

	public Character()
	{
		// Each character owns one mission fetcher, bound to it here; every FindOrFetchMission
		// overload delegates to it.
		missionFetcher = new MissionFetcher(this);
	}

	/// <summary>
	/// Argument-free notifications raised through DispatchEvent, mostly from Serialize when the
	/// matching field changes.
	/// </summary>
	public event System.Action NavMapChanged;
	public event System.Action NavMapCallsToActionChanged;
	public event System.Action CrewChanged;
	public event System.Action CrewCountChanged;
	public event System.Action CrewLimitChanged;
	public event System.Action ItemsChanged;
	public event System.Action ItemCountChanged;
	public event System.Action LocationChanged;
	public event System.Action DestinationChanged;
	public event System.Action LevelChanged;
	public event System.Action XpChanged;
    public event System.Action CurrentShipChanged;
	public event System.Action MissionsChanged;
	public event System.Action QuestsChanged;
	public event System.Action ShuttlesChanged;
	public event System.Action ShuttleBaysChanged;
	public event System.Action NextCostShuttleBayChanged;
	public event System.Action NextCostCrewLimitIncreaseChanged;
	public event System.Action DisputesChanged;
	public event System.Action DisputeHistoriesChanged;
	public event System.Action EnergyDataUpdated;
	public event System.Action CadetScheduleChanged;
	public event System.Action ScanDataUpdated;
	public event System.Action DailyActivitiesChanged;
	public event System.Action DailyActivitiesRefreshed;
	public event System.Action FleetActivitiesChanged;
	public event System.Action FreestandingQuestsChanged;
	public event System.Action DisplayNameChanged;
	public event System.Action CrewAvatarChanged;
	public event System.Action DailyRewardsStateChanged;
	public event System.Action EventsChanged;
	public event System.Action BoostBoundaryCrossed;
	public event System.Action GauntletDataChanged;
	public event System.Action StimPackChanged;
	public event System.Action OnMilestoneChanged;

	public Starbase Starbase
	{
		// Attaches the separately serialized room list to the first starbase on every read, so the
		// returned object always carries the latest starbase_rooms. Returns null before any
		// starbase arrives, when the list is empty, or after ClearStarbase.
		get
		{
			if (starbase == null || starbase.Count == 0)
			{
				return null;
			}
			starbase[0].Rooms = starbaseRooms;

			return starbase[0];
		}
	}

	public Gauntlet ActiveGauntlet()
	{
		// Only the first gauntlet counts as active; a list that was never received or is empty
		// gives null.
		if (gauntlets == null)
		{
			return null;
		}
		if (gauntlets.Count == 0)
		{
			return null;
		}
		return gauntlets[0];
	}

	public bool HasCrewInBuyBack() {
		foreach (Crew crew in this.crew)
		{
			if (crew.inBuyBackState)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts owned crew minus those in the buy-back state; 10 crew with 2 in buy-back give 8.
	/// </summary>
	public int CrewCountWithOverFlow() {
		int count = crew.Count;
		foreach (Crew crew in this.crew)
		{
			if (crew.inBuyBackState)
			{
				count--;
			}
		}
		return count;
	}

	public void ClearStarbase()
	{
		// Clearing in place also empties any reference handed out earlier, such as the Rooms list
		// assigned by the Starbase getter. Both fields are then dropped.
		if (starbase != null)
		{
			starbase.Clear();
			starbaseRooms.Clear();
		}

		starbase = null;
		starbaseRooms = null;
	}

    public void Serialize(JsonSerializable.IStreamSerializer s)
    {
		// An id of 0 before reading means nothing has been loaded yet, so this pass is the initial
		// hydration. The crew notification manager is told as well.
		_performingInitialHydration = (id == 0);
		if (_performingInitialHydration)
		{
			CrewNotificationManager.instance.PerformingInitialHydration = true;
		}

        // Taken before ships is read so that the count after reading can show added ships.
        previousKnownShipCount = ships.Count;

        s.Serialize("id", ref id);
		s.Serialize("item_limit", ref itemLimit);

        s.Serialize("crew_limit_increase_per_purchase", ref crewLimitIncreasePerPurchase);
        // This method treats each serializer call's return value as "field changed", and raises
        // the matching event only then.
        if (s.Serialize("crew_limit", ref crewLimit))
        {
            DispatchEvent(CrewLimitChanged);
        }

        if (s.Serialize("next_crew_limit_increase_cost", ref nextCrewLimitIncreaseCost))
        {
            DispatchEvent(NextCostCrewLimitIncreaseChanged);
        }

        // The cost and the purchasable flag raise the same event, so one update can deliver it
        // twice.
        if (s.Serialize("can_purchase_crew_limit_increase", ref canPurchaseCrewLimitIncrease))
        {
            DispatchEvent(NextCostCrewLimitIncreaseChanged);
        }

        if (s.Serialize("shuttle_bays", ref shuttleBays))
        {
			// Not raised inline; the event is registered as a NetMsg.AfterDeserialize callback,
			// which receives the response.
			NetMsg.AfterDeserialize((NetMsg.Response response) => { DispatchEvent(ShuttleBaysChanged); });
        }

        if (s.Serialize("next_shuttle_bay_cost", ref nextShuttleBayCost))
        {
            DispatchEvent(NextCostShuttleBayChanged);
        }

        if (s.Serialize("can_purchase_shuttle_bay", ref canPurchaseShuttleBay))
        {
            DispatchEvent(NextCostShuttleBayChanged);
        }

		if (s.SerializeList<List<Gauntlet>>("gauntlets", ref gauntlets))
		{
			DispatchEvent(GauntletDataChanged);
		}

		s.Serialize("using_default_name", ref usingDefaultName);

        if (s.Serialize("display_name", ref display_name))
        {
            DispatchEvent(DisplayNameChanged);
        }

		// prev_level is taken before reading so the comparison can see a rise. For example, going
		// from 4 to 5 records previousKnownLevel 4.
		var prev_level = level;
        if (s.Serialize("level", ref level))
        {
			var leveledUp = (prev_level < level);
			if (leveledUp)
			{
				previousKnownLevel = prev_level;
			}

			// During initial hydration a higher level is expected, so no level-up flag, event or
			// notification is produced. previousKnownLevel is still updated.
			if (!_performingInitialHydration && leveledUp)
			{
				levelUpEventHappened = true;
				DispatchEvent(LevelChanged);
				UpdateLevelNotifications();
			}

			// Runs on any reported level change, including hydration and decreases. Each time, it
			// grants every achievement from Level_1 up to the current level.
			UnlockLevelAchievements();
        }

        s.Serialize("max_level", ref max_level);
        s.Serialize("xp_for_current_level", ref xp_for_current_level);
        s.Serialize("xp_for_next_level", ref xp_for_next_level);

        if (s.Serialize("xp", ref xp))
        {
            DispatchEvent(XpChanged);
        }

        if (s.Serialize("location", ref location))
        {
            DispatchEvent(LocationChanged);
        }

        // DestinationChanged is raised only for a non-null destination whose place is non-empty.
        if (s.Serialize("destination", ref destination) && destination != null && destination.place.Length > 0)
        {
            DispatchEvent(DestinationChanged);
        }

        // A new ship is recognised only outside hydration and only when the count grew, for
        // example from 3 to 4. That sets the flag consumed by PerformChainStateCheckForPopups and
        // checks PvP divisions.
        if (s.SerializeList("ships", ref ships) && !_performingInitialHydration && previousKnownShipCount < ships.Count)
        {
            shipChangeEventHappened = true;
		    CheckForDivisionUnlock();
        }

        if (s.Serialize("navmap", ref navMap))
        {
            DispatchEvent(NavMapChanged);
        }

        if (s.SerializeList("nav_map_calls_to_action", ref navMapCallsToAction))
        {
            DispatchEvent(NavMapCallsToActionChanged);
        }

		// A reload is a loading pass that follows an earlier one. Its crew list is copied first
		// because the read below replaces crew.
		bool performingReload = s.isLoading && everRead;
		if (performingReload)
		{
			previousCrew.Clear();
			previousCrew.AddRange(crew);
		}
		
		if (s.SerializeList("crew", ref crew))
		{
			if (performingReload)
			{
				// Each crew entry that Contains does not find in the snapshot fires a CrewObtained
				// tutorial event with its symbol. On the first load none fire.
				for(int i = 0; i < crew.Count; i++)
				{
					if(!previousCrew.Contains(crew[i]))
					{
						TutorialStateMachineManager.Instance.FireEvent(
						new Dictionary<string,string>() {
							{"event", "CrewObtained"},
							{"symbol", crew[i].symbol},
						});
					}
				}
			}

			DispatchEvent(CrewChanged);
		}

		s.SerializeList("crew_borrows", ref crewBorrows);
		s.SerializeList("crew_shares", ref crewShares);
		s.SerializeArray("honor_reward_by_rarity", ref dismissHonorPerStar);

		if (s.SerializeList("items", ref items))
		{
			DispatchEvent(ItemsChanged);
		}

		if (s.SerializeList("events", ref events))
		{
			// Sorted by status in descending order (y compared to x), so the highest status ends
			// up at index 0, which GetCurrentEvent returns.
			if (events.Count > 1)
			{
				events.Sort(delegate (GameEvent x, GameEvent y)
				{
					return y.status.CompareTo(x.status);
				});
			}

			DispatchEvent(EventsChanged);
			// Reschedules the timer that raises EventsChanged again at the next event start or
			// end.
			SetupEventBoundaryTrigger();
		}

		s.SerializeList("factions", ref factions);

		if (s.SerializeList("accepted_missions", ref accepted_missions))
		{
			DispatchEvent(MissionsChanged);
		}

		if (s.SerializePolymorphicList("freestanding_quests", ref freestandingQuests, Quest.QuestFactory))
		{
			DispatchEvent(FreestandingQuestsChanged);
		}

		if (s.SerializeList("shuttle_adventures", ref shuttle_adventures))
		{
			NetMsg.AfterDeserialize((NetMsg.Response response) => { DispatchEvent(ShuttlesChanged); });
		}

		if (s.SerializeList("disputes", ref disputes))
		{
			DispatchEvent(DisputesChanged);
		}

		if (s.Serialize("current_ship_id", ref currentShipId))
		{
			DispatchEvent(CurrentShipChanged);
		}

		s.SerializeList("open_packs", ref openPacks);

		// ReplayEnergy reads its own keys and reports whether energy or boost-window data changed.
		// Only then are the energy and boost notifications rebuilt.
		if (energy.Serialize(s))
        {
            DispatchEvent(EnergyDataUpdated);
            UpdateEnergyNotifications();
			UpdateEnergyBoostNotifications();
		}

		s.Serialize("cadet_tickets", ref cadetTickets);
		s.Serialize("pvp_tickets", ref pvpTickets);
		s.Serialize("event_tickets", ref eventTickets);

		s.SerializeList("stored_immortals", ref storedImmortals);

		// Only a cooldown change triggers the update; a change to scan_speedups_today alone does
		// not.
		bool didChangeScanData = false;
		didChangeScanData |= s.SerializeTimestamp("seconds_to_scan_cooldown", ref scanCooldown);
		s.Serialize("scan_speedups_today", ref scanSpeedupsToday);
		if (didChangeScanData)
		{
			DispatchEvent(ScanDataUpdated);
			UpdateScanCooldownNotifications();
		}

		s.Serialize("active_conflict", ref activeConflict);

		s.Serialize("tng_the_game_level", ref tng_the_game_level);

        s.SerializeTimestamp("next_daily_activity_reset", ref nextDailyActivityReset);
		s.SerializeTimestamp("next_starbase_donation_reset", ref nextStarbaseDonationReset);
		if (s.SerializeList("daily_activities", ref dailyActivities))
		{
			DispatchEvent(DailyActivitiesChanged);

			// The extra Refreshed event is sent on initial hydration, or when the serializer's
			// list mode is kReplace.
			if (_performingInitialHydration || s.Mode == JsonSerializable.ListMode.kReplace)
			{
				DispatchEvent(DailyActivitiesRefreshed);
			}
		}

		// The starbase and its rooms are stored separately and joined lazily by the Starbase
		// getter.
		s.SerializeList("starbase", ref starbase);
		s.SerializeList("starbase_rooms", ref starbaseRooms);

		s.SerializeList("voyage_descriptions", ref voyageDescriptions);
		s.SerializeList("voyage", ref voyages);
		s.Serialize("voyage_summaries", ref voyageSummaryFlavor);
		// The milestone event also needs collections enabled in the environment, matching
		// ClaimableMilestones, which returns 0 otherwise.
		if (s.SerializeList("cryo_collections", ref cryoCollections) && Account.Instance.environment.collectionsEnabled)
		{
			DispatchEvent(OnMilestoneChanged);
		}

		s.SerializeList("reroll_descriptions", ref rerollDescriptions);

		s.SerializeTimestamp("next_fleet_activity_reset", ref nextFleetActivityReset);
		if (s.SerializeList("fleet_activities", ref fleetActivities))
		{
			DispatchEvent(FleetActivitiesChanged);
		}

        if (s.Serialize("crew_avatar", ref crewAvatar))
        {
            DispatchEvent(CrewAvatarChanged);
        }

        if (s.Serialize("daily_rewards_state", ref dailyRewardsState))
        {
            DispatchEvent(DailyRewardsStateChanged);
        }

        s.SerializeList("pvp_divisions", ref pvpDivisions);
        s.Serialize("pvp_timer", ref pvpTimer);

		if (s.SerializeList("dispute_histories", ref disputeHistories))
		{
			DispatchEvent(DisputeHistoriesChanged);
		}

		if (s.Serialize("cadet_schedule", ref cadetSchedule))
		{
			DispatchEvent(CadetScheduleChanged);
		}

		s.Serialize("dabo", ref dabo);

		if (s.Serialize("stimpack", ref stimpack))
		{
			DispatchEvent(StimPackChanged);
		}

		s.Serialize("stimpack_already_expired", ref stimpackAlreadyExpired);

		s.SerializeList("boss_fights", ref bossFights);

		s.SerializeList("tutorials", ref tutorialProgress);
		s.Serialize("location_channel_prefix", ref locationChannelPrefix);

		s.SerializeList("crew_collection_buffs", ref crewCollectionBuffs);
		s.SerializeList("starbase_buffs", ref starbaseBuffs);

		s.Serialize("fake_pvp_reward_month", ref fakePvpRewardMonth);

		// The popup opens whenever a change leaves a non-null question; a question cleared to null
		// opens nothing.
		if (s.Serialize("anti_macro_question", ref antiMacroQuestion) && antiMacroQuestion != null)
			{
				UIMgr.Instance.GotoPanel(typeof(AntiMacroPopup));
			}

		seasonManager.Serialize(s);

		// Marked only after a loading pass, so the next load is handled as a reload.
		everRead = everRead || s.isLoading;

		// Runs last, after every key has been read.
		AfterLoad();
    }

	/// <summary>
	/// Counts claimable cryo collections; always 0 while collections are disabled.
	/// </summary>
	public int ClaimableMilestones()
	{
		if (!Account.Instance.environment.collectionsEnabled)
		{
			return 0;
		}
		
		int count = 0;
		for (int i = 0; i < cryoCollections.Count; i++)
		{
			if (cryoCollections[i].claimable)
			{
				count += 1;
			}
		}
		return count;
	}

	/// <summary>
	/// Maps the three ticket currencies to their pools; any other currency gives null.
	/// </summary>
	public Tickets GetTickets(Currency type)
	{
		switch(type)
		{
			case Currency.CadetTickets: return cadetTickets;
			case Currency.PvpTickets: return pvpTickets;
			case Currency.EventTickets: return eventTickets;
		}
		return null;
	}

	/// <summary>
	/// Rebuilds level, energy and scan-cooldown notifications and removes voyage ones. The energy
	/// boost notification is rebuilt only from Serialize.
	/// </summary>
	public void UpdateNotifications()
	{
		UpdateLevelNotifications();
		UpdateEnergyNotifications();
		UpdateScanCooldownNotifications();

		if (dailyRewardsState != null)
		{
			dailyRewardsState.UpdateNotifications();
		}

		RemoveOldVoyageNotifications();
	}

	public bool HasActiveCadetChallenge()
	{
		return (cadetSchedule != null && cadetSchedule.IsCurrentActive);
	}

	/// <summary>
	/// Returns 0 without a stim pack; otherwise the stim pack decides the discount.
	/// </summary>
	public int DiscountForEnergyCost(int energyCost)
	{
		return (stimpack != null) ? (stimpack.DiscountForEnergyCost(energyCost)) : 0;
	}

	void UpdateLevelNotifications()
	{
		// The scheduled notification is always removed first, and only levels 2 and 3 schedule a
		// replacement.
		Notification.RemoveScheduledLocalNotification("STT.ENGAGEMENT.LVL");

		if (level == 2)
		{
			NotificationDef.TryNotify("level_2_engagement");
		}
		else if (level == 3)
		{
			NotificationDef.TryNotify("level_3_engagement");
		}
	}

	void UpdateEnergyNotifications()
	{
		// Cancels both the scheduled local notification and any in-game one. They are rescheduled
		// only while energy is regenerating, for the time until it is full.
		Notification.RemoveScheduledLocalNotification("STT.ENERGY.REPLENISH");
		SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.CancelInGameNotification("STT.ENERGY.REPLENISH");

		if (energy.Regenerating)
		{
			TimeSpan ts = TimeSpan.FromSeconds(energy.SecondsToRegenerationCompletion);
			NotificationDef.TryNotify("energy_replenish_1", ts);
			// The second notification carries a callback that shows its message as the title of an
			// in-game popup.
			NotificationDef.TryNotify("energy_replenish_2", ts,
				null,
				(string key, string message) => {
					NotificationPopupPanel.Build()
						.Title(message)
						.Show();
				});
		}
	}

	private void UpdateEnergyBoostNotifications()
	{
		Notification.RemoveScheduledLocalNotification("STT.ENERGY.FREE");
		SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.CancelInGameNotification("STT.ENERGY.FREE");
		// Defaults: no window, not claimable, -1 seconds. NextBoostWindow overwrites them only
		// when it finds a qualifying window.
		BoostWindow nextBoost = null;
		bool inClaim = false;
		int secondsTo = -1;
		energy.NextBoostWindow(ref nextBoost, ref inClaim, ref secondsTo);

		// Nothing is scheduled while a boost can be claimed; otherwise the notifications are timed
		// for the start of the next window.
		if (!inClaim)
		{
			TimeSpan ts = TimeSpan.FromSeconds(secondsTo);
			NotificationDef.TryNotify("notif_energy_free_1", ts);
			NotificationDef.TryNotify("notif_energy_free_2", ts,
				null,
				(string key, string message) =>
				{
					NotificationPopupPanel.Build()
						.Title(message)
						.Show();
				});
		}
	}

	void UpdateScanCooldownNotifications()
	{
		Notification.RemoveScheduledLocalNotification("STT.SCAN_COOLDOWN");
		SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.CancelInGameNotification("STT.SCAN_COOLDOWN");

		// Scheduled only while the cooldown timestamp is still running, for its remaining seconds.
		if (scanCooldown.IsIncomplete)
		{
			TimeSpan ts = TimeSpan.FromSeconds(scanCooldown.SecondsFromNow);
			NotificationDef.TryNotify("scan_cooldown_1", ts);
			NotificationDef.TryNotify("scan_cooldown_2", ts,
				null,
				(string key, string message) =>
				{
					NotificationPopupPanel.Build()
						.Title(message)
						.Show();
				});
		}
	}

	/// <summary>
	/// Only removes scheduled voyage notifications; nothing is rescheduled here.
	/// </summary>
	private void RemoveOldVoyageNotifications()
	{
		Notification.RemoveScheduledLocalNotification("STT.VOYAGE.DILEMMA");
		Notification.RemoveScheduledLocalNotification("STT.VOYAGE.RECALLED");
		Notification.RemoveScheduledLocalNotification("STT.VOYAGE.DYING");
	}

	public Ship CurrentShip
	{
		// Looked up by id on each read; null if no ship has currentShipId.
		get { return ShipById(currentShipId); }
	}

	public Ship ShipById(int id)
	{
		for (int i = 0; i < ships.Count; ++i)
		{
			Ship ship = ships[i];
			if (ship.id == id)
			{
				return ship;
			}
		}
		return null;
	}
	
	public override string GetObjectTypeName()
	{
		return "character";
	}
	
	/// <summary>
	/// Compares the character level with the server-configured unlock level. For example, an unlock
	/// level of 10 needs level 10 or higher.
	/// </summary>
	public bool IsFeatureUnlocked(string featureSymbol)
	{
		int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(featureSymbol);
		return level >= unlockLevel;
	}
	
	/// <summary>
	/// A null symbol gives null; otherwise returns the first accepted mission whose symbol compares
	/// equal.
	/// </summary>
	public Mission GetMissionBySymbol(string missionSymbol)
	{
		if (missionSymbol != null)
		{
			for (int i = 0; i < accepted_missions.Count; ++i)
			{
				Mission mission = accepted_missions[i];
				if (missionSymbol.CompareTo(mission.symbol) == 0)
				{
					return mission;
				}
			}
		}
		return null;
	}
	
	public Mission GetMissionById(int missionId)
	{
		// Id 0 never matches a mission.
		if (missionId == 0)
		{
			return null;
		}
		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
			if (mission.id == missionId)
			{
				return mission;
			}
		}
		return null;
	}

	public void FindOrFetchMissionLockUI(int missionId, Action<Mission> callback)
	{
		// Passes true as the third argument, where FindOrFetchMission passes ignoreUILock: false.
		missionFetcher.FetchById(missionId, callback, true);
	}
	
	public void FindOrFetchMission(int missionId, Action<Mission> callback)
	{
        missionFetcher.FetchById(missionId, callback, ignoreUILock: false);
	}
	
	public void FindOrFetchMissionLockUI(string symbol, Action<Mission> callback)
	{
		missionFetcher.FetchBySymbol(symbol, callback, true);
	}
	
	public void FindOrFetchMission(string symbol, Action<Mission> callback)
	{
		missionFetcher.FetchBySymbol(symbol, callback, ignoreUILock: false);
	}

	/// <summary>
	/// Hands the whole id list to the fetcher, which answers with one array in one callback.
	/// </summary>
	public void FindOrFetchMissions(List<int> missionIds, Action<Mission[]> callback)
	{
		missionFetcher.FetchMultiById(missionIds, callback, ignoreUILock: false);
	}

	/// <summary>
	/// A mission is used as it is only when it has both a symbol and loaded quests. Otherwise its
	/// quests are cleared, the UI is locked and EnterCadet is sent. On success the UI is unlocked
	/// and the mission is looked up again, so the callback gets null if the response did not add
	/// it. Errors go to the standard handler that also unlocks the UI.
	/// </summary>
	public void FindOrFetchCadet(int missionId, Action<Mission> callback)
	{
		Mission mission = GetMissionById(missionId);
		if (mission != null && mission.symbol != null && mission.quests != null)
		{
			callback(mission);
		}
		else
		{
			if (mission != null)
			{
				mission.quests = null;
			}

			UIMgr.Instance.IsUILocked = true;

			MissionMessages.EnterCadet(missionId,
				(NetMsg.Response response) => {
					UIMgr.Instance.IsUILocked = false;
					mission = GetMissionById(missionId);
					callback(mission);
				},
				ErrorPanel.DoStandardErrorUnlockUI);
		}
	}

	/// <summary>
	/// Always asks the server, even when dabo is already set. On success it restores the lock state
	/// seen before the call and passes the dabo field as the response left it.
	/// </summary>
	public void FindOrFetchDabo(Action<DaboWheel> callback, bool forceRefresh = false)
	{
		bool wasLocked = UIMgr.Instance.IsUILocked;
		UIMgr.Instance.IsUILocked = true;

		DaboMessages.View(
			(NetMsg.Response _) => {
				UIMgr.Instance.IsUILocked = wasLocked;
				callback(dabo);
			},
			ErrorPanel.DoStandardErrorUnlockUI,
			forceRefresh);
	}

	/// <summary>
	/// Returns the live list, not a copy, so a caller's edits change the character.
	/// </summary>
	public List<Mission> GetAllMissions()
	{
		return this.accepted_missions;
	}

	/// <summary>
	/// Builds a new list holding only the missions whose IsActive returns true.
	/// </summary>
	public List<Mission> GetActiveMissions()
	{
		List<Mission> ms = new List<Mission>();
		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
            if (mission.IsActive())
			{
				ms.Add(mission);
			}
		}
		return ms;
	}
	
	/// <summary>
	/// Searches freestanding quests first, then the current quest of active missions only.
	/// </summary>
	public Quest GetQuestForId(int questId)
	{
		for (int i = 0; i < freestandingQuests.Count; i++)
		{
			Quest quest = freestandingQuests[i];
			if (quest.id == questId)
			{
				return quest;
			}
		}
		
		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
			if (mission.IsActive() && mission.current_quest != null && mission.current_quest.id == questId)
			{
				return mission.current_quest;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Counts every non-completed freestanding quest, plus one for each active mission whose
	/// current quest is not completed.
	/// </summary>
	public int GetTotalActiveQuestCount()
	{
		int count = 0;
		for (int i = 0; i < freestandingQuests.Count; i++)
		{
			Quest quest = freestandingQuests[i];
			if (quest.status != Quest.Status.Completed)
			{
				count++;
			}
		}
		
		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
			if (mission.IsActive() && mission.current_quest != null && (mission.current_quest.status != Quest.Status.Completed))
			{
				count++;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Completed freestanding quests at the place are always left out. bFilterOutCompleted applies
	/// only to mission quests, which also need an active mission that shows its quests.
	/// </summary>
	public List<Quest> GetQuestsForPOI(string placeName, bool bFilterOutCompleted = true)
	{
		List<Quest> foundQuests = new List<Quest>();
		for (int i = 0; i < freestandingQuests.Count; i++)
		{
			Quest quest = freestandingQuests[i];
			if (quest.placeSymbol == placeName && quest.status != Quest.Status.Completed)
			{
				foundQuests.Add(quest);
			}
		}

		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
            if (mission.IsActive() && mission.ShowQuests() && mission.current_quest != null)
			{
				Quest quest = mission.current_quest;
				if (bFilterOutCompleted && quest.status == Quest.Status.Completed)
					continue;
				
				if (quest.placeSymbol != null && quest.placeSymbol.CompareTo(placeName) == 0)
				{
					foundQuests.Add(quest);
				}
			}
		}

		return foundQuests;
	}

	/// <summary>
	/// Counts active missions whose current quest can be redeemed at the place; freestanding quests
	/// are not considered.
	/// </summary>
	public int CountRedeemableQuestsForPOI(string placeSymbol)
	{
		int count = 0;

		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
            if (!mission.IsActive())
				continue;

            if (mission.current_quest != null && mission.current_quest.CanRedeemAt(placeSymbol))
			{
				count += 1;
			}
		}

		return count;
	}
	
	public Pvp.Division FindPvpDivision(int divisionId)
	{
		for (int i = 0; i < pvpDivisions.Count; ++i)
		{
			Pvp.Division div = pvpDivisions[i];
			if (div.id == divisionId)
			{
				return div;
			}
		}
		return null;
	}

	
	public Crew FindCrew(int crewId)
	{
		// Id 0 never matches, and only owned crew are searched.
		if (crewId == 0)
		{
			return null;
		}

		for (int i = 0; i < crew.Count; i++)
		{
			Crew crew = this.crew[i];
			if (crew.id == crewId)
			{
				return crew;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Matches the crew's id against the ids in crewShares.
	/// </summary>
	public bool IsCrewShared(Crew crew)
	{
		int crewId = crew.id;
		for (int i = 0; i < crewShares.Count; ++i)
		{
			if (crewShares[i].id == crewId)
			{
				return true;
			}
		}
		return false;
	}
	
	public Crew FindBorrowedCrew(int crewId)
	{
		for (int i = 0; i < crewBorrows.Count; i++)
		{
			UnownedCrew crew = crewBorrows[i];
			if (crew.id == crewId)
			{
				return crew;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Collects owned crew, then borrowed crew, whose active location is this shuttle. Id 0 returns
	/// null rather than an empty list.
	/// </summary>
	public List<Crew> FindCrewOnShuttle(long shuttleId)
	{
		if (shuttleId == 0) {
			return null;
		}

		List<Crew> crewOnShuttle = new List<Crew>();
		for (int i = 0; i < crew.Count; ++i)
		{
			Crew _crew = crew[i];
			if (_crew.activeLocation.status == CrewActiveStatus.OnShuttle &&
			    _crew.activeLocation.id == shuttleId)
			{
				crewOnShuttle.Add(_crew);
			}
		}
		
		for (int i = 0; i < crewBorrows.Count; ++i)
		{
			Crew _crew = crewBorrows[i];
			if (_crew.activeLocation.status == CrewActiveStatus.OnShuttle &&
			    _crew.activeLocation.id == shuttleId)
			{
				crewOnShuttle.Add(_crew);
			}
		}

		return crewOnShuttle;
	}
	
	/// <summary>
	/// The bar starts at -1, so any crew with a value of 0 or more qualifies. Ties keep the earlier
	/// crew, and an empty roster gives null.
	/// </summary>
	public Crew FindCrewWithHighestSkill(Skill skill)
	{
		float max = -1;
		Crew crewWithHighestSkill = null;
		
		for (int i = 0; i < crew.Count; i++)
		{
			OwnedCrew crew = this.crew[i];
			float skillValue = crew.GetSkillValue(skill, true);
			if (skillValue > max)
			{
				crewWithHighestSkill = crew;
				max = skillValue;
			}
		}
		
		return crewWithHighestSkill;
	}

	public Crew TryToFindFirstCrewWithSymbol(string symbol)
	{
		for (int i = 0; i < crew.Count; i++)
		{
			Crew crew = this.crew[i];
			if (crew.symbol == symbol)
			{
				return crew;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Builds a list no longer than the input. It takes the borrowed crew first, in order, then
	/// adds input crew not found among crewBorrows until the list is full. For example, 3 inputs
	/// and 1 borrow give the borrow plus the first two inputs that are not borrowed.
	/// </summary>
	public List<Crew> FillInCrewBorrows(Crew[] crewToFillIn)
	{
		if (crewToFillIn == null)
		{
			return null;
		}

		List<Crew> crewFound = new List<Crew>(crewToFillIn.Length);

		// Prefill crewFound with the borrowed crew
		for (int i = 0, bound = Mathf.Min(crewToFillIn.Length, crewBorrows.Count); i < bound; i++)
		{
			crewFound.Add(crewBorrows[i]);
		}

		for (int i = 0; i < crewToFillIn.Length && crewFound.Count < crewToFillIn.Length; i++)
		{
			Crew crew = crewToFillIn[i];
			Crew stillBorrowedCrew = FindBorrowedCrew(crew.id);
			if (stillBorrowedCrew == null)
			{
				crewFound.Add(crew);
			}
		}

		return crewFound;
	}
	
	/// <summary>
	/// Appends to the caller's list without clearing it. Crew in buy-back are skipped before the
	/// optional filter is consulted.
	/// </summary>
	public void FindAllCrewWithSymbol(string symbol, List<Crew> crewFound, CrewFilter filter = null)
	{
		for (int i = 0; i < crew.Count; i++)
		{
			Crew crew = this.crew[i];
			if (crew.symbol == symbol && (crew.inBuyBackState == false) )
			{
				if (filter == null || filter(crew))
				{
					crewFound.Add(crew);
				}
			}
		}
	}
	
	/// <summary>
	/// Any stored immortal with the avatar's id and a positive quantity raises the floor to 100.
	/// After that, only an owned crew with the same symbol and a higher level can raise it further.
	/// Returns 0 when neither exists.
	/// </summary>
	public int FindHighestCrewLevelForSymbol(CrewAvatar avatar)
	{
		int highestLevel = 0;
		for (int i = 0; i < storedImmortals.Count; ++i)
		{
			StoredImmortal immortal = storedImmortals[i];
			if (immortal.id == avatar.id && immortal.quantity > 0)
			{
				highestLevel = 100;
			}
		}
		for (int i = 0; i < crew.Count; ++i)
		{
			Crew crew = this.crew[i];
			if (crew.symbol == avatar.symbol && crew.level > highestLevel)
			{
				highestLevel = crew.level;
			}
		}
		return highestLevel;
	}

	/// <summary>
	/// Returns the first matching entry's quantity, or 0 when the id is not stored.
	/// </summary>
	public int FindStoredImmortalQuantityForId(int id)
	{
		for (int i = 0; i < storedImmortals.Count; ++i)
		{
			StoredImmortal immortal = storedImmortals[i];
			if (immortal.id == id)
			{
				return immortal.quantity;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Every crew whose CanEquipLevel result is zero or more is paired with that level; negative
	/// results are skipped.
	/// </summary>
	public List<CrewLevelPair> FindCrewWhichCanEquip(int archetypeId)
	{
		List<CrewLevelPair> crewFound = new List<CrewLevelPair>();
		for (int i = 0; i < crew.Count; i++)
		{
			Crew crew = this.crew[i];
            int level = crew.CanEquipLevel(archetypeId);
			if (level >= 0)
			{
				crewFound.Add(new CrewLevelPair(crew, level));
			}
		}
		return crewFound;
	}

	public void ClearAllTiredCrew()
	{
		for (int i = 0; i < crew.Count; i++)
		{
			crew[i].Tired = false;
		}
	}

	/// <summary>
	/// Starts from all the given archetype ids and lets each crew strike out the ones it can use.
	/// The loop stops early once the set is empty; whatever remains is useful to no crew.
	/// </summary>
	public HashSet<int> EquipmentNotUsefulToCrew(int[] archetypeIds)
	{
		HashSet<int> set = new HashSet<int>(archetypeIds);
		for (int i = 0; i < crew.Count && set.Count > 0; ++i)
		{
			crew[i].RemoveUsefulEquipment(set);
		}
		return set;
	}
	
	/// <summary>
	/// Takes the crew with the best skill value, then tests core plus range_max. For example, core
	/// 300 and range_max 150 pass a threshold of 450 but not 451.
	/// </summary>
	public bool HasCrewCapableOf(Skill skill, int difficultyAndThreshold)
	{
		Crew crew = FindCrewWithHighestSkill(skill);
		if (crew == null)
		{
			return false;
		}
		
		SkillValue crewSkill = crew.GetSkill(skill);
		if (crewSkill == null)
		{
			return false;
		}
		
		return (crewSkill.core + crewSkill.range_max) >= difficultyAndThreshold;
	}
	
	public Item FindItem(long itemId)
	{
		// Id 0 never matches an item.
		if (itemId == 0)
		{
			return null;
		}
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.id == itemId)
			{
				return item;
			}
		}
		return null;
	}
	
	public Item FindItemByArchetypeId(int archetypeId)
	{
		if (archetypeId == 0)
		{
			return null;
		}
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.ArchetypeId == archetypeId)
			{
				return item;
			}
		}
		return null;
	}
	
	public Ship FindShip(int shipId)
	{
		if (shipId == 0)
		{
			return null;
		}
		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];
			if (ship.id == shipId)
			{
				return ship;
			}
		}
		return null;
	}

	/// <summary>
	/// The ship with the largest id counts as newest; null when there are no ships.
	/// </summary>
	public Ship GetNewestShip()
	{
		Ship newestShip = null;
		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];
			if (newestShip == null || newestShip.id < ship.id)
			{
				newestShip = ship;
			}
		}
		return newestShip;
	}
	
	public Ship FindShipByArchetypeId(int archetypeId)
	{
		if (archetypeId == 0)
		{
			return null;
		}
		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];
			if (ship.archetype_id == archetypeId)
			{
				return ship;
			}
		}
		return null;
	}
	
	public OpenPack FindOpenPack(int openPackId)
	{
		if (openPackId == 0)
		{
			return null;
		}
		for (int i = 0; i < openPacks.Count; i++)
		{
			OpenPack pack = openPacks[i];
			if (pack.id == openPackId)
			{
				return pack;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Searches crew, then items, then accepted missions by symbol, returning the first id found,
	/// or 0.
	/// </summary>
	public long GetIdForSymbol(string symbol)
	{
		for (int i = 0; i < crew.Count; i++)
		{
			Crew crew = this.crew[i];
			if (crew.symbol == symbol)
			{
				return crew.id;
			}
		}
		
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.symbol == symbol)
			{
				return item.id;
			}
		}
		
		Mission mission = GetMissionBySymbol(symbol);
		if (mission != null)
		{
			return mission.id;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Sums the quantities of every stack with the archetype; stacks of 5 and 3 give 8.
	/// </summary>
	public int GetItemCount(int archetypeId)
	{
		int count = 0;
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.ArchetypeId == archetypeId)
			{
				count += item.Quantity;
			}
		}
		return count;
	}
	
	public bool HasItemOfType(ItemType type)
	{
		return items.Find(i => i.Type == type) != null;
	}

	public List<Item> GetAllItemsOfType(ItemType type)
	{
		List<Item> result = new List<Item>();
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.Type == type)
			{
				result.Add(item);
			}
		}
		return result;
	}

	public Item GetItem(ItemType type, int rarity)
	{
		// First item matching both type and rarity, or null.
		return items.Find(i => i.Type == type && i.rarity == rarity);
	}

	/// <summary>
	/// Only a strictly smaller quantity replaces the result, so ties keep the earlier stack. Null
	/// when no item has the archetype.
	/// </summary>
	public Item FindSmallestStack(int archetypeId)
	{
		Item result = null;
		int smallest = int.MaxValue;

		for (int i = 0; i < items.Count; ++i)
		{
			Item item = items[i];
			if (item.ArchetypeId == archetypeId)
			{
				if (item.Quantity < smallest)
				{
					result = item;
					smallest = result.Quantity;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Distinct shuttle token archetypes, in the order they are first seen.
	/// </summary>
	public List<int> GetAllShuttleTokenArchetypeIds()
	{
		List<int> result = new List<int>();
		for (int i = 0; i < items.Count; ++i)
		{
			Item item = items[i];
			if (item.Type != ItemType.ShuttleToken)
				continue;
			if (!result.Contains(item.ArchetypeId))
				result.Add(item.ArchetypeId);
		}
		return result;
	}
	
	/// <summary>
	/// Sums every item with this archetype id; the item type is not checked.
	/// </summary>
	public int GetShuttleTokenCount(int archetypeId)
	{
		int count = 0;
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.ArchetypeId == archetypeId)
			{
				count += item.Quantity;
			}
		}
		return count;
	}
	
	public ShuttleAdventure FindShuttleAdventureForToken(int tokenArchetypeId)
	{
		for (int i = 0; i < shuttle_adventures.Count; i++)
		{
			ShuttleAdventure advdata = shuttle_adventures[i];
			if (advdata.token_archetype_id == tokenArchetypeId)
			{
				return advdata;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Uses the crew's active location id as a shuttle id and returns the first matching shuttle in
	/// any adventure, whatever the location's status.
	/// </summary>
	public Shuttle FindShuttleAdventureOccupyingCrew(Crew crew)
	{
		long shuttleId = crew.activeLocation.id;
		for (int i = 0; i < shuttle_adventures.Count; ++i)
		{
			ShuttleAdventure adventure = shuttle_adventures[i];
			for (int j = 0; j < adventure.shuttles.Count; ++j)
			{
				if (adventure.shuttles[j].id == shuttleId)
				{
					return adventure.shuttles[j];
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Only in-process shuttles compete. The earliest expires_in wins, and ties keep the first one
	/// found.
	/// </summary>
	public Shuttle ShuttleReturningSoonest()
	{
		Shuttle soonest = null;
		for (int i = 0; i < shuttle_adventures.Count; ++i)
		{
			ShuttleAdventure adventure = shuttle_adventures[i];
			for (int j = 0; j < adventure.shuttles.Count; ++j)
			{
				Shuttle shuttle = adventure.shuttles[j];
				if (shuttle.state == Shuttle.State.InProcess)
				{
					if (soonest == null || shuttle.expires_in < soonest.expires_in)
					{
						soonest = shuttle;
					}
				}
			}
		}
		return soonest;
	}
	
	/// <summary>
	/// Counts in-process shuttles that are not rentals.
	/// </summary>
	public int NumShuttlesInProgress()
	{
		int count = 0;
		for (int i = 0; i < shuttle_adventures.Count; ++i)
		{
			ShuttleAdventure adventure = shuttle_adventures[i];
			for (int j = 0; j < adventure.shuttles.Count; ++j)
			{
				Shuttle shuttle = adventure.shuttles[j];
				if (shuttle.state == Shuttle.State.InProcess && !shuttle.isRental)
					count++;
			}
		}
		return count;
	}

    /// <summary>
    /// Same rule as NumShuttlesInProgress: in-process shuttles that are not rentals.
    /// </summary>
    public int NumOwnedShuttlesInProgress()
    {
        int count = 0;
        for (int i = 0; i < shuttle_adventures.Count; ++i)
        {
            ShuttleAdventure adventure = shuttle_adventures[i];
            for (int j = 0; j < adventure.shuttles.Count; ++j)
            {
                Shuttle shuttle = adventure.shuttles[j];
                if (shuttle.state == Shuttle.State.InProcess && !shuttle.isRental)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts in-process rental shuttles only.
    /// </summary>
    public int NumRentalsInProgress()
    {
        int count = 0;
        for (int i = 0; i < shuttle_adventures.Count; ++i)
        {
            ShuttleAdventure adventure = shuttle_adventures[i];
            for (int j = 0; j < adventure.shuttles.Count; ++j)
            {
                Shuttle shuttle = adventure.shuttles[j];
                if (shuttle.state == Shuttle.State.InProcess && shuttle.isRental)
                {
                    count++;
                }
            }
        }
        return count;
    }

	/// <summary>
	/// All shuttles across every adventure except expired ones.
	/// </summary>
	public List<Shuttle> AllShuttles()
	{
		List<Shuttle> shuttles = new List<Shuttle>();
		for (int i = 0; i < shuttle_adventures.Count; ++i)
		{
			ShuttleAdventure adventure = shuttle_adventures[i];
			for (int j = 0; j < adventure.shuttles.Count; ++j)
			{
				Shuttle shuttle = adventure.shuttles[j];
				if (shuttle.state != Shuttle.State.Expired)
				{
					shuttles.Add(shuttle);
				}
			}
		}
		return shuttles;
	}
	
	public Faction FindFactionById(int factionId)
	{
		for (int i = 0; i < factions.Count; i++)
		{
			if (factions[i].id == factionId)
			{
				return factions[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Matches the faction whose home system equals the system of the current location.
	/// </summary>
	public Faction GetFactionForCurrentLocation()
	{
		for (int i = 0; i < factions.Count; ++i)
		{
			if (factions[i].home_system == location.system)
				return factions[i];
		}
		
		return null;
	}
	
	public Faction FindFactionForToken(int tokenId)
	{
		for (int i = 0; i < factions.Count; ++i)
		{
			if (factions[i].shuttle_token_id == tokenId)
			{
				return factions[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// An unknown faction gives 0.
	/// </summary>
	public int GetFactionReputation(int factionId)
	{
		Faction faction = FindFactionById(factionId);
		return faction != null ? faction.reputation : 0;
	}
	
	
	/// <summary>
	/// These static helpers act on the account's current character, not on a given instance.
	/// </summary>
	public static void DispatchMissionChangedEvent()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.MissionsChanged);
	}
	
	public static void DispatchQuestChangedEvent()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.QuestsChanged);
	}

	public static void DispatchShuttlesChangedEvent()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.ShuttlesChanged);
	}

	public static void DispatchCrewCountChanged()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.CrewCountChanged);
	}

	public static void DispatchInventoryCountChanged()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.ItemCountChanged);
	}
	
	/// <summary>
	/// Events that carry a payload; each Dispatch method below raises its event only when it has
	/// subscribers.
	/// </summary>
	public event Action<Mission> MissionCompleted;
	public event Action<Dispute> DisputeCompleted;
	public event Action<Crew> CrewDeleted;
	public event Action<BossFight, bool> BossFightAdded;
	public event Action<GameEvent> GameEventResolved;
	public event Action<Crew> CrewFused;
	public event Action<int> StandardPackCrewReceived;
	public event Action<DailyRewardsState> ClaimedDailyReward;

	public void DispatchMissionCompleted(Mission mission)
	{
		if (MissionCompleted != null)
		{
			MissionCompleted(mission);
		}
	}

	public void DispatchDisputeCompleted(Dispute dispute)
	{
		if (DisputeCompleted != null)
		{
			DisputeCompleted(dispute);
		}
	}
	
	public void DispatchCrewDeleted(Crew crew)
	{
		if (CrewDeleted != null)
		{
			CrewDeleted(crew);
		}
	}
	
	public void DispatchCrewFused(Crew crew)
	{
		if (CrewFused != null)
		{
			CrewFused(crew);
		}
	}
	
	public void DispatchStandardPackCrewReceived(int rarity)
	{
		if (StandardPackCrewReceived != null)
		{
			StandardPackCrewReceived(rarity);
		}
	}

	public void DispatchClaimedDailyReward()
	{
		if (ClaimedDailyReward != null)
		{
			ClaimedDailyReward(dailyRewardsState);
		}
	}

	/// <summary>
	/// The second argument tells listeners whether the fight arrived during initial hydration.
	/// </summary>
	public void DispatchBossFightAdded(BossFight fight)
	{
		if (BossFightAdded != null)
		{
			BossFightAdded(fight, _performingInitialHydration);
		}
	}

	public void DispatchGameEventResolved(GameEvent gameEvent)
	{
		if (GameEventResolved != null)
		{
			GameEventResolved(gameEvent);
		}
	}

	/// <summary>
	/// Null-checked invocation shared by every argument-free event.
	/// </summary>
	void DispatchEvent(Action action)
	{
		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// Schedules an in-game timer for one second past the next boost window start or end. When it
	/// fires, it raises BoostBoundaryCrossed and schedules the next one, so the chain carries on.
	/// For example, with a window of 3600 to 7200 seconds after UTC midnight and a current time of
	/// 5000, NextBoostBoundary gives 2200 and the timer fires after 2201 seconds. A result of -1
	/// gives 0, and nothing is scheduled.
	/// </summary>
	public void SetupBoostBoundaryTrigger(bool dispatchImmediately = false)
	{
		if (dispatchImmediately)
		{
			DispatchEvent(BoostBoundaryCrossed);
		}

		int boundary = energy.NextBoostBoundary() + 1;
		if (boundary <= 0)
		{
			return;
		}

		TimeSpan ts = TimeSpan.FromSeconds(boundary);
		Notification notification = SingletonMonoBehaviour<Notification, CreateOnRequest>.instance;
		notification.ScheduleInGameNotification(
			BoostWindow.BoundaryNoteKey,
			string.Empty,
			ts,
			(string key, string msg) =>
			{
				DispatchEvent(BoostBoundaryCrossed);
				SetupBoostBoundaryTrigger();
			});
	}

	/// <summary>
	/// Returns the fewest seconds until any event's next begin, or, for events already under way,
	/// until their next end; -1 when nothing is pending. For example, one event starting in 120
	/// seconds and another ending in 60 give 60.
	/// </summary>
	private float NextGameEventBoundary()
	{
		float ret = -1;

		for (int i = 0; i < events.Count; ++i)
		{
			if (events[i].nextBegin.IsIncomplete)
			{
				if (ret == -1 || ret > events[i].nextBegin.SecondsFromNow)
				{
					ret = events[i].nextBegin.SecondsFromNow;
				}
			}
			else if (events[i].NextEnd.IsIncomplete)
			{
				if (ret != -1 && ret <= events[i].NextEnd.SecondsFromNow)
				{
					continue;
				}
				ret = events[i].NextEnd.SecondsFromNow;
			}
		}

		return ret;
	}

	/// <summary>
	/// Uses the same one-second margin and self-rescheduling as the boost trigger, raising
	/// EventsChanged at each boundary.
	/// </summary>
	public void SetupEventBoundaryTrigger()
	{
		float time = NextGameEventBoundary() + 1;
		if (time <= 0)
		{
			return;
		}

		TimeSpan ts = TimeSpan.FromSeconds(time);
		Notification notification = SingletonMonoBehaviour<Notification, CreateOnRequest>.instance;
		notification.ScheduleInGameNotification(
			"STT_INTERNAL.GAMEEVENT.BOUNDRY",
			string.Empty,
			ts,
			(string key, string msg) =>
			{
				DispatchEvent(EventsChanged);
				SetupEventBoundaryTrigger();
			});
	}
	
	/// <summary>
	/// Disputes whose systems list is non-null count as known.
	/// </summary>
	public List<Dispute> GetKnownDisputes()
	{
		List<Dispute> knownDisputes = new List<Dispute>();
		
		for (int i = 0; i < disputes.Count; ++i)
		{
			if (disputes[i].systems != null)
			{
			    knownDisputes.Add(disputes[i]);
			}
		}
		
		return knownDisputes;
	}
	
	public Dispute FindDisputeById(int id)
	{
		for (int i = 0; i < disputes.Count; ++i)
		{
			if (disputes[i].id == id)
			{
				return disputes[i];
			}
		}

		return null;
	}

	public Dispute.History FindDisputeHistoryByEpisode(int episode)
	{
		for (int i = 0; i < disputeHistories.Count; ++i)
		{
			if (disputeHistories[i].episode == episode)
			{
				return disputeHistories[i];
			}
		}
		
		return null;
	}

	public Dispute FindDisputeByEpisode(int episode)
	{
		for (int i = 0; i < disputes.Count; ++i)
		{
			if (disputes[i].episode == episode)
			{
				return disputes[i];
			}
		}
		
		return null;
	}

	public Dispute FindDisputeBySymbol(string symbol)
	{
		for (int i = 0; i < disputes.Count; ++i)
		{
			if (disputes[i].symbol == symbol)
			{
				return disputes[i];
			}
		}
		
		return null;
	}

	public Dispute FindDisputeByDescId(int id)
	{
		for (int i = 0; i < disputes.Count; ++i)
		{
			if (disputes[i].descId == id)
			{
				return disputes[i];
			}
		}
		
		return null;
	}

	/// <summary>
	/// Concatenates the factions of all disputes, so a faction in several disputes appears several
	/// times.
	/// </summary>
	public List<Faction> FactionsInCurrentDisputes()
	{
		List<Faction> foundFactions = new List<Faction>();
		
		for (int i = 0; i < disputes.Count; ++i)
		{
			Dispute d = disputes[i];
			foundFactions.AddRange(d.GetFactions());
		}

		return foundFactions;
	}
	
	/// <summary>
	/// A dispute qualifies when it holds data for the faction id.
	/// </summary>
	public List<Dispute> CurrentDisputesForFaction(int faction_id)
	{
		List<Dispute> foundDisputes = new List<Dispute>();
		
		for (int i = 0; i < disputes.Count; ++i)
		{
			Dispute dispute = disputes[i];
			if (dispute.GetFactionData(faction_id) != null)
			{
				foundDisputes.Add(dispute);
			}
		}

		return foundDisputes;
	}
	
	/// <summary>
	/// Unlike GetQuestForId, this checks mission quests first, and the mission need not be active.
	/// </summary>
	public Quest FindQuestById(int questId)
	{
		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
			if ((mission.current_quest != null) && (mission.current_quest.id == questId))
			{
				return mission.current_quest;
			}
		}
		
		for (int i = 0; i < freestandingQuests.Count; i++)
		{
			if (freestandingQuests[i].id == questId)
			{
				return freestandingQuests[i];
			}
		}
		
		return null;
	}
	
	public Quest FindQuestBySymbol(string quest_symbol)
	{
		for (int i = 0; i < accepted_missions.Count; ++i)
		{
			Mission mission = accepted_missions[i];
			if ((mission.current_quest != null) && (mission.current_quest.symbol == quest_symbol))
			{
				return mission.current_quest;
			}
		}
		
		for (int i = 0; i < freestandingQuests.Count; i++)
		{
			if (freestandingQuests[i].symbol == quest_symbol)
			{
				return freestandingQuests[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Coroutine that polls once per second until the quest exists and, when requireStarted is set,
	/// has left NotStarted. It has no timeout, and the callback runs once.
	/// </summary>
	public IEnumerator WaitForQuest(string quest_symbol, bool requireStarted, Action<Quest> callback)
	{
		Quest quest = FindQuestBySymbol(quest_symbol);
		while (quest == null || (requireStarted && quest.status == Quest.Status.NotStarted))
		{
			yield return Yielders.Seconds(1);
			quest = FindQuestBySymbol(quest_symbol);
		}
		callback(quest);
	}
	
	/// <summary>
	/// Polls once per second with no timeout until an accepted mission with the symbol appears.
	/// </summary>
	public IEnumerator WaitForMission(string mission_symbol, Action<Mission> callback)
	{
		Mission mission = GetMissionBySymbol(mission_symbol);
		while (mission == null)
		{
			yield return Yielders.Seconds(1);
			mission = GetMissionBySymbol(mission_symbol);
		}
		callback(mission);
	}

	/// <summary>
	/// Expects dailyRewardsState to have been received.
	/// </summary>
	public bool CanClaimTodaysDailyReward()
	{
        return dailyRewardsState.CanClaimRewardForToday();
	}

	/// <summary>
	/// Matches by external type and id; a call to action missing from the list counts as not
	/// visited.
	/// </summary>
	public bool HasVisitedCallToAction(NavMapCallToAction inC2a)
	{
		int index = navMapCallsToAction.FindIndex(c2a => inC2a.externalType == c2a.externalType && inC2a.externalId == c2a.externalId);

		if (index < 0)
			return false;

		return navMapCallsToAction[index].visited;
	}

	public GameEvent FindEvent(int id)
	{
		for (int i = 0; i < events.Count; i++)
		{
			if (events[i].id == id)
			{
				return events[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Skipped during initial hydration, so only factions discovered later produce a toast, which
	/// is registered as a NetMsg.AfterDeserialize callback.
	/// </summary>
	public void RegisterFaction(Faction faction)
	{
		if (!_performingInitialHydration)
		{
			NetMsg.AfterDeserialize((NetMsg.Response response) => { SendFactionToast(faction); });
		}
	}
	
	public void SendFactionToast(Faction faction)
	{
		string message = LanguageManager.Get("FactionDiscovered");
		NotificationPopupPanel.Build()
			.Icon(faction.icon)
			.Title(string.Format(message, faction.name))
			.Show();
	}

	/// <summary>
	/// Looks only at each adventure's first shuttle. It counts the adventure when that shuttle is
	/// completed, or in process with time left on expires_in. Adventures without shuttles are
	/// skipped.
	/// </summary>
	public int GetCompletedShuttleAdventuresCount() {
		int result = 0;

		foreach (ShuttleAdventure adventure in shuttle_adventures) {
			if (adventure == null || adventure.shuttles == null || adventure.shuttles.Count <= 0) {
				continue;
			}

			if (adventure.shuttles[0].state == Shuttle.State.Completed ||
				(adventure.shuttles[0].state == Shuttle.State.InProcess && adventure.shuttles[0].expires_in.SecondsFromNow > 0)) {
				result++;
			}
		}

		return result;
	}

	/// <summary>
	/// Returns true when the player has chosen a name. Otherwise it shows a popup whose confirm
	/// closes the given panel and opens the character panel, and returns false.
	/// </summary>
	public bool EnsureCharacterName(UIPanel panel)
	{
		if (usingDefaultName)
		{
			string title = LanguageManager.Get("MustChangeYourNameTitle");
			string msg = LanguageManager.Get("MustChangeYourName");
			ConfirmationPopupPanel.Build()
				.Title(title)
				.Message(msg)
				.UseBigConfirm()
				.ConfirmText(LanguageManager.Get("MustChangeYourNameConfirm"))
				.OnConfirm(delegate
				           {
				            panel.Close();
				            UIMgr.Instance.GotoPanel(typeof(CharacterPanel));
				           }
				)
				.Show();
			return false;
		}

		return true;
	}

	/// <summary>
	/// The flag is cleared before asking, so re-entering from the popup's cancel or after a ship
	/// switch stops there unless Serialize has set it again. The prompt appears only when the
	/// current ship is not the newest.
	/// </summary>
	public void PerformChainStateCheckForPopups()
	{
		if (shipChangeEventHappened)
		{
			shipChangeEventHappened = false;

			Ship newestShip = Account.Instance.character.GetNewestShip();

			if (Account.Instance.character.CurrentShip != newestShip)
			{
				AskToChangeShips();
			}
		}
	}
	
	/// <summary>
	/// The first event, which after the sort in Serialize has the highest status.
	/// </summary>
	public GameEvent GetCurrentEvent()
	{
		if (events != null && events.Count > 0)
		{
			return events[0];
		}

		return null;
	}

	public GameEvent FindGameEvent(int id)
	{
		for (int i = 0; i < events.Count; i++)
		{
			if (events[i].id == id)
			{
				return events[i];
			}
		}
		return null;
	}
	
	private void AskToChangeShips()
	{
		Ship shipToSwitchTo = GetNewestShip();

		string title = LanguageManager.Get("ShipSwitchConfirmationTitle");
		string message = LanguageManager.Get("ShipSwitchConfirmationMessage");
		message = string.Format(message, shipToSwitchTo.name);

		ConfirmationPopupPanel.Build()
			.Title(title)
			.Message(message)
			.OnConfirm(() => { SwapToLatestShip(); })
			.OnCancel(() => { PerformChainStateCheckForPopups(); })
			.Show();
	}

	/// <summary>
	/// Switches to the newest ship, then runs the popup check again on success.
	/// </summary>
	private void SwapToLatestShip()
	{
		Ship shipToSwitchTo = GetNewestShip();

		ShipMessages.Switch(shipToSwitchTo.id,
		                    response => { PerformChainStateCheckForPopups(); },
		                    ErrorPanel.DoStandardError);
	}

	/// <summary>
	/// Requires PvP to be enabled, divisions to have been received and the gf_pvp_ship_battle
	/// feature to be unlocked. A division counts as newly unlocked when it accepts the newest ship
	/// and exactly one owned ship fits it. Only the first such division is marked and announced.
	/// </summary>
	void CheckForDivisionUnlock()
	{
		if (!Account.Instance.environment.pvpEnabled || pvpDivisions == null || !IsFeatureUnlocked("gf_pvp_ship_battle"))
		{
			return;
		}

		Ship ship = GetNewestShip();

		for (int i = 0; i < pvpDivisions.Count; ++i)
		{
			Pvp.Division div = pvpDivisions[i];
			if (div.CanUseShip(ship) && div.CountUsable(ships) == 1)
			{
				div.recentlyUnlocked = true;
				NotificationPopupPanel.Build()
					.Title(LanguageManager.Get("PvpDivisionUnlocked", div.name))
					.Icon(new ImageRef("sb_crit_bonus", "atlas_stt_icons_info"))
					.Show();
				return;
			}
		}
	}
	
	/// <summary>
	/// With allowNullTutorial, the first non-null entry whose tutorial is null answers before any
	/// later symbol match. Matching is ordinal, and nothing found gives null.
	/// </summary>
	public string GetTutorialState(string symbol, bool allowNullTutorial = false)
	{
		var progress_list = tutorialProgress;
		foreach (TutorialProgress progress in progress_list)
		{
			if (progress == null)
				continue;

			if (allowNullTutorial && progress.Tutorial == null)
			{
				return progress.State;
			}

			if ((progress.Tutorial != null) && progress.Tutorial.Equals(symbol, StringComparison.Ordinal))
			{
				return progress.State;
			}
		}
		
		return null;
	}

	/// <summary>
	/// No recorded state counts as complete, as does the state completed.
	/// </summary>
	public bool IsNPETutorialComplete()
	{
		string state = GetTutorialState("npe", true);
		return state == null || state.Equals("completed", StringComparison.Ordinal);
	}

	/// <summary>
	/// Grants every level achievement from 1 up to the current level, each with an empty completion
	/// callback.
	/// </summary>
	private void UnlockLevelAchievements()
	{
		for(int i = 1; i <= level; i++)
		{
			var achievementID = "Level_" + i;
			CloudOnceDelegate.grantAchievement( achievementID, ()=>{} );
		}
	}

	/// <summary>
	/// Linear search by symbol; null if absent.
	/// </summary>
	public VoyageDescription GetVoyageDescription(string voyageSymbol)
	{
		foreach (VoyageDescription voyage in voyageDescriptions)
		{
			if (voyage.symbol == voyageSymbol)
				return voyage;
		}

		return null;
	}

	/// <summary>
	/// The last voyage in the list is treated as active; null when there are none.
	/// </summary>
	public Voyage GetActiveVoyage()
	{
		return voyages.Count > 0 ? voyages[voyages.Count - 1] : null;
	}

	/// <summary>
	/// A single honor currency reward worth GetHonorValueOfCrew.
	/// </summary>
	public List<Reward> CreateRewardsForSellingCrew(Crew crewToSell)
	{
		return new List<Reward>() {
			new Reward {
				quantity = GetHonorValueOfCrew(crewToSell),
				icon = CurrencyUtils.ToIconRef(Currency.Honor),
				type = Reward.Type.currency,
				name = CurrencyUtils.ToLocalizedName(Currency.Honor),
				flavor = CurrencyUtils.ToLocalizedFlavor(Currency.Honor)
			}
		};
	}

	/// <summary>
	/// Honor is the crew's rarity times the rate for its max rarity. For example, maxRarity 4 reads
	/// index 3, and a rarity 3 crew earns three times that value.
	/// </summary>
	private int GetHonorValueOfCrew(Crew crewToSell)
	{
		int rewardPerRarity = dismissHonorPerStar[crewToSell.maxRarity - 1];
		return crewToSell.rarity * rewardPerRarity;
	}

	public Cost CreateCostForCrewBuyBack(Crew crewToSell)
	{
		// Buying back costs the same honor the crew would sell for.
		return new Cost(GetHonorValueOfCrew(crewToSell), Currency.Honor);
	}

	/// <summary>
	/// A daily boost window given as two second offsets from UTC midnight, start then end, plus its
	/// reward.
	/// </summary>
	public class BoostWindow : JsonSerializable.ISerializable
	{
		public static readonly string BoundaryNoteKey = "STT_INTERNAL.ENERGY.BOOST_WINDOW_BOUNDRY";
		public int[] window;
		public Reward reward;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.SerializeArray("window", ref window);
			s.Serialize("reward", ref reward);
		}

		public DateTime LocalStartTime { get { return LocalWindowTime(0); } }
		public DateTime LocalEndTime { get { return LocalWindowTime(1); } }

		/// <summary>
		/// Today's UTC date plus the offset in seconds; 3600 means 01:00 UTC today.
		/// </summary>
		public DateTime WindowTime(int index)
		{
			return (DateTime.UtcNow.Date.AddSeconds(window[index]));
		}

		private DateTime LocalWindowTime(int index)
		{
			return (WindowTime(index).ToLocalTime());
		}
	}

	public class StoredImmortal : JsonSerializable.ISerializable
	{
		public int id;
		public int quantity;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("quantity", ref quantity);
		}
	}

	/// <summary>
	/// Energy is derived rather than stored. Balance counts whole rate periods since a basis time
	/// set from the server's elapsed seconds, caps the count at max and adds overflow on top.
	/// </summary>
	public class ReplayEnergy
	{
		private DateTime _basisTime;
		public int max;
		public int rate;
		public int overflow;
		public BoostWindow[] boostWindows;
		private DateTime _lastBoostClaimTime;
		public Reward videoAdChronitonBoostReward;

		private int SecondsFromBasis
		{
			get
			{
				// -1 when no basis is set; otherwise whole seconds since the basis, in local time
				// like the basis itself.
				return (_basisTime == DateTime.MinValue) ? -1 : (int)DateTime.Now.Subtract(_basisTime).TotalSeconds;
			}
		}

		public int Balance
		{
			// Positive overflow means the pool is above max, so the result is max plus overflow.
			// Without a basis the pool is full. Otherwise, a rate of 360 and 1000 elapsed seconds
			// give 2, capped at max.
			get
			{
				if (overflow > 0)
				{
					return overflow + max;
				}

				int sbsl = SecondsFromBasis;
				if (sbsl == -1)
				{
					return max;
				}

				int balance = sbsl / rate;
				return (balance < max) ? balance : max;
			}
		}

		public string BuildTimerText()
		{
			// Full energy gives the full message; otherwise both times fill the replenish text.
			if (Balance < max)
			{
				return LanguageManager.Get(
						"EnergyReplenishMessage",
						Timestamp.FormatSecondsFromNow(SecondsToNextRegeneration),
						Timestamp.FormatSecondsFromNow(SecondsToRegenerationCompletion));
			}
			else
			{
				return LanguageManager.Get("EnergyFullMessage");
			}
		}

		public bool Regenerating
		{
			get
			{
				return Balance < max;
			}
		}

		public int SecondsToNextRegeneration
		{
			get
			{
				// Seconds left in the current period; a rate of 360 and 1000 elapsed seconds give
				// 360 - 280 = 80.
				return rate - (SecondsFromBasis % rate);
			}
		}

		public int SecondsToRegenerationCompletion
		{
			get
			{
				// The time to the next unit plus one full period for each further missing unit.
				// With max 5, balance 2 and 80 seconds to the next unit, it is 80 + 2 × 360 = 800.
				int sbsl = SecondsToNextRegeneration;
				int diff = max - Balance;
				if (diff > 1)
				{
					sbsl += (diff - 1) * rate;
				}
				return sbsl;
			}
		}

		public bool InBoostWindow()
		{
			BoostWindow nextBoost = null;
			bool inClaimable = false;
			int secondsTo = -1;
			// Reads the account character's energy rather than this instance and returns only the
			// claimable flag.
			Account.Instance.character.energy.NextBoostWindow(ref nextBoost, ref inClaimable, ref secondsTo);
			return inClaimable;
		}

		/// <summary>
		/// The first window in array order that qualifies wins, and windows already over are
		/// skipped. A window in progress is claimable unless the last claim came after its start
		/// today; then the scan moves on. A future window sets nextBoost and the seconds until it
		/// starts. For example, at 5000 seconds past UTC midnight, an unclaimed window of 3600 to
		/// 7200 is claimable.
		/// </summary>
		public void NextBoostWindow(ref BoostWindow nextBoost, ref bool inClaimable, ref int secondsTo)
		{
			var curTime = (int)DateTime.UtcNow.TimeOfDay.TotalSeconds;
			foreach (BoostWindow boostWindow in boostWindows)
			{
				if (boostWindow.window[1] < curTime)
					continue;
				if (boostWindow.window[0] < curTime)
				{
					if (_lastBoostClaimTime > boostWindow.WindowTime(0))
						continue;
					inClaimable = true;
					nextBoost = boostWindow;
					break;
				}
				nextBoost = boostWindow;
				secondsTo = boostWindow.window[0] - curTime;
				break;
			}
		}

		/// <summary>
		/// Seconds until the end of the current window or the start of the next one, taken from the
		/// first window not yet over; -1 when all are over.
		/// </summary>
		public int NextBoostBoundary()
		{
			var curTime = (int)DateTime.UtcNow.TimeOfDay.TotalSeconds;
			foreach (BoostWindow boostWindow in boostWindows)
			{
				if (boostWindow.window[1] < curTime)
					continue;
				var idx = boostWindow.window[0] < curTime ? 1 : 0;
				return boostWindow.window[idx] - curTime;
			}
			return -1;
		}

		/// <summary>
		/// Returns true when energy values or boost windows changed. The basis is rebuilt from
		/// elapsed seconds, and -1 clears it. A last-claim value also marks the windows changed,
		/// and a value of 0 also notifies the daily activity whose id is -1. Any window change
		/// re-arms the boundary trigger on the account character, which raises BoostBoundaryCrossed
		/// at once.
		/// </summary>
		public bool Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("video_ad_chroniton_boost_reward", ref videoAdChronitonBoostReward);
			bool didChangeData = false;
			didChangeData |= s.Serialize("replay_energy_max", ref max);
			didChangeData |= s.Serialize("replay_energy_rate", ref rate);
			float sbsl = -1;
			if (s.Serialize("seconds_from_replay_energy_basis", ref sbsl))
			{
				didChangeData = true;
				_basisTime = (sbsl == -1) ? DateTime.MinValue : DateTime.Now.AddSeconds(-sbsl);
			}
			didChangeData |= s.Serialize("replay_energy_overflow", ref overflow);
			bool didChangeWindows = s.SerializeArray("boost_windows", ref boostWindows);
			float lastClaimSeconds = -1;
			if (s.Serialize("seconds_from_last_boost_claim", ref lastClaimSeconds))
			{
				if (lastClaimSeconds == 0) // just updated
				{
					DailyActivity adChronitonBoost = Account.Instance.character.dailyActivities.Find(da => da.id == -1);
					if (adChronitonBoost != null)
					{
						adChronitonBoost.DispatchChanged();
					}
				}
				didChangeWindows = true;
				_lastBoostClaimTime = (lastClaimSeconds == -1) ? DateTime.MinValue : 
				                                                 DateTime.UtcNow.AddSeconds(-lastClaimSeconds);
			}

			if (didChangeWindows)
			{
				Account.Instance.character.SetupBoostBoundaryTrigger(true);
			}

			return didChangeData || didChangeWindows;
		}
	}

	/// <summary>
	/// Balance reports at least max once resetIn has completed; current 1 and max 3 then give 3.
	/// Changed fires after every Serialize call, whether or not any value changed.
	/// </summary>
	public class Tickets : JsonSerializable.ISerializable
	{
		public event Action Changed;

		public int Balance
		{
			get
			{
				return resetIn.IsComplete ? Mathf.Max(current, max) : current;
			}
		}

		private int current;
		public int max;
		public Timestamp spendIn;
		public Timestamp resetIn;

		public string BuildTimerText()
		{
			// Null when full; otherwise a message with the time until reset.
			if (Balance < max)
			{
				return LanguageManager.Get("CadetTicketsReplenishMessage", resetIn.FormatSecondsFromNow());
			}
			else
			{
				return null;
			}
		}

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("current", ref current);
			s.Serialize("max", ref max);
			s.SerializeTimestamp("spend_in", ref spendIn);
			s.SerializeTimestamp("reset_in", ref resetIn);
			if (Changed != null)
			{
				Changed();
			}
		}
	}
}
