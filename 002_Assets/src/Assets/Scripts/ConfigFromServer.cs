/*
 * Holds the game settings the server sends as its "config" object, read and written through one
 * Serialize method that walks each section under its own key. Each nested section class reads its
 * own keys and adds the lookups the game needs, such as fuel values, reputation buckets, speedup
 * prices, crafting costs and per-VIP-level tables. The shared instance is fetched by type name on
 * the first read of Instance and cached until Reset. Loaded becomes true only after a loading pass
 * of Serialize has run on that cached instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

public class ConfigFromServer : NetMsg.RootObject, ISerializable
{
	public sealed class StatsConfig : ISerializable
	{
		public sealed class StatDescription : ISerializable
		{
			public string symbol;
			public Skill skill = Skill.none;
			public Stat stat;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("symbol", ref symbol);
				s.SerializeEnum("skill", ref skill);
				s.SerializeEnum("stat", ref stat);
			}
		}

		/// <summary>
		/// Keyed by the stat id as an int, while the stream stores the same ids as string keys.
		/// </summary>
		public Dictionary<int, StatDescription> statDescriptions = new Dictionary<int, StatDescription>();

		// the server keys each description by its stat id
		public void Serialize(IStreamSerializer s)
		{
			// Copies the int keys into string keys so the same dictionary call can write them, for
			// example id 7 becomes "7"; on load the call refills this string map instead.
			var byId = new Dictionary<string, StatDescription>();
			foreach (var pair in statDescriptions)
			{
				byId[pair.Key.ToString()] = pair.Value;
			}
			// When the call reports failure or leaves the map null, the method returns before
			// Clear, so the descriptions already held stay as they were.
			if (!s.SerializeDictionary("stat_descriptions", ref byId) || byId == null)
			{
				return;
			}
			statDescriptions.Clear();
			foreach (var pair in byId)
			{
				int statId;
				// Keys that do not parse as an int, such as "abc", are dropped without an error;
				// "7" goes back to key 7.
				if (int.TryParse(pair.Key, out statId))
				{
					statDescriptions[statId] = pair.Value;
				}
			}
		}
	}

	public sealed class FeaturesUnlockConfig : ISerializable
	{
		public sealed class GameFeature : ISerializable
		{
			public string symbol;
			public string name;
			public string description;
			public ImageRef icon;
			public int characterUnlockLevel;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("symbol", ref symbol);
				s.Serialize("name", ref name);
				s.Serialize("description", ref description);
				s.Serialize("icon", ref icon);
				s.Serialize("character_unlock_level", ref characterUnlockLevel);
			}
		}

		public Dictionary<string, GameFeature> gameFeatures = new Dictionary<string, GameFeature>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeDictionary("game_features", ref gameFeatures);
		}

		// a feature the config does not name is open from the start
		public int GetUnlockLevelForFeature(string featureSymbol)
		{
			GameFeature feature;
			// A null symbol or a null table also lands on the zero below instead of failing.
			if (featureSymbol != null && gameFeatures != null && gameFeatures.TryGetValue(featureSymbol, out feature))
			{
				return feature.characterUnlockLevel;
			}
			return 0;
		}
	}

	public sealed class ReplicatorConfig : ISerializable
	{
		public sealed class FuelValue : ISerializable
		{
			public ItemType type;
			public int rarity;
			public int value;

			public void Serialize(IStreamSerializer s)
			{
				s.SerializeEnum("type", ref type);
				s.Serialize("rarity", ref rarity);
				s.Serialize("value", ref value);
			}
		}

		/// <summary>
		/// Entries are matched on both item type and rarity; fuelValues says how much fuel an item
		/// gives, and fuelCosts gives a price looked up by GetFuelCost.
		/// </summary>
		public List<FuelValue> fuelValues = new List<FuelValue>();
		public List<FuelValue> fuelCosts = new List<FuelValue>();
		/// <summary>
		/// Indexed by item rarity; GetCurrencyCost treats any index outside it as free.
		/// </summary>
		public int[] currencyCostByRarity = new int[0];

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("fuel_values", ref fuelValues);
			s.SerializeList("fuel_costs", ref fuelCosts);
			s.SerializeArray("currency_cost_by_rarity", ref currencyCostByRarity);
		}

		public bool IsFuel(ItemType type)
		{
			// Matches on type alone, so any rarity counts, while CanFuelReplication and
			// GetFuelValue need the exact type and rarity pair.
			return fuelValues.Exists(entry => entry.type == type);
		}

		public bool CanFuelReplication(Item item)
		{
			return item != null && item.Available && Find(fuelValues, item.Type, item.rarity) != null;
		}

		public int GetFuelValue(Item item, int quantity)
		{
			FuelValue entry = item == null ? null : Find(fuelValues, item.Type, item.rarity);
			// Example: an entry worth 5 with quantity 3 gives 15; a null item or an item with no
			// matching entry gives 0 whatever the quantity.
			return entry == null ? 0 : entry.value * quantity;
		}

		public int GetFuelCost(ItemType type, int rarity)
		{
			FuelValue entry = Find(fuelCosts, type, rarity);
			return entry == null ? 0 : entry.value;
		}

		public Cost GetCurrencyCost(int rarity)
		{
			// Example: with a table of {10, 20}, rarity 1 costs 20 and rarity 2 or -1 costs 0,
			// always in nonpremium currency.
			int amount = rarity >= 0 && rarity < currencyCostByRarity.Length ? currencyCostByRarity[rarity] : 0;
			return new Cost(amount, Currency.Nonpremium);
		}

		// sorts the items that give less fuel first
		public int HasLesserFuelValue(Item x, Item y)
		{
			// Fits the Comparison form that List.Sort takes; an item with no fuel entry counts as
			// 0 fuel.
			return GetFuelValue(x, 1).CompareTo(GetFuelValue(y, 1));
		}

		private static FuelValue Find(List<FuelValue> entries, ItemType type, int rarity)
		{
			// List.Find returns the first entry matching both type and rarity, so later duplicates
			// are never read, and null when nothing matches.
			return entries.Find(entry => entry.type == type && entry.rarity == rarity);
		}
	}

	public sealed class FactionConfig : ISerializable
	{
		public sealed class ReputationBucket : ISerializable
		{
			public string name;
			public int upperBound;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("name", ref name);
				s.Serialize("upper_bound", ref upperBound);
			}
		}

		public List<ReputationBucket> reputationBuckets = new List<ReputationBucket>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("reputation_buckets", ref reputationBuckets);
		}

		public ReputationBucket FindReputationBucket(int reputation)
		{
			int index = BucketIndex(reputation);
			// The index is -1 only when the list is empty.
			return index < 0 ? null : reputationBuckets[index];
		}

		public ReputationBucket FindNextReputationBucket(int reputation)
		{
			int index = BucketIndex(reputation) + 1;
			// The index > 0 test turns the empty-list case (-1 + 1 = 0) into null, and being in
			// the last bucket also gives null.
			return index > 0 && index < reputationBuckets.Count ? reputationBuckets[index] : null;
		}

		public float PercentageTowardNextReputationBucket(int reputation)
		{
			int index = BucketIndex(reputation);
			// With no buckets, or in the last bucket which has no next one, progress reads as
			// full.
			if (index < 0 || index + 1 >= reputationBuckets.Count)
			{
				return 100f;
			}
			// The first bucket starts at 0, every later one at the previous bucket's upper bound.
			// Example: bounds 100, 300, 600 and reputation 150 give index 1, lower bound 100, span
			// 200, 50/200 = 0.25, so 25.
			int lowerBound = index == 0 ? 0 : reputationBuckets[index - 1].upperBound;
			int span = reputationBuckets[index].upperBound - lowerBound;
			// Guards the division when two neighbouring bounds are equal or out of order.
			if (span <= 0)
			{
				return 100f;
			}
			// Clamp01 keeps a reputation below zero in the first bucket at 0%, and Floor rounds
			// down, so 99.9% shows as 99.
			return Mathf.Floor(Mathf.Clamp01((float)(reputation - lowerBound) / span) * 100f);
		}

		// buckets are ordered by their upper bound; the last one has no end
		private int BucketIndex(int reputation)
		{
			for (int i = 0; i < reputationBuckets.Count; i++)
			{
				// The comparison is strict, so a reputation equal to a bound belongs to the next
				// bucket: with bounds 100 and 300, reputation 100 gives index 1.
				if (reputation < reputationBuckets[i].upperBound || i == reputationBuckets.Count - 1)
				{
					return i;
				}
			}
			return -1;
		}
	}

	public sealed class ScanConfig : ISerializable
	{
		public int cooldownSeconds;
		public float speedupCostPerHour;
		public int speedupMinimumCost;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("cooldown_seconds", ref cooldownSeconds);
			s.Serialize("speedup_cost_per_hour", ref speedupCostPerHour);
			s.Serialize("speedup_minimum_cost", ref speedupMinimumCost);
		}

		public int PredictSpeedupCost(float secondsRemaining)
		{
			if (secondsRemaining <= 0f)
			{
				return 0;
			}
			// Charges by exact time, rounded up, but never less than the minimum. Example: 1800
			// seconds at 10 per hour is 0.5 * 10 = 5; with a minimum of 8 the result is 8.
			return Mathf.Max(speedupMinimumCost, Mathf.CeilToInt(secondsRemaining / 3600f * speedupCostPerHour));
		}
	}

	public sealed class VipValues : ISerializable
	{
		/// <summary>
		/// Each table is indexed by VIP level and is meant to be read through FetchCurrent.
		/// </summary>
		public int[] minimumCrewLevelForAvatar = new int[0];
		public int[] bonusPremiumPurchasable = new int[0];
		public int[] bonusNonpremium = new int[0];
		public int[] energyExchangesPerDay = new int[0];
		public int[] scanSpeedupsPerDay = new int[0];
		public int[] eventTickets = new int[0];
		public int[] crewLimitBonus = new int[0];
		public int[] cadetTicketExchangesPerDay = new int[0];
		public int[] pvpTicketExchangesPerDay = new int[0];
		public int[] replicatorUses = new int[0];

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeArray("minimum_crew_level_for_avatar", ref minimumCrewLevelForAvatar);
			s.SerializeArray("bonus_premium_purchasable", ref bonusPremiumPurchasable);
			s.SerializeArray("bonus_nonpremium", ref bonusNonpremium);
			s.SerializeArray("energy_exchanges_per_day", ref energyExchangesPerDay);
			s.SerializeArray("scan_speedups_per_day", ref scanSpeedupsPerDay);
			s.SerializeArray("event_tickets", ref eventTickets);
			s.SerializeArray("crew_limit_bonus", ref crewLimitBonus);
			s.SerializeArray("cadet_ticket_exchanges_per_day", ref cadetTicketExchangesPerDay);
			s.SerializeArray("pvp_ticket_exchanges_per_day", ref pvpTicketExchangesPerDay);
			s.SerializeArray("replicator_uses", ref replicatorUses);
		}

		// the table's value at the player's vip level
		public bool FetchCurrent(int[] table, out int value)
		{
			// The level is read from the account on every call, so a level change takes effect at
			// once.
			int level = Account.Instance.vipLevel;
			// A null table or a level outside it gives false with value 0; for example a table of
			// length 3 at level 3 gives false.
			if (table == null || level < 0 || level >= table.Length)
			{
				value = 0;
				return false;
			}
			value = table[level];
			return true;
		}
	}

	public sealed class VipConfig : ISerializable
	{
		public sealed class Unlock : ISerializable
		{
			public string name;
			public int level;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("name", ref name);
				s.Serialize("level", ref level);
			}
		}

		/// <summary>
		/// Its length sets how many VIP levels exist, and VipIsMaxedOut compares against its last
		/// index.
		/// </summary>
		public int[] pointsForLevel = new int[0];
		public Dictionary<string, Unlock> unlocks = new Dictionary<string, Unlock>();
		public VipValues values = new VipValues();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeArray("points_for_level", ref pointsForLevel);
			s.SerializeDictionary("unlocks", ref unlocks);
			s.Serialize("values", ref values);
		}

		public bool VipIsMaxedOut()
		{
			// Example: with 5 entries, level 4 or higher counts as maxed; with an empty array the
			// limit is -1, so every level of 0 or more counts as maxed.
			return Account.Instance.vipLevel >= pointsForLevel.Length - 1;
		}

		public int LevelForUnlock(string key)
		{
			Unlock unlock;
			// A key the table does not hold, or a null table, gives -1.
			return unlocks != null && unlocks.TryGetValue(key, out unlock) ? unlock.level : -1;
		}
	}

	public sealed class ShuttleConfig : ISerializable
	{
		public float sigmoid_steepness;
		public float sigmoid_midpoint;
		public float secondary_skill_percentage;
		public float speedup_cost_per_minute;
		public float speedup_cost_per_hour;
		public int speedup_minimum_cost;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("sigmoid_steepness", ref sigmoid_steepness);
			s.Serialize("sigmoid_midpoint", ref sigmoid_midpoint);
			s.Serialize("secondary_skill_percentage", ref secondary_skill_percentage);
			s.Serialize("speedup_cost_per_minute", ref speedup_cost_per_minute);
			s.Serialize("speedup_cost_per_hour", ref speedup_cost_per_hour);
			s.Serialize("speedup_minimum_cost", ref speedup_minimum_cost);
		}

		// the first cost charges by the minute started, the newer one by the hour started
		public int PredictSpeedupCost(float secondsRemaining, bool isNewCost)
		{
			if (secondsRemaining <= 0f)
			{
				return 0;
			}
			// The older pricing counts started minutes and the newer counts started hours.
			// Example: 90 seconds is 2 minutes under the old rule (Ceil of 1.5) but 1 hour under
			// the new rule (Ceil of 0.025), before the minimum is applied.
			int cost = isNewCost
				? Mathf.CeilToInt(Mathf.Ceil(secondsRemaining / 3600f) * speedup_cost_per_hour)
				: Mathf.CeilToInt(Mathf.Ceil(secondsRemaining / 60f) * speedup_cost_per_minute);
			return Mathf.Max(speedup_minimum_cost, cost);
		}
	}

	public sealed class CraftConfig : ISerializable
	{
		/// <summary>
		/// Both values start at 1 so the object holds them even when the server omits their keys.
		/// </summary>
		public float specialistChallengeRating = 1f;
		public float specialistMaximumSuccessChance = 1f;
		public SigmoidFunction specialistChanceFormula = new SigmoidFunction();
		public int[] costByRarityForEquipment = new int[0];
		public int[] costByRarityForComponent = new int[0];

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("specialist_challenge_rating", ref specialistChallengeRating);
			s.Serialize("specialist_maximum_success_chance", ref specialistMaximumSuccessChance);
			s.Serialize("specialist_chance_formula", ref specialistChanceFormula);
			s.SerializeArray("cost_by_rarity_for_equipment", ref costByRarityForEquipment);
			s.SerializeArray("cost_by_rarity_for_component", ref costByRarityForComponent);
		}

		public Cost CostToCraft(EquipmentArchetype archetype)
		{
			// Only the Component type uses the component table; every other item type uses the
			// equipment table.
			int[] table = archetype.type == ItemType.Component ? costByRarityForComponent : costByRarityForEquipment;
			// A rarity outside the chosen table costs 0.
			int amount = archetype.rarity >= 0 && archetype.rarity < table.Length ? table[archetype.rarity] : 0;
			return new Cost(amount, Currency.Nonpremium);
		}
	}

	public sealed class ConflictConfig : ISerializable
	{
		public float untrained_skill_coefficient = 1f;
		public float tired_crew_coefficient = 1f;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("untrained_skill_coefficient", ref untrained_skill_coefficient);
			s.Serialize("tired_crew_coefficient", ref tired_crew_coefficient);
		}
	}

	public sealed class PvpConfig : ISerializable
	{
		public float rankStaleSeconds;
		public float matchStaleSeconds;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("rank_stale_seconds", ref rankStaleSeconds);
			s.Serialize("match_stale_seconds", ref matchStaleSeconds);
		}
	}

	/// <summary>
	/// Filled on the first read of Instance and cleared by Reset.
	/// </summary>
	private static ConfigFromServer sInstance;

	public long id;
	public TalreRia.Config platform;
	public ServerEnvironment serverEnvironment;
	public StatsConfig statsConfig = new StatsConfig();
	public FeaturesUnlockConfig featuresUnlockConfig = new FeaturesUnlockConfig();
	public ReplicatorConfig replicatorConfig = new ReplicatorConfig();
	public FactionConfig factionConfig = new FactionConfig();
	public ScanConfig scans = new ScanConfig();
	public VipConfig vip = new VipConfig();
	public ShuttleConfig shuttle_adventures = new ShuttleConfig();
	public CraftConfig craftConfig = new CraftConfig();
	public ConflictConfig conflict = new ConflictConfig();
	public PvpConfig pvp = new PvpConfig();
	public ShipBattle.BattleConfig ship = new ShipBattle.BattleConfig();
	public List<EquipmentArchetype> crewExperienceTrainings = new List<EquipmentArchetype>();
	public List<Token> tokens = new List<Token>();
	public Dictionary<string, string> traitNames = new Dictionary<string, string>();
	public Dictionary<string, string> shipTraitNames = new Dictionary<string, string>();
	public IDictionary<string, object> performanceJson;
	public int minimal_crew_count;
	public float min_fleet_hours_for_activity;
	public float voyages_seconds_per_narrative_event;
	public int voyages_matched_crew_trait_bonus;
	public int voyages_matched_ship_trait_bonus;
	public int voyages_dying_indicator;
	public float hazard_countdown_min;
	public float hazard_countdown_max;
	public Vector3 default_galaxy_map_position;
	public float default_galaxy_map_zoom;

	/// <summary>
	/// Filled only by the "recipe_tree" key in Serialize and read through the static RecipeTree
	/// property.
	/// </summary>
	private RecipeTree _recipeTree;
	/// <summary>
	/// Set only when Serialize runs in loading mode, never while writing.
	/// </summary>
	private bool _loaded;

	public static ConfigFromServer Instance
	{
		get
		{
			if (sInstance == null)
			{
				// Looks the object up by the same "config" name that GetObjectTypeName returns; if
				// nothing is found the field stays null and the next read tries again.
				sInstance = NetMsg.GetFirstAvailableInstance<ConfigFromServer>("config");
			}
			return sInstance;
		}
	}

	public static bool Loaded
	{
		// Reads the cached field directly, so it never triggers a lookup and stays false until
		// Instance has been read and a load has run.
		get { return sInstance != null && sInstance._loaded; }
	}

	public static RecipeTree RecipeTree
	{
		// Goes through Instance, so reading it can start the lookup.
		get { return Instance._recipeTree; }
	}

	public static void Reset()
	{
		// The next read of Instance fetches a new object, and Loaded reads false until then.
		sInstance = null;
	}

	public override string GetObjectTypeName()
	{
		return "config";
	}

	/// <summary>
	/// Runs both ways; s.isLoading tells whether the fields are being filled or written out.
	/// </summary>
	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("platform", ref platform);
		s.Serialize("server_environment", ref serverEnvironment);
		s.Serialize("stats_config", ref statsConfig);
		s.Serialize("features_unlock_config", ref featuresUnlockConfig);
		s.Serialize("replicator_config", ref replicatorConfig);
		s.Serialize("faction_config", ref factionConfig);
		s.Serialize("scans", ref scans);
		s.Serialize("vip", ref vip);
		s.Serialize("shuttle_adventures", ref shuttle_adventures);
		s.Serialize("craft_config", ref craftConfig);
		s.Serialize("conflict", ref conflict);
		s.Serialize("pvp", ref pvp);
		s.Serialize("ship", ref ship);
		s.Serialize("recipe_tree", ref _recipeTree);
		s.SerializeList("crew_experience_trainings", ref crewExperienceTrainings);
		s.SerializeList("tokens", ref tokens);
		s.SerializeDictionary("trait_names", ref traitNames);
		s.SerializeDictionary("ship_trait_names", ref shipTraitNames);
		s.Serialize("minimal_crew_count", ref minimal_crew_count);
		s.Serialize("min_fleet_hours_for_activity", ref min_fleet_hours_for_activity);
		s.Serialize("voyages_seconds_per_narrative_event", ref voyages_seconds_per_narrative_event);
		s.Serialize("voyages_matched_crew_trait_bonus", ref voyages_matched_crew_trait_bonus);
		s.Serialize("voyages_matched_ship_trait_bonus", ref voyages_matched_ship_trait_bonus);
		s.Serialize("voyages_dying_indicator", ref voyages_dying_indicator);
		s.Serialize("hazard_countdown_min", ref hazard_countdown_min);
		s.Serialize("hazard_countdown_max", ref hazard_countdown_max);
		s.Serialize("default_galaxy_map_zoom", ref default_galaxy_map_zoom);
		// The stream holds the map position as a Vector2, so only x and y pass through it; after a
		// successful read the conversion back to Vector3 leaves z at 0, and on failure the field
		// is not changed.
		Vector2 mapPosition = default_galaxy_map_position;
		if (s.Serialize("default_galaxy_map_position", ref mapPosition))
		{
			default_galaxy_map_position = mapPosition;
		}
		// The performance block is kept only when loading, as the raw dictionary; any other value
		// shape is stored as null.
		if (s.isLoading && s.HasKey("performance"))
		{
			performanceJson = s.GetValue("performance") as IDictionary<string, object>;
		}
		// Runs after every key above has been read, so AfterLoad sees the whole config.
		if (s.isLoading)
		{
			_loaded = true;
			AfterLoad();
		}
	}

	public string NameForTrait(string trait)
	{
		return NameFrom(traitNames, trait);
	}

	public string NameForShipTrait(string trait)
	{
		return NameFrom(shipTraitNames, trait);
	}

	public Token GetTokenInfo(int archetypeId)
	{
		// Gives the first token whose id matches, or null.
		return tokens.Find(token => token.id == archetypeId);
	}

	// a trait the config has no name for shows as its symbol
	private static string NameFrom(Dictionary<string, string> names, string symbol)
	{
		string name;
		// An empty name also falls back to the symbol, and a null symbol comes back as null.
		if (symbol != null && names != null && names.TryGetValue(symbol, out name) && !string.IsNullOrEmpty(name))
		{
			return name;
		}
		return symbol;
	}
}
