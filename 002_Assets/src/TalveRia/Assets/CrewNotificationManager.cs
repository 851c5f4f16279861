/*
 * Tracks alerts for crew members: possible fusion, full equipment slots below max rank, and empty
 * slots that could be equipped or crafted. It keeps a running total in NumCrewAlerts. The public
 * static entry points are ignored during initial hydration. Otherwise they defer their work
 * through NetMsg.AfterDeserialize, so each update runs after the current response has been
 * applied. When hydration ends, BulkRegisterCrew processes the whole roster once. Per-crew state
 * lives in _crewDemands. itemWatchlist maps item archetype ids to crew/slot subscriptions, so an
 * inventory change re-evaluates only the slots that watch that archetype. Each update computes a
 * before/after difference and passes it to TrackNotificationChange, which adjusts the total and
 * raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class CrewNotificationManager {
	private static CrewNotificationManager _instance;
	/// <summary>
	/// Creates the singleton on first access. Reset discards it, so the next access starts with
	/// empty demands, an empty watchlist and a zero total.
	/// </summary>
	public static CrewNotificationManager instance {
		get {
			if (_instance == null) {
				_instance = new CrewNotificationManager();
			}
			return _instance;
		}
	}

	public static void Reset() {
		_instance = null;
	}

	private bool _performingInitialHydration;
	/// <summary>
	/// Setting true schedules a callback that clears the flag after the next deserialize. Clearing
	/// the flag, by that callback or directly, runs BulkRegisterCrew. Assigning the current value
	/// does nothing, so the bulk pass is not repeated.
	/// </summary>
	public bool PerformingInitialHydration {
		get {
			return _performingInitialHydration;
		} set {
			if (_performingInitialHydration == value) {
				return;
			}
			_performingInitialHydration = value;
			if (_performingInitialHydration) {
				NetMsg.AfterDeserialize( (NetMsg.Response response) => {
					PerformingInitialHydration = false;
				});
			} else {
				BulkRegisterCrew();
			}
		}
	}

	/// <summary>
	/// Changed only by adding deltas in TrackNotificationChange, so every subtraction elsewhere
	/// must match an earlier addition.
	/// </summary>
	public int NumCrewAlerts;

	/// <summary>
	/// Keyed by crew id. Entries are created lazily by GetDemands and removed in
	/// DeregisterCrewDemands.
	/// </summary>
	private Dictionary<int, Demands> _crewDemands = new Dictionary<int, Demands>();

	public event Action Changed;

	public enum ItemUse { None, Craft, Equip }

	/* The subscription structure identifies a single crew slot that can be filled by a given archetype. It is
	 * Sorted by the id of the crew first, and the slot last.
	 */
	private struct Subscription : IComparable<Subscription> {
		public readonly OwnedCrew crew;
		public readonly int slot;

		internal Subscription(OwnedCrew crew, int slot) {
			this.crew = crew;
			this.slot = slot;
		}

		/// <summary>
		/// Orders by crew id, then slot. The watch lists are kept in this order by AddSorted and
		/// RemoveSorted.
		/// </summary>
		public int CompareTo(Subscription other) {
			var order = crew.id.CompareTo(other.crew.id);
			if (order != 0)
				return order;
			else
				return slot.CompareTo(other.slot);
		}
		public string DebugInfo() {
			return crew.name + " (" + crew.id + ") slot " + slot;
		}
		
	}

	/// <summary>
	/// Item archetype id mapped to the crew slots that need re-evaluation when an item of that
	/// archetype enters or leaves the inventory. RemoveFromWatchlist deletes a key once its list is
	/// empty.
	/// </summary>
	Dictionary<int, List<Subscription>> itemWatchlist = new Dictionary<int, List<Subscription>>();

	public static string DebugInfo() { return instance.DebugInfoInner(); }
	private string DebugInfoInner() {
		var sb = new StringBuilder();

		sb.AppendLine("Crew Notification Manager:");
		sb.AppendLine("Number of Notifications: " + NumCrewAlerts);
		sb.AppendLine("Subscriptions Map:");
		foreach (var entry in itemWatchlist) {
			ItemArchetypeCache.Instance.WithArchetype(entry.Key, (EquipmentArchetype archetype) => {
				// A null archetype falls back to printing only the raw id.
				if (archetype != null) {
					sb.AppendLine(archetype.name + " (" + archetype.id + ") Subscriptions:");
				} else {
					sb.AppendLine(" (" + entry.Key + ") Subscriptions:");
				}
				foreach (var subscription in entry.Value) {
					sb.AppendLine("  - " + subscription.DebugInfo());
				}
			});
		}
		return sb.ToString();
	}

	/// <summary>
	/// These entry points share one pattern: they do nothing while hydrating, otherwise they queue
	/// the real work to run after the current response is deserialized.
	/// </summary>
	public static void RegisterCrew(OwnedCrew crew) {
		if (instance._performingInitialHydration)
			return;
		NetMsg.AfterDeserialize( (NetMsg.Response response) => {
			instance.RegisterCrewInner(crew);
		});
	}

	public static void DeregisterCrew(OwnedCrew crew, bool buyback = false) {
		if (instance._performingInitialHydration)
			return;
		NetMsg.AfterDeserialize( (NetMsg.Response response) => {
			instance.DeregisterCrewInner(crew, buyback);
		});
	}

	public static void RegisterCrewDemands(OwnedCrew crew) {
		if (instance._performingInitialHydration)
			return;
		NetMsg.AfterDeserialize( (NetMsg.Response response) => {
			instance.RegisterCrewDemandsInner(crew);
		});
	}

	public static void RegisterInventory(Item item) {
		if (instance._performingInitialHydration)
			return;
		NetMsg.AfterDeserialize( (NetMsg.Response response) => {
			instance.InventoryChange(item);
		});
	}

	/// <summary>
	/// Runs the same re-evaluation as RegisterInventory, because InventoryChange recomputes slots
	/// from current state rather than applying a removal delta.
	/// </summary>
	public static void DeregisterInventory(Item item) {
		if (instance._performingInitialHydration)
			return;
		NetMsg.AfterDeserialize( (NetMsg.Response response) => {
			instance.InventoryChange(item);
		});
	}

	/// <summary>
	/// Snapshot of a crew member's four equipment slots. For each slot, couldEquipOrCraft records
	/// the possible action and watches lists the archetype ids subscribed in itemWatchlist, so they
	/// can be unsubscribed later. fusion is 0 or 1.
	/// </summary>
	private class Demands {
		public int[] equipment = new int[4];
		public ItemUse[] couldEquipOrCraft = new ItemUse[4];
		public int[] slots = new int[4];
		public List<int>[] watches = new List<int>[4];
		public int fusion;
		private bool _atMaxEquipmentRank;

		public Demands(Crew crew, int fusion = 0) {
			_atMaxEquipmentRank = crew.AtMaxEquipmentRank;
			// Copies into fixed four-element arrays, and the loop reads equipmentSlots[0..3], so
			// the crew must have at least four slots.
			crew.equipment.CopyTo(equipment, 0);
			for (int i = 0; i < 4; i++) {
				slots[i] = crew.equipmentSlots[i].archetypeId;
				watches[i] = new List<int>();
			}
			this.fusion = fusion;
		}

		public bool SlotsFull {
			get {
				// An equipment id of 0 marks an empty slot. The slots are full when no 0 remains.
				return Array.IndexOf(equipment, 0) < 0;
			}
		}

		public int SlotsFullNotification {
			get {
				return (!_atMaxEquipmentRank && SlotsFull) ? 1 : 0;
			}
		}

		public int NotificationCount {
			get {
				// Example: fusion 1, slots not full, and two slots marked Equip or Craft gives 1 +
				// 0 + 2 = 3.
				var count = fusion + SlotsFullNotification;
				for (int i = 0; i < 4; i++) {
					count += (couldEquipOrCraft[i] != ItemUse.None) ? 1 : 0;
				}
				return count;
			}
		}
	}

	/// <summary>
	/// Never returns null. A crew without an entry gets one built from its current state, and that
	/// entry is cached as a side effect.
	/// </summary>
	private Demands GetDemands(Crew crew) {
		Demands result;
		if (!_crewDemands.TryGetValue(crew.id, out result)) {
			result = new Demands(crew);
			_crewDemands[crew.id] = result;
		}
		return result;
	}

	/// <summary>
	/// Adding or removing one copy can change whether the other crew with the same symbol can fuse,
	/// so the flag is recomputed for all of them. Example: two copies with fusion 0 that now find
	/// each other both become 1, so the method returns +2.
	/// </summary>
	private int UpdateLikeArchetypeCrewFusability(Crew inCrew) {
		var notificationChange = 0;
		var archCrew = new List<Crew>();
		Character character = Account.Instance.character;

		character.FindAllCrewWithSymbol(inCrew.symbol, archCrew);

		foreach (var crew in archCrew)
		{
			var demands = GetDemands(crew);
			notificationChange -= demands.fusion;
			var fusableCrew = crew.FindCrewToFuse(false);
			// Any number of fusion partners counts as a single alert.
			demands.fusion = Mathf.Clamp(fusableCrew.Count, 0, 1);
			notificationChange += demands.fusion;
		}

		return notificationChange;
	}

	private void RegisterCrewInner(OwnedCrew crew) {
		if (crew.inBuyBackState)
			return;
		
		var notificationChange = UpdateLikeArchetypeCrewFusability(crew);
		// For a crew without a cached entry, this builds Demands from its current equipment.
		notificationChange += GetDemands(crew).SlotsFullNotification;

		TrackNotificationChange(notificationChange, crew);
	}

	private void DeregisterCrewInner(OwnedCrew crew, bool buyback = false) {
		// A crew already in buyback is skipped unless buyback is true.
		if (crew.inBuyBackState && !buyback)
			return;
		
		var notificationChange = UpdateLikeArchetypeCrewFusability(crew);

		notificationChange += DeregisterCrewDemands(crew);

		TrackNotificationChange(notificationChange, crew);
	}
	
	public int CrewNotificationCount(Crew crew)
    {
		return GetDemands(crew).NotificationCount;
    }

	public bool CrewHasNotifications(Crew crew) {
		return CrewNotificationCount(crew) > 0;
	}

	/// <summary>
	/// Clears only this slot's own record. Callers must first remove the old watches from
	/// itemWatchlist, as ReevaluateCrew and DeregisterCrewDemands do, or stale subscriptions
	/// remain.
	/// </summary>
	private void EvaluateCrewSlot(Demands demands, OwnedCrew crew, int slot) {
		demands.watches[slot].Clear();
		demands.couldEquipOrCraft[slot] = ItemUse.None;

		var character = Account.Instance.character;
		var recipeTree = ConfigFromServer.RecipeTree;

		var crewSlot = crew.equipmentSlots[slot];
		// Only an empty slot whose level requirement the crew meets can raise an alert or watch
		// items.
		if (crew.equipment[slot] == 0 && crew.level >= crewSlot.level) {
			if (crewSlot.CanBeFilled(character)) {
				demands.watches[slot].Add(crewSlot.archetypeId);
				demands.couldEquipOrCraft[slot] = ItemUse.Equip;
			} else {
				HashSet<int> buffer;
				// Even when crafting is not possible yet, the craft inputs in buffer are watched,
				// so acquiring one of them triggers a re-evaluation.
				if (crew.equipmentSlots[slot].CanFillViaCraft(recipeTree, out buffer)) {
					demands.couldEquipOrCraft[slot] = ItemUse.Craft;
				}
				demands.watches[slot].AddRange(buffer);
			}
		}
		for (int i = 0; i < demands.watches[slot].Count; i++) {
			AddToWatchlist(demands.watches[slot][i], crew, slot);
		}
	}

	private void RegisterCrewDemandsInner(OwnedCrew crew) {
		// Read before the rebuild because the Demands constructor resets fusion to its default.
		int fusion = GetDemands(crew).fusion;
		int notificationChange = DeregisterCrewDemands(crew);
		Demands demands = new Demands(crew, fusion);
		_crewDemands[crew.id] = demands;

		// If in buyback state, the slot notifications don't matter
		if (!crew.inBuyBackState) {
			for (int i = 0; i < 4; i++) {
				EvaluateCrewSlot(demands, crew, i);
			}
			// Clamped to 0..1, matching the clamped subtraction in DeregisterCrewDemands, so each
			// crew adds at most one to the total through this path.
			notificationChange += Mathf.Clamp(demands.NotificationCount, 0, 1);
		}
		TrackNotificationChange(notificationChange, crew);
	}

	private int DeregisterCrewDemands(OwnedCrew crew) {
		Demands demands = GetDemands(crew);
		_crewDemands.Remove(crew.id);
		int notificationChange = -Mathf.Clamp(demands.NotificationCount, 0, 1);
		for (int i = 0; i < 4; i++) {
			for (int j = 0; j < demands.watches[i].Count; j++) {
				RemoveFromWatchlist(demands.watches[i][j], crew, i);
			}
		}
		return notificationChange;
	}

	private void InventoryChange(Item item) {
		// Only items that can be craft inputs can change any slot's state.
		if (!item.CraftInputType()) {
			return;
		}
		List<Subscription> watchers;
		if (!itemWatchlist.TryGetValue(item.ArchetypeId, out watchers)) {
			return;
		}

		// Iterates over a copy because ReevaluateCrew removes and re-adds subscriptions in the
		// very list being read.
		var watcherCoppies = new List<Subscription>(watchers);
		for (int i = 0; i < watcherCoppies.Count; i++) {
			ReevaluateCrew(watcherCoppies[i].crew, watcherCoppies[i].slot);
		}
	}

	private void ReevaluateCrew(OwnedCrew crew, int slot) {
		Demands demands = GetDemands(crew);

		// Only one slot is re-evaluated, but the delta covers the crew's whole clamped count
		// before and after.
		int notificationChange = -Mathf.Clamp(demands.NotificationCount, 0, 1);
		for (int i = 0; i < demands.watches[slot].Count; i++) {
			RemoveFromWatchlist(demands.watches[slot][i], crew, slot);
		}

		if (!crew.inBuyBackState)
			EvaluateCrewSlot(demands, crew, slot);

		notificationChange += Mathf.Clamp(demands.NotificationCount, 0, 1);
		TrackNotificationChange(notificationChange, crew);
	}

	private void DispatchNotificationsChanged(OwnedCrew crew) {
		// Nothing is dispatched during hydration. The crew's own event fires only when Changed has
		// at least one subscriber.
		if (!_performingInitialHydration && Changed != null) {
			Changed();
			if (crew != null) {
				crew.DispatchNotificationsChanged();
			}
		}
	}

	private void AddToWatchlist(int archetypeId, OwnedCrew crew, int slot) {
		var sub = new Subscription(crew, slot);
		List<Subscription> subs;
		if (!itemWatchlist.TryGetValue(archetypeId, out subs)) {
			itemWatchlist[archetypeId] = subs = new List<Subscription>();
		}
		subs.AddSorted(sub);
	}

	private void RemoveFromWatchlist(int archetypeId, OwnedCrew crew, int slot) {
		List<Subscription> subs;
		if (!itemWatchlist.TryGetValue(archetypeId, out subs)) {
			// Logs and returns instead of throwing when the archetype has no subscriptions.
			Debug.Log(String.Format("[CNM] Archetype={0} has no subscriptions from which to remove crew={1} slot={2}", archetypeId, crew.id, slot));
			return;
		}
		var sub = new Subscription(crew, slot);
		// The key is removed once its list is empty, so ItemUsefulness and DebugInfo never see
		// empty entries.
		if (subs.RemoveSorted(sub) && subs.Count == 0) {
			itemWatchlist.Remove(archetypeId);
		}
	}

	/// <summary>
	/// Runs when hydration ends. It does the fusion/full-slot pass and the slot-demand pass for
	/// every owned crew.
	/// </summary>
	private void BulkRegisterCrew() {
		Character character = Account.Instance.character;
		foreach (OwnedCrew crew in character.crew) {
			RegisterCrewInner(crew);
			RegisterCrewDemandsInner(crew);
		}
	}

	private void TrackNotificationChange(int notificationChange, OwnedCrew crew) {
		// A zero delta raises no events.
		if (notificationChange == 0) {
			return;
		}
		NumCrewAlerts += notificationChange;

		DispatchNotificationsChanged(crew);
	}

	/// <summary>
	/// With ifAcquired, the method asks whether obtaining the item would help a slot that currently
	/// has no action: Equip if it is the slot's exact archetype, Craft if the recipe tree can use
	/// it toward that slot. Without ifAcquired, it asks whether the item serves a slot already
	/// flagged. Equip returns at once; Craft keeps scanning in case a later subscription gives
	/// Equip.
	/// </summary>
	public ItemUse ItemUsefulness(int archetypeId, bool ifAcquired) {
		var result = ItemUse.None;
		List<Subscription> subs;
		if (itemWatchlist.TryGetValue(archetypeId, out subs)) {
			var recipeTree = ConfigFromServer.RecipeTree;
			foreach (var sub in subs) {
				var demands = GetDemands(sub.crew);
				if (ifAcquired) {
					// Being acquired, look for crew who could equip vs those who could craft
					if (demands.couldEquipOrCraft[sub.slot] != ItemUse.None)
					    continue;
					
					if (demands.slots[sub.slot] == archetypeId) {
						return ItemUse.Equip;
					}

					if (recipeTree.CanUse(archetypeId, demands.slots[sub.slot])) {
						result = ItemUse.Craft;
					}
				} else {
					if (demands.couldEquipOrCraft[sub.slot] != ItemUse.None) {
						if (demands.slots[sub.slot] == archetypeId) {
							return ItemUse.Equip;
						}
						result = ItemUse.Craft;
					}
				}
			}
		}
		return result;
	}
}
