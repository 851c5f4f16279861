/*
 * Models a timed event read from server JSON through IStreamSerializer. It holds top-level fields,
 * a list of phases with goals and threshold rewards, and one content object whose concrete class
 * is picked from the content's content_type. Serialize reads the plain fields first, then the
 * quest and the content, then the victory points. Only when loading does it call AfterLoad and
 * then raise the change events, so listeners see the whole object updated. Content objects get
 * their owning event through Attach after each load. Reward lists feed virtual lists through
 * ThresholdRewardSource and RankBracketSource, and rank brackets first fetch the player's own rank
 * from a one-entry leaderboard.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

public class GameEvent : NetMsg.RootObject, ISerializable, ThresholdRewardOwner
{
	/// <summary>
	/// Unknown is what ParseContentType returns for a missing or unrecognised content_type, and
	/// CreateContent makes no content for it.
	/// </summary>
	public enum ContentTypes
	{
		Unknown,
		Faction,
		Gather,
		Skirmish,
		Expedition
	}

	// the names the shuttle code compares content types by
	public static class Content
	{
		/// <summary>
		/// Faction is the type ParseContentType gives to content_type "shuttles", and it is the
		/// type ShuttleEventContent reports.
		/// </summary>
		public const ContentTypes ShuttleEventContent = ContentTypes.Faction;
		public const ContentTypes GatherEventContent = ContentTypes.Gather;
		public const ContentTypes SkirmishEventContent = ContentTypes.Skirmish;
		public const ContentTypes ExpeditionContent = ContentTypes.Expedition;
	}

	/// <summary>
	/// Base class for the four content kinds. Its Serialize reads only the icon, so each override
	/// calls it first.
	/// </summary>
	public abstract class EventContent : ISerializable
	{
		public ImageRef icon;

		public ImageRef Icon { get { return icon; } }

		public abstract ContentTypes Type { get; }

		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("icon", ref icon);
		}

		/// <summary>
		/// SerializeContent calls this after every load of the content, not just when the object is
		/// created, so an override must work when called again on the same object.
		/// </summary>
		internal virtual void Attach(GameEvent owner)
		{
		}
	}

	/// <summary>
	/// A points mark together with the rewards tied to it. rewards starts as an empty array.
	/// </summary>
	public sealed class ThresholdReward : ISerializable
	{
		public long points;
		public Reward[] rewards = new Reward[0];

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("points", ref points);
			s.SerializeArray("rewards", ref rewards);
		}
	}

	public sealed class RankBracket : ISerializable
	{
		public int first;
		public int last;
		public Reward[] rewards = new Reward[0];

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("first", ref first);
			s.Serialize("last", ref last);
			s.SerializeArray("rewards", ref rewards);
		}

		// a last rank of -1 leaves the bracket open towards the bottom
		public bool ContainsRank(int rank)
		{
			// A rank of 0 or below never matches, and 0 is what RankBracketSource holds for an
			// unranked player. For example, first 11 and last 25 match ranks 11 to 25, while first
			// 26 and last -1 match 26 and every rank below it.
			return rank > 0 && rank >= first && (last == -1 || rank <= last);
		}
	}

	public sealed class ThresholdRewardSource : VirtualList.IListSource
	{
		private readonly ThresholdRewardOwner _owner;
		private readonly ThresholdReward[] _thresholds;

		public ThresholdRewardSource(ThresholdRewardOwner owner, ThresholdReward[] thresholds)
		{
			_owner = owner;
			// Null thresholds become an empty array, so Count is 0 rather than the list failing.
			_thresholds = thresholds ?? new ThresholdReward[0];
		}

		public int Count { get { return _thresholds.Length; } }

		public void SetItem(GameObject view, int index)
		{
			// index must lie from 0 to Count-1, and the view must carry an EventThresholdListItem.
			view.GetComponent<EventThresholdListItem>().Set(_owner, _thresholds[index]);
		}

		// the first threshold not yet claimed, else the last one
		public int FindInterestingIndex()
		{
			// With points 100, 200 and 300 and 150 claimed, the result is index 1. With 300
			// claimed, no threshold is higher, so the result is index 2. With no thresholds, Max
			// turns -1 into 0.
			for (int i = 0; i < _thresholds.Length; i++)
			{
				if (_thresholds[i].points > _owner.ClaimedVictoryPoints)
				{
					return i;
				}
			}
			return Mathf.Max(0, _thresholds.Length - 1);
		}
	}

	public sealed class RankBracketSource : VirtualList.IListSource
	{
		private readonly RankBracket[] _brackets;
		private readonly int _playerRank;

		public RankBracketSource(RankBracket[] brackets, int playerRank)
		{
			// playerRank is passed with each bracket's index to every row; the leaderboard callers
			// pass 0 when the player's own entry is not found or the request fails.
			_brackets = brackets ?? new RankBracket[0];
			_playerRank = playerRank;
		}

		public int Count { get { return _brackets.Length; } }

		public void SetItem(GameObject view, int index)
		{
			view.GetComponent<EventRankedRewardsPrefab>().Set(_brackets[index], index, _playerRank);
		}
	}

	public sealed class PhaseGoal : ISerializable
	{
		public int faction_id;
		public string flavor;
		public long victory_points;
		public ThresholdReward[] rewards = new ThresholdReward[0];

		public event Action OnVictoryPointsChanged;

		/// <summary>
		/// The faction is looked up from the current character on every get; it is not stored.
		/// </summary>
		public Faction faction
		{
			get { return Account.Instance.character.FindFactionById(faction_id); }
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("faction_id", ref faction_id);
			s.Serialize("flavor", ref flavor);
			// OnVictoryPointsChanged fires only while loading, and only when Serialize returns
			// true for victory_points.
			if (s.Serialize("victory_points", ref victory_points) && s.isLoading && OnVictoryPointsChanged != null)
			{
				OnVictoryPointsChanged();
			}
			s.SerializeArray("rewards", ref rewards);
		}

		// the points of the next reward to reach; past the last one, the last one's
		public long CurrentRewardVictoryPoints()
		{
			// With rewards at 100, 250 and 500, 250 points gives 500, because the test is strictly
			// less than. 600 points gives 500, and a goal with no rewards gives 0.
			for (int i = 0; i < rewards.Length; i++)
			{
				if (victory_points < rewards[i].points)
				{
					return rewards[i].points;
				}
			}
			return rewards.Length > 0 ? rewards[rewards.Length - 1].points : 0;
		}
	}

	/// <summary>
	/// Phase is also a ThresholdRewardOwner, so its own threshold list can feed a
	/// ThresholdRewardSource measured against claimed_threshold_reward_points.
	/// </summary>
	public class Phase : NetMsg.RootObject, ISerializable, ThresholdRewardOwner
	{
		public long id;
		public int index;
		public ImageRef splash_image;
		public List<PhaseGoal> goals = new List<PhaseGoal>();
		public ThresholdReward[] threshold_rewards = new ThresholdReward[0];
		public long victory_points;
		public long claimed_threshold_reward_points;
		public Timestamp endsAt;

		public bool HasMultipleGoals { get { return goals.Count > 1; } }

		/// <summary>
		/// NoGoalChoice is also true for a phase with no goals at all.
		/// </summary>
		public bool NoGoalChoice { get { return !HasMultipleGoals; } }

		public bool HasGoalRewards
		{
			get
			{
				for (int i = 0; i < goals.Count; i++)
				{
					if (goals[i].rewards.Length > 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		public long VictoryPoints { get { return victory_points; } }

		public long ClaimedVictoryPoints { get { return claimed_threshold_reward_points; } }

		public override string GetObjectTypeName()
		{
			return "phase";
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("index", ref index);
			s.Serialize("splash_image", ref splash_image);
			s.SerializeList("goals", ref goals);
			s.SerializeArray("threshold_rewards", ref threshold_rewards);
			s.Serialize("victory_points", ref victory_points);
			s.Serialize("claimed_threshold_reward_points", ref claimed_threshold_reward_points);
			// The relative seconds_to_end count is read into a Timestamp, which IsOpenedPhaseOver
			// later tests with IsComplete.
			s.SerializeTimestamp("seconds_to_end", ref endsAt);
			if (s.isLoading)
			{
				AfterLoad();
			}
		}

		public ThresholdRewardSource CreateThresholdRewardSource()
		{
			return new ThresholdRewardSource(this, threshold_rewards);
		}
	}

	public sealed class ShuttleOverride : ISerializable
	{
		public int token;
		public bool allow_borrow;
		public Dictionary<string, float> crew_bonuses = new Dictionary<string, float>();
		public Reward[] shuttle_mission_rewards;
		/// <summary>
		/// gameEvent is not serialized; ShuttleEventContent.Attach sets it after each load.
		/// </summary>
		public GameEvent gameEvent;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("token", ref token);
			s.Serialize("allow_borrow", ref allow_borrow);
			s.SerializeDictionary("crew_bonuses", ref crew_bonuses);
			s.SerializeArray("shuttle_mission_rewards", ref shuttle_mission_rewards);
		}
	}

	public sealed class ShuttleEventContent : EventContent
	{
		public ShuttleOverride[] shuttles = new ShuttleOverride[0];

		public override ContentTypes Type { get { return ContentTypes.Faction; } }

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.SerializeArray("shuttles", ref shuttles);
		}

		internal override void Attach(GameEvent owner)
		{
			for (int i = 0; i < shuttles.Length; i++)
			{
				shuttles[i].gameEvent = owner;
			}
		}

		/// <summary>
		/// Returns the first override whose token matches, or null when none does.
		/// </summary>
		public ShuttleOverride ForToken(int tokenArchetypeId)
		{
			for (int i = 0; i < shuttles.Length; i++)
			{
				if (shuttles[i].token == tokenArchetypeId)
				{
					return shuttles[i];
				}
			}
			return null;
		}
	}

	public sealed class AdventurePool : ISerializable
	{
		public int id;
		/// <summary>
		/// goal_index is the position of a goal in the current phase's goals list, and PoolForGoal
		/// matches on it.
		/// </summary>
		public int goal_index;
		public List<GatherAdventure> adventures = new List<GatherAdventure>();
		public Reward[] rewards = new Reward[0];
		public Reward[] golden_octopus_rewards = new Reward[0];

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("goal_index", ref goal_index);
			s.SerializeList("adventures", ref adventures);
			s.SerializeArray("rewards", ref rewards);
			s.SerializeArray("golden_octopus_rewards", ref golden_octopus_rewards);
		}
	}

	public sealed class GatherEventContent : EventContent
	{
		public List<AdventurePool> gather_pools = new List<AdventurePool>();
		public Dictionary<string, float> crew_bonuses = new Dictionary<string, float>();
		public float craft_bonus;
		public bool supports_boosts;
		public Cost refresh_cost = new Cost();

		/// <summary>
		/// _owner is set by Attach, so it stays null until the content has been loaded through a
		/// GameEvent.
		/// </summary>
		private GameEvent _owner;

		public override ContentTypes Type { get { return ContentTypes.Gather; } }

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.SerializeList("gather_pools", ref gather_pools);
			s.SerializeDictionary("crew_bonuses", ref crew_bonuses);
			s.Serialize("craft_bonus", ref craft_bonus);
			s.Serialize("supports_boosts", ref supports_boosts);
			s.Serialize("refresh_cost", ref refresh_cost);
		}

		internal override void Attach(GameEvent owner)
		{
			_owner = owner;
			for (int i = 0; i < gather_pools.Count; i++)
			{
				AdventurePool pool = gather_pools[i];
				for (int j = 0; j < pool.adventures.Count; j++)
				{
					// Each adventure is told both its event and the pool it sits in.
					pool.adventures[j].SetGameEvent(owner, pool);
				}
			}
		}

		// each goal of the current phase has the pool of the same index
		public AdventurePool PoolForGoal(PhaseGoal goal)
		{
			// With no owner, no open phase, or a goal missing from the phase, goalIndex is -1.
			// Find then returns a pool only if one has goal_index -1, and null otherwise.
			Phase phase = _owner != null ? _owner.CurrentPhase() : null;
			int goalIndex = phase != null ? phase.goals.IndexOf(goal) : -1;
			return gather_pools.Find(pool => pool.goal_index == goalIndex);
		}
	}

	public sealed class ExpeditionContent : EventContent, Conflict.ICrewSkillModifierSource
	{
		public sealed class CompletedPhase : ISerializable
		{
			public int phase;
			public int stars;
			public int totalStars;
			public string vote;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("phase", ref phase);
				s.Serialize("stars", ref stars);
				s.Serialize("total_stars", ref totalStars);
				s.Serialize("vote", ref vote);
			}
		}

		public sealed class FuturePhase : ISerializable
		{
			public int phase;
			public int questCount;
			public bool hasVote;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("phase", ref phase);
				s.Serialize("quest_count", ref questCount);
				s.Serialize("has_vote", ref hasVote);
			}
		}

		public int missionId;
		public string description;
		public string rules;
		public string speaker;
		public ImageRef portrait;
		public int totalStars;
		public bool hasVote;
		public string vote;
		public Timestamp attemptEndsAt;
		public CompletedPhase[] completedPhases = new CompletedPhase[0];
		public FuturePhase[] futurePhases = new FuturePhase[0];
		public Dictionary<string, int> crewDebuffs = new Dictionary<string, int>();
		public float debuffPerUse;
		public List<string> specialCrew = new List<string>();
		public float specialCrewModifier = 1f;

		public override ContentTypes Type { get { return ContentTypes.Expedition; } }

		/// <summary>
		/// True as soon as either the completed list or the future list has an entry.
		/// </summary>
		public bool IsMultiPhase { get { return completedPhases.Length + futurePhases.Length > 0; } }

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("mission_id", ref missionId);
			s.Serialize("description", ref description);
			s.Serialize("rules", ref rules);
			s.Serialize("speaker", ref speaker);
			s.Serialize("portrait", ref portrait);
			s.Serialize("total_stars", ref totalStars);
			s.Serialize("has_vote", ref hasVote);
			s.Serialize("vote", ref vote);
			s.SerializeTimestamp("attempt_ends_in", ref attemptEndsAt);
			s.SerializeArray("completed_phases", ref completedPhases);
			s.SerializeArray("future_phases", ref futurePhases);
			s.SerializeDictionary("crew_debuffs", ref crewDebuffs);
			s.Serialize("debuff_per_use", ref debuffPerUse);
			s.SerializeList("special_crew", ref specialCrew);
			s.Serialize("special_crew_modifier", ref specialCrewModifier);
		}

		public int GetCrewDebuffs(Crew crew)
		{
			int debuffs;
			// crewDebuffs is keyed by the crew id as a decimal string. A null crew or a crew with
			// no entry has 0 debuffs.
			return crew != null && crewDebuffs.TryGetValue(crew.id.ToString(), out debuffs) ? debuffs : 0;
		}

		public bool IsSpecial(Crew crew)
		{
			return crew != null && specialCrew.Contains(crew.symbol);
		}

		// each use tires a crew member a little; the featured crew count for more
		public float GetCrewSkillModifier(Crew crew)
		{
			// With 3 uses and debuffPerUse 0.1, the modifier is 0.7, and a special crew member
			// with a multiplier of 1.5 gets 1.05. With 12 uses, 1 minus 1.2 is clamped to 0, and
			// the multiplier applies after that clamp.
			float modifier = Mathf.Max(0f, 1f - GetCrewDebuffs(crew) * debuffPerUse);
			return IsSpecial(crew) ? modifier * specialCrewModifier : modifier;
		}
	}

	public sealed class SkirmishEventContent : EventContent
	{
		public sealed class SkirmishEventBattleStation : ISerializable
		{
			public int crewID;
			public int shipSlot;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("crew_id", ref crewID);
				s.Serialize("ship_slot", ref shipSlot);
			}
		}

		public sealed class SkirmishEventConfig : ISerializable
		{
			/// <summary>
			/// current_ship_id of 0 means no ship, and currentShip returns null for it.
			/// </summary>
			public int current_ship_id;
			public int hullBonus;
			public SkirmishEventBattleStation[] battleStations = new SkirmishEventBattleStation[0];

			public Ship currentShip
			{
				get { return current_ship_id == 0 ? null : Account.Instance.character.FindShip(current_ship_id); }
			}

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("current_ship_id", ref current_ship_id);
				s.Serialize("hull_bonus", ref hullBonus);
				s.SerializeArray("battle_stations", ref battleStations);
			}
		}

		public sealed class Lockout : ISerializable
		{
			/// <summary>
			/// min and max form an inclusive rarity range that IsShipLockedOut tests against.
			/// </summary>
			public int min;
			public int max;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("min", ref min);
				s.Serialize("max", ref max);
			}
		}

		public sealed class SkirmishBattleCollection : ISerializable
		{
			public sealed class SkirmishBattle : ISerializable
			{
				public Ship Opponent;
				public int Vp;
				public string[] traits = new string[0];

				public void Serialize(IStreamSerializer s)
				{
					s.Serialize("opponent", ref Opponent);
					s.Serialize("vp", ref Vp);
					s.SerializeArray("traits", ref traits);
				}
			}

			public string difficulty;
			public List<SkirmishBattle> battles = new List<SkirmishBattle>();

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("difficulty", ref difficulty);
				s.SerializeList("battles", ref battles);
			}
		}

		public string currentDifficulty;
		public string currentProgress;
		public int battleIndex;
		public int hull;
		public int maxHull;
		public int expHullRepair;
		public int rerollCost;
		public int rerollsAvailable;
		public int startCost;
		public string rerollInfo;
		public Chargeable currency;
		public Dictionary<string, SkirmishEventConfig> configs = new Dictionary<string, SkirmishEventConfig>();
		public Dictionary<string, Lockout> lockouts = new Dictionary<string, Lockout>();
		public List<SkirmishBattleCollection> battleCollections = new List<SkirmishBattleCollection>();
		public List<string> bonusTraits = new List<string>();
		public List<string> bonusCrew = new List<string>();

		public override ContentTypes Type { get { return ContentTypes.Skirmish; } }

		public Dictionary<string, List<SkirmishBattleCollection.SkirmishBattle>> Opponents
		{
			get
			{
				// A new dictionary is built on every get. If two collections share a difficulty,
				// the later one wins.
				var byDifficulty = new Dictionary<string, List<SkirmishBattleCollection.SkirmishBattle>>();
				for (int i = 0; i < battleCollections.Count; i++)
				{
					byDifficulty[battleCollections[i].difficulty] = battleCollections[i].battles;
				}
				return byDifficulty;
			}
		}

		public SkirmishEventConfig CurrentConfig
		{
			get
			{
				SkirmishEventConfig config;
				// Null when there is no current difficulty or no config for it. Ship, BonusHull
				// and BattleStations then fall back to null, 0 and an empty array.
				return currentDifficulty != null && configs.TryGetValue(currentDifficulty, out config) ? config : null;
			}
		}

		public Ship Ship
		{
			get { return CurrentConfig != null ? CurrentConfig.currentShip : null; }
		}

		public int BonusHull
		{
			get { return CurrentConfig != null ? CurrentConfig.hullBonus : 0; }
		}

		public int HullDamage
		{
			// A max of 100 with a hull of 60 gives 40 damage; a hull above max gives 0.
			get { return Mathf.Max(0, maxHull - hull); }
		}

		public SkirmishEventBattleStation[] BattleStations
		{
			get { return CurrentConfig != null ? CurrentConfig.battleStations : new SkirmishEventBattleStation[0]; }
		}

		public SkirmishBattleCollection.SkirmishBattle CurrentBattle
		{
			get
			{
				List<SkirmishBattleCollection.SkirmishBattle> battles;
				// Null for a missing difficulty, a difficulty with no battles, or an index outside
				// the list. Each call rebuilds Opponents.
				if (currentDifficulty == null || !Opponents.TryGetValue(currentDifficulty, out battles) || battleIndex < 0 || battleIndex >= battles.Count)
				{
					return null;
				}
				return battles[battleIndex];
			}
		}

		public Ship CurrentOpponent
		{
			get { return CurrentBattle != null ? CurrentBattle.Opponent : null; }
		}

		public string[] CurrentBattleTraits
		{
			get
			{
				string[] traits = CurrentBattle != null ? CurrentBattle.traits : null;
				// The result always has two slots. Extra traits are dropped and empty slots stay
				// null, so a single trait "a" gives "a" followed by null.
				var result = new string[2];
				for (int i = 0; traits != null && i < traits.Length && i < result.Length; i++)
				{
					result[i] = traits[i];
				}
				return result;
			}
		}

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("current_difficulty", ref currentDifficulty);
			s.Serialize("progress", ref currentProgress);
			s.Serialize("battle_index", ref battleIndex);
			s.Serialize("hull", ref hull);
			s.Serialize("max_hull", ref maxHull);
			s.Serialize("exp_hull_repair", ref expHullRepair);
			s.Serialize("reroll_cost", ref rerollCost);
			s.Serialize("rerolls_available", ref rerollsAvailable);
			s.Serialize("start_cost", ref startCost);
			s.Serialize("reroll_info", ref rerollInfo);
			s.Serialize("currency", ref currency);
			s.SerializeDictionary("configs", ref configs);
			s.SerializeDictionary("lockouts", ref lockouts);
			// The "battles" key holds one collection of battles per difficulty.
			s.SerializeList("battles", ref battleCollections);
			s.SerializeList("bonus_traits", ref bonusTraits);
			s.SerializeList("bonus_crew", ref bonusCrew);
		}

		public bool HasBonus(ShipInfo ship)
		{
			if (ship == null)
			{
				return false;
			}
			// A ship earns the bonus if it has any one of the bonus traits; a null ship never
			// does.
			for (int i = 0; i < bonusTraits.Count; i++)
			{
				if (ship.HasTrait(bonusTraits[i]))
				{
					return true;
				}
			}
			return false;
		}

		// a difficulty only takes ships whose rarity lies in its range
		public bool IsShipLockedOut(string difficulty, ShipInfo ship)
		{
			Lockout lockout;
			// A ship, difficulty or lockout entry that is missing means the ship is not locked
			// out. With min 2 and max 4, ships of rarity 1 or 5 are locked out.
			if (ship == null || difficulty == null || !lockouts.TryGetValue(difficulty, out lockout))
			{
				return false;
			}
			return ship.rarity < lockout.min || ship.rarity > lockout.max;
		}

		public bool CrewHasBonus(Crew crew)
		{
			if (crew == null)
			{
				return false;
			}
			// A crew member counts if its symbol is listed, or failing that, if it has any bonus
			// trait.
			if (bonusCrew.Contains(crew.symbol))
			{
				return true;
			}
			for (int i = 0; i < bonusTraits.Count; i++)
			{
				if (crew.HasTrait(bonusTraits[i]))
				{
					return true;
				}
			}
			return false;
		}
	}

	public sealed class ResolutionResponse : ISerializable
	{
		public int final_rank;
		public int final_squad_rank;
		public string no_squad_reason;
		public int winning_faction_id;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("final_rank", ref final_rank);
			s.Serialize("final_squad_rank", ref final_squad_rank);
			s.Serialize("no_squad_reason", ref no_squad_reason);
			s.Serialize("winning_faction_id", ref winning_faction_id);
		}
	}

	public long id;
	public int instance_id;
	public string symbol;
	public string name;
	public string description;
	public string rules;
	public string bonus_text;
	public string rewards_teaser;
	public int status;
	public Vector2 marker;
	public ImageRef marker_icon;
	public Reward[] featured_crew = new Reward[0];
	public List<Phase> phases = new List<Phase>();
	/// <summary>
	/// opened_phase indexes phases; CurrentPhase returns null when it is out of range.
	/// </summary>
	public int opened_phase;
	public EventContent content;
	public Quest quest;
	public long victory_points;
	public long bonus_victory_points;
	public long claimed_threshold_reward_points;
	public long last_threshold_points;
	public long next_threshold_points;
	public Reward[] next_threshold_rewards = new Reward[0];
	public Reward[] unclaimed_threshold_rewards = new Reward[0];
	public ThresholdReward[] threshold_rewards = new ThresholdReward[0];
	public RankBracket[] rankBrackets = new RankBracket[0];
	public RankBracket[] squadronRankBrackets = new RankBracket[0];
	public Timestamp nextBegin;
	public int winning_faction_id;

	/// <summary>
	/// Only Serialize sets this, from seconds_to_end; other code reads it through NextEnd.
	/// </summary>
	private Timestamp _nextEnd;

	public event Action OnVictoryPointsChanged;
	public event Action OnBonusVictoryPointsChanged;
	public event Action OnContentChanged;

	public Timestamp NextEnd { get { return _nextEnd; } }

	public ContentTypes ContentType { get { return content != null ? content.Type : ContentTypes.Unknown; } }

	public SkirmishEventContent SkirmishContent { get { return content as SkirmishEventContent; } }

	public bool IsSkirmishPhase { get { return SkirmishContent != null && IsRunning(); } }

	/// <summary>
	/// Squadron ranking counts as present only when squadron brackets were sent.
	/// </summary>
	public bool HasSquadrons { get { return squadronRankBrackets != null && squadronRankBrackets.Length > 0; } }

	public long VictoryPoints { get { return victory_points; } }

	public long ClaimedVictoryPoints { get { return claimed_threshold_reward_points; } }

	public float NormalizedThresholdProgress
	{
		get
		{
			// With last 100, next 300 and 200 points, the progress is 0.5. Points below last clamp
			// to 0, and a span of zero or less gives 1.
			long span = next_threshold_points - last_threshold_points;
			return span > 0 ? Mathf.Clamp01((float)(victory_points - last_threshold_points) / span) : 1f;
		}
	}

	public override string GetObjectTypeName()
	{
		return "event";
	}

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("instance_id", ref instance_id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("description", ref description);
		s.Serialize("rules", ref rules);
		s.Serialize("bonus_text", ref bonus_text);
		s.Serialize("rewards_teaser", ref rewards_teaser);
		s.Serialize("status", ref status);
		s.Serialize("marker", ref marker);
		s.Serialize("marker_icon", ref marker_icon);
		s.SerializeArray("featured_crew", ref featured_crew);
		s.SerializeList("phases", ref phases);
		s.Serialize("opened_phase", ref opened_phase);
		s.SerializeTimestamp("seconds_to_start", ref nextBegin);
		s.SerializeTimestamp("seconds_to_end", ref _nextEnd);
		s.Serialize("claimed_threshold_reward_points", ref claimed_threshold_reward_points);
		s.Serialize("last_threshold_points", ref last_threshold_points);
		s.Serialize("next_threshold_points", ref next_threshold_points);
		s.SerializeArray("next_threshold_rewards", ref next_threshold_rewards);
		s.SerializeArray("unclaimed_threshold_rewards", ref unclaimed_threshold_rewards);
		s.SerializeArray("threshold_rewards", ref threshold_rewards);
		s.SerializeArray("ranked_brackets", ref rankBrackets);
		s.SerializeArray("squadron_ranked_brackets", ref squadronRankBrackets);
		s.Serialize("winning_faction_id", ref winning_faction_id);
		// The quest and the content are read before the points, and each change flag is kept until
		// after AfterLoad so the events fire on a fully loaded object.
		SerializeQuest(s);
		bool contentChanged = SerializeContent(s);
		bool victoryPointsChanged = s.Serialize("victory_points", ref victory_points);
		bool bonusChanged = s.Serialize("bonus_victory_points", ref bonus_victory_points);
		// When saving, the method returns here and raises no events.
		if (!s.isLoading)
		{
			return;
		}
		AfterLoad();
		if (contentChanged && OnContentChanged != null)
		{
			OnContentChanged();
		}
		if (victoryPointsChanged && OnVictoryPointsChanged != null)
		{
			OnVictoryPointsChanged();
		}
		if (bonusChanged && OnBonusVictoryPointsChanged != null)
		{
			OnBonusVictoryPointsChanged();
		}
	}

	// the content's class follows its content_type; an update of the same type merges into it
	private bool SerializeContent(IStreamSerializer s)
	{
		// When saving, the content is written whole, and no change is reported.
		if (s.isSaving)
		{
			s.Serialize("content", ref content);
			return false;
		}
		// Anything other than a dictionary, a missing key included, leaves the content as it is
		// and reports no change.
		var raw = s.GetValue("content") as IDictionary<string, object>;
		if (raw == null)
		{
			return false;
		}
		object rawType;
		raw.TryGetValue("content_type", out rawType);
		ContentTypes type = ParseContentType(rawType as string);
		// If the content is Gather and an update says "skirmish", a new SkirmishEventContent
		// replaces it. If an update sends no content_type, the existing object is kept and merged
		// into. If there is no content yet and no type, CreateContent returns null and nothing is
		// loaded.
		if (content == null || (rawType != null && content.Type != type))
		{
			content = CreateContent(type);
		}
		if (content == null)
		{
			return false;
		}
		// The raw dictionary is deserialized into the existing object, so fields absent from the
		// update keep their values. Attach then runs again.
		Deserialize(content, raw, s.Mode);
		content.Attach(this);
		return true;
	}

	private void SerializeQuest(IStreamSerializer s)
	{
		if (s.isSaving)
		{
			s.Serialize("quest", ref quest);
			return;
		}
		var raw = s.GetValue("quest") as IDictionary<string, object>;
		if (raw == null)
		{
			return;
		}
		if (quest == null)
		{
			// Quest.QuestFactory builds the quest only the first time; later loads deserialize
			// into the existing quest.
			quest = Quest.QuestFactory(raw);
		}
		if (quest != null)
		{
			Deserialize(quest, raw, s.Mode);
		}
	}

	private static ContentTypes ParseContentType(string contentType)
	{
		// A null string falls to the default case, so a missing content_type gives Unknown.
		switch (contentType)
		{
			case "shuttles":
				return ContentTypes.Faction;
			case "gather":
				return ContentTypes.Gather;
			case "skirmish":
				return ContentTypes.Skirmish;
			case "expedition":
				return ContentTypes.Expedition;
			default:
				return ContentTypes.Unknown;
		}
	}

	private static EventContent CreateContent(ContentTypes type)
	{
		switch (type)
		{
			case ContentTypes.Faction:
				return new ShuttleEventContent();
			case ContentTypes.Gather:
				return new GatherEventContent();
			case ContentTypes.Skirmish:
				return new SkirmishEventContent();
			case ContentTypes.Expedition:
				return new ExpeditionContent();
			default:
				return null;
		}
	}

	public bool IsRunning()
	{
		// The event is running once its start is no longer ahead and its end still is.
		return !nextBegin.IsIncomplete && _nextEnd.IsIncomplete;
	}

	public bool HasEnded()
	{
		return _nextEnd.IsComplete;
	}

	public Phase CurrentPhase()
	{
		if (opened_phase >= 0 && opened_phase < phases.Count)
		{
			return phases[opened_phase];
		}
		return null;
	}

	public List<PhaseGoal> CurrentPhaseGoals()
	{
		Phase phase = CurrentPhase();
		return phase != null ? phase.goals : null;
	}

	public bool IsOpenedPhaseOver()
	{
		Phase phase = CurrentPhase();
		// When no phase is open, this falls back to whether the whole event has ended.
		return phase == null ? HasEnded() : phase.endsAt.IsComplete;
	}

	public bool HasFactionWinner()
	{
		// A winning faction id of 0 means no winner yet.
		return winning_faction_id != 0;
	}

	public IList<Reward> AllUnclaimedRewards()
	{
		return unclaimed_threshold_rewards ?? new Reward[0];
	}

	public Reward BestReward()
	{
		// Pools the threshold rewards and the individual rank bracket rewards, and returns null
		// when there are none. Squadron brackets are not included, and the choice among the rest
		// is left to Reward.FindCoolest.
		var all = new List<Reward>();
		AddRewards(all, threshold_rewards);
		for (int i = 0; i < rankBrackets.Length; i++)
		{
			all.AddRange(rankBrackets[i].rewards);
		}
		return all.Count > 0 ? Reward.FindCoolest(all) : null;
	}

	public void OpenUI(Action onDone = null)
	{
		EventsPanel.Open(this);
		// onDone runs right after EventsPanel.Open returns, not when the panel closes.
		if (onDone != null)
		{
			onDone();
		}
	}

	public void OpenContentUI()
	{
		// Faction and Unknown both go to the shuttle bay through the default case. The Expedition
		// cast holds because ContentType comes from content.Type.
		switch (ContentType)
		{
			case ContentTypes.Gather:
				var context = new GatherPanelContext();
				context.eventInstanceId = instance_id;
				GatherQuestPanel.Open(context);
				break;
			case ContentTypes.Expedition:
				ExpeditionPanel.Open((ExpeditionContent)content, this);
				break;
			case ContentTypes.Skirmish:
				UIMgr.Instance.GotoPanel(typeof(SkirmishEventDashboard));
				break;
			default:
				UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel));
				break;
		}
	}

	public ThresholdRewardSource CreateThresholdRewardSource()
	{
		return new ThresholdRewardSource(this, threshold_rewards);
	}

	public void CreateRankBracketSource(Action<VirtualList.IListSource> callback)
	{
		// The callback runs once either way. On success the player's entry is found by dbid in the
		// one-entry board; on an error the rank is 0.
		NetMsg.Get("event/leaderboard",
			response => {
				var board = new Leaderboard.LeaderboardResponse();
				response.DeserializeInto(board);
				var own = board.entries.Find(entry => entry.dbid == Account.Instance.dbid);
				callback(new RankBracketSource(rankBrackets, own != null ? own.rank : 0));
			},
			response => callback(new RankBracketSource(rankBrackets, 0)),
			OwnRankParams());
	}

	public void CreateSquadronRankBracketSource(Action<VirtualList.IListSource> callback)
	{
		// Works like CreateRankBracketSource, but it uses the squadron brackets and finds the
		// player's squadron by the id Account reports.
		NetMsg.Get("event/squadron_leaderboard",
			response => {
				var board = new Leaderboard.SquadronLeaderboardResponse();
				response.DeserializeInto(board);
				long squadId = Account.Instance.GetSquadId();
				var own = board.entries.Find(entry => entry.squad_id == squadId);
				callback(new RankBracketSource(squadronRankBrackets, own != null ? own.rank : 0));
			},
			response => callback(new RankBracketSource(squadronRankBrackets, 0)),
			OwnRankParams());
	}

	// the one board entry centred on the player gives the player's place, 0 when unranked
	private string[] OwnRankParams()
	{
		// Key and value pairs for NetMsg.Get: the event's instance id, one entry, and a board
		// centred on the caller.
		return new[] { "instance_id", instance_id.ToString(), "max", "1", "type", "centered" };
	}

	private static void AddRewards(List<Reward> into, ThresholdReward[] thresholds)
	{
		// Null thresholds add nothing.
		for (int i = 0; thresholds != null && i < thresholds.Length; i++)
		{
			into.AddRange(thresholds[i].rewards);
		}
	}
}
