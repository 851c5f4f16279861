/*
 * Holds the PvP data exchanged with the server: match results, opponent lists, leaderboard
 * rankings, ship setups and Division, which tracks the player's rank and monthly reward tiers.
 * Division raises RankChanged and RewardsChanged from inside Serialize when the serializer reports
 * those keys, and stamps a staleness deadline for the rank. ShipSetup stores only ids, and Inflate
 * resolves them against a Character into an InflatedShipSetup. RewardTimer watches a reward change
 * time and sends at most one refresh request until a response or new data arrives.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using UnityEngine;

using ColorCat = UIConfig.UIColor;

namespace Pvp
{
	public sealed class Results : ISerializable
	{
		public bool won;
		public int divisionId;
		
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("won", ref won);
			s.Serialize("division_id", ref divisionId);
		}
	}
	
	public sealed class OpponentsResponse : ISerializable
	{
		public Opponent[] pvpOpponents;
		
		public void Serialize(IStreamSerializer s)
		{
			s.SerializeArray<Opponent>("pvp_opponents", ref pvpOpponents);
		}
	}
	
	/// <summary>
	/// Base battle opponent fields are serialized first, then the PvP id, player id and rank.
	/// </summary>
	public sealed class Opponent : ShipBattle.OpponentInfo
	{
		public int id;
		public int playerId;
		public int rank;
		
		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("id", ref id);
			s.Serialize("player_id", ref playerId);
			s.Serialize("rank", ref rank);
		}
	}
	
	public class MonthRewardTiers : ISerializable
	{
		public RewardTier[] tiers;
		
		public void Serialize(IStreamSerializer s)
		{
			s.SerializeArray<RewardTier>("tiers", ref tiers);
		}
	}
	
	public sealed class Division : NetMsg.RootObject, ISerializable
	{
		public int id;
		public int tier;
		public string name;
		public string description;
		public int minShipRarity;
		public int maxShipRarity;
		public int maxCrewRarity;
		public ShipSetup setup;
		public int total;
		public int rank = -1; // -1 if unranked
		public int previousRank = -1; // -1 if unranked
		/// <summary>
		/// Realtime deadline after which the rank counts as stale; it stays 0 until a rank is
		/// loaded, so IsRankStale is true from the start.
		/// </summary>
		private float _rankStaleAfter;
		public int playerCap;
		public event Action RankChanged;
		public event Action RewardsChanged;
		
		private MonthRewardTiers[] rewardTiersByMonth;

		public bool recentlyUnlocked;
		
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("tier", ref tier);
			s.Serialize("name", ref name);
			s.Serialize("description", ref description);
			s.Serialize("min_ship_rarity", ref minShipRarity);
			s.Serialize("max_ship_rarity", ref maxShipRarity);
			s.Serialize("max_crew_rarity", ref maxCrewRarity);
			s.Serialize<ShipSetup>("setup", ref setup);
			s.Serialize("total", ref total);
			// The old rank is captured before the read so previousRank keeps the value from before
			// this update, and the deadline restarts from now; e.g. at 100 s with rankStaleSeconds
			// 60 the rank turns stale after 160 s.
			int priorRank = rank;
			if (s.Serialize("rank", ref rank))
			{
				previousRank = priorRank;
				_rankStaleAfter = Time.realtimeSinceStartup + ConfigFromServer.Instance.pvp.rankStaleSeconds;
				DispatchEvent(RankChanged);
			}
			s.Serialize("player_cap", ref playerCap);

			if (s.SerializeArray<MonthRewardTiers>("reward_tiers_by_month", ref rewardTiersByMonth))
			{
				DispatchEvent(RewardsChanged);
			}
			// AfterLoad runs on every Serialize call, after any rank or reward events have been
			// raised.
			AfterLoad();
		}

		/// <summary>
		/// Month index 0 is the current month; null is returned until reward tiers have been
		/// loaded.
		/// </summary>
		public RewardTier[] CurrentRewardTiers()
		{
			if (rewardTiersByMonth == null)
			{
				return null;
			}
			return rewardTiersByMonth[0].tiers;
		}

		/// <summary>
		/// monthOffset indexes the loaded months directly, so it must lie between 0 and MaxMonths()
		/// - 1.
		/// </summary>
		public RewardTier[] RewardTiersWithMonthOffset(int monthOffset)
		{
			if (rewardTiersByMonth == null)
			{
				return null;
			}
			return rewardTiersByMonth[monthOffset].tiers;
		}
		
		/// <summary>
		/// Return the max number of month rewards
		/// </summary>
		public int MaxMonths()
		{
			if (rewardTiersByMonth == null)
				return 0;
			
		    return rewardTiersByMonth.Length;
		}

		/// <summary>
		/// Remove reward tiers to save memory.
		/// </summary>
		public void ClearRewardTiers()
		{
			if (rewardTiersByMonth == null)
				return;
			// Only the entries are nulled; the month array and each tiers array keep their
			// lengths, so MaxMonths is unchanged and CurrentRewardTiers then returns an array of
			// nulls.
			foreach (var month in rewardTiersByMonth)
			{
				for (int i = 0; i < month.tiers.Length; i++)
				{
					month.tiers[i] = null;
				}
			}
		}
		
		public bool CanUseCrew(Crew crew)
		{
			return (crew.maxRarity <= maxCrewRarity);
		}

		/// <summary>
		/// Both rarity bounds are inclusive: with min 2 and max 4, rarity 4 is allowed and 5 is
		/// not.
		/// </summary>
		public bool CanUseShip(Ship ship)
		{
			return (minShipRarity <= ship.rarity && ship.rarity <= maxShipRarity);
		}

		/// <summary>
		/// Stops at the first usable ship; an empty list gives false here and 0 in CountUsable.
		/// </summary>
		public bool CanUseAny(List<Ship> ships)
		{
			for (int i = 0; i < ships.Count; i++)
			{
				var ship = ships[i];
				if (CanUseShip(ship))
					return true;
			}
			return false;
		}

		public int CountUsable(List<Ship> ships)
		{
			int usable = 0;
			for (int i = 0; i < ships.Count; i++)
			{
				var ship = ships[i];
				if (CanUseShip(ship))
					usable++;
			}
			return usable;
		}

		/// <summary>
		/// Any rank of 0 or above counts as fetched, including 0.
		/// </summary>
		public bool HasFetchedRank
		{
			get
			{
				return rank >= 0;
			}
		}

		public bool IsRankStale
		{
			get
			{
				return (Time.realtimeSinceStartup > _rankStaleAfter);
			}
		}

		/// <summary>
		/// A negative rank gives an empty string, 0 gives the localized Unranked label, and a
		/// positive rank the rankings label followed by it, e.g. rank 12 ends in " #12".
		/// </summary>
		public string RankDescription()
		{
			if (rank < 0)
			{
				return string.Empty;
			}
			else if (rank > 0)
			{
				return LanguageManager.Get("PVPRankingsText") + " #" + rank;
			}
			else
			{
				return LanguageManager.Get("Unranked");
			}
		}

		/// <summary>
		/// Get the # of opponents, where #playerCap is taken into account.
		/// </summary>
		public int SizeForRewardCalculation()
		{
			// A playerCap of 0 or less means no cap; e.g. total 500 with cap 100 gives 100, while
			// cap 0 or 600 gives 500.
			int opponents = total;
			if (playerCap > 0 && playerCap < opponents)
			{
				opponents = playerCap;
			}
			return opponents;
		}
		
		/// <summary>
		/// Type name this division reports as a NetMsg root object.
		/// </summary>
		public override string GetObjectTypeName()
		{
			return "pvp_division";
		}
		/// <summary>
		/// Tiers 0 to 2 map to the low, medium and high division icons; any other tier falls back
		/// to the bug icon, just as GetDivisionColor falls back to RedIncomplete.
		/// </summary>
		public ImageRef GetDivisionImage()
		{
			switch(tier)
			{
				case 0: return new ImageRef("pvp_division_low", "atlas_stt_icons_features_info");
				case 1: return new ImageRef("pvp_division_med", "atlas_stt_icons_features_info");
				case 2: return new ImageRef("pvp_division_high", "atlas_stt_icons_features_info");
			}
			return new ImageRef("bug_icon", "atlas_stt_icons_info");
		}
		
		public Color GetDivisionColor()
		{
			switch(tier)
			{
				case 0: return ColorCat.White;
				case 1: return ColorCat.BlueHighlight;
				case 2: return ColorCat.Orange;
			}
			return ColorCat.RedIncomplete;
		}

		/// <summary>
		/// An event with no subscribers is null, so it is invoked only after this check.
		/// </summary>
		private void DispatchEvent(Action action)
		{
			if (action != null)
			{
				action();
			}
		}
	}
	
	public sealed class ShipSetup : ISerializable
	{
		public int shipId;
		public int[] slots;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("ship_id", ref shipId);
			s.SerializeArray<int>("slots", ref slots);
		}

		/// <summary>
		/// Ship and crew are looked up by id on the given character, and each slot index becomes
		/// the crew's roster position, so slot order matters.
		/// </summary>
		public InflatedShipSetup Inflate(Character character)
		{
			var setup = new InflatedShipSetup
			{
				ship = character.FindShip(shipId),
			};
			var roster = setup.roster;
			for (int i = 0; i < slots.Length; i++)
			{
				var crew = character.FindCrew(slots[i]);
				roster.AddCrew(crew, i);
			}
			return setup;
		}
	}
	
	public sealed class InflatedShipSetup
	{
		public Ship ship;
		public readonly BattleStations.Roster roster = new BattleStations.Roster();
		
		/// <summary>
		/// Ships are compared by reference and crews through Roster.HasSameCrew; a null other is
		/// never equivalent.
		/// </summary>
		public bool EquivalentTo(InflatedShipSetup other)
		{
			return (other != null && this.ship == other.ship && roster.HasSameCrew(other.roster));
		}
	}
	
	public class LeaderboardEntry : ISerializable
	{
		public int id;
		public int playerId;
		public int rank;
		public int level;
		public string name;
		public ImageRef icon;
		
		/// <summary>
		/// Virtual so derived entries can add their own fields after these.
		/// </summary>
		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("player_id", ref playerId);
			s.Serialize("rank", ref rank);
			s.Serialize("level", ref level);
			s.Serialize("name", ref name);
			s.Serialize<ImageRef>("icon", ref icon);
		}
	}
	
	public sealed class InterleagueRankings : ISerializable
	{
		public LeaderboardEntry[] rankings;
		
		public void Serialize(IStreamSerializer s)
		{
			s.SerializeArray<LeaderboardEntry>("rankings", ref rankings);
		}
	}

    /// <summary>
	/// Object for keeping track of reward timer status.
	/// </summary>
	public sealed class RewardTimer : ISerializable
	{
		// Whether rewarding is supported
		public bool supportsRewarding;
		
		// Whether PVP is currently allowed
		public bool pvpAllowed;

		// When rewards change - may be in the past if rewards should have changed
		public Timestamp changesAt;

		/// <summary>
		/// Set when a refresh request goes out; only the success callback and the next Serialize
		/// clear it, which keeps CheckForRefresh from sending duplicates.
		/// </summary>
		private bool _requestedRefresh;
		
		/// <summary>
		/// True if time has lapsed, and we need to send another request to trigger rewards.
		/// </summary>
		public bool Stale
		{
			get
			{
				return (supportsRewarding && changesAt.IsComplete);
			}
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("supports_rewarding", ref supportsRewarding);
			s.Serialize("pvp_allowed", ref pvpAllowed);
			s.SerializeTimestamp("changes_in", ref changesAt);
			// New timer data has arrived, so a further refresh may be requested.
			_requestedRefresh = false;
		}

		/// <summary>
		/// Uses the same condition as Stale plus the pending flag, so a request is sent only once
		/// per lapsed change time.
		/// </summary>
		public void CheckForRefresh()
		{
		    if (supportsRewarding && changesAt.IsComplete && !_requestedRefresh)
		    {
				PvpMessages.RewardTimer(this.OnRefreshResponse, ErrorPanel.DoStandardError);
		        _requestedRefresh = true;
		    }
		}
		
		private void OnRefreshResponse(NetMsg.Response response)
		{
		    _requestedRefresh = false;
		}
	}
}
