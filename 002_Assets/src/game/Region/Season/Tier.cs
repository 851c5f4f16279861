/*
 * Tier is one reward step of a season. Serialize reads only its points and reward arrays.
 * SerializeAndPrepare then fills the derived state for each tier in array order: claim flags from
 * the season's totals, the previous tier's points, the index, and whether any reward is a
 * season-exclusive crew member. The progress helpers measure points within the span between the
 * previous tier and this one.
 */
using static JsonSerializable;
using System.Linq;
using UnityEngine;

namespace Game.Season 
{
	public class Tier : JsonSerializable.ISerializable
	{
		public int points;
		int precedingPoints;
		public Reward[] rewards;
		public Reward[] premiumRewards;
		public bool thresholdMet;
		public bool standardClaimed;
		public bool premiumClaimed;
		public bool isStandardExclusive;
		public bool isPremiumExclusive;
		public int Index {get; private set;}
		public int DisplayIndex {get {return Index + 1;}}
		
		public bool HasStandardRewards
		{
			get { return rewards != null && rewards.Length > 0; }
		}

		public bool HasPremiumRewards
		{
			get { return premiumRewards != null && premiumRewards.Length > 0; }
		}

		public bool HasClaimableStandardRewards
		{
			get { return thresholdMet && !standardClaimed && HasStandardRewards; }
		}
		public bool HasClaimablePremiumRewards
		{
			get { return thresholdMet && !premiumClaimed && HasPremiumRewards; }
		}

		public bool HasClaimableRewards
		{
			get { return HasClaimableStandardRewards || HasClaimablePremiumRewards; }
		}

		/// <summary>
		/// Highlights tiers that hold exclusive crew on a track not yet claimed.
		/// </summary>
		public bool ShouldBeHighlighted
		{
			get { return (isStandardExclusive && !standardClaimed) || (isPremiumExclusive && !premiumClaimed); }
		}
		
		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("points", ref points);
			s.SerializeArray<Reward>("rewards", ref rewards);
			s.SerializeArray<Reward>("premium_rewards", ref premiumRewards);
		}
		
		/// <summary>
		/// Returns false without preparing anything when no tiers were read. Exclusivity compares
		/// each reward's fullName with the exclusive crew names.
		/// </summary>
		public static bool SerializeAndPrepare(IStreamSerializer s, Season season, string key, ref Tier[] tiers)
		{
			s.SerializeArray(key, ref tiers);
			if (tiers == null)
			{
				return false;
			}

			Tier precedingTier = null;
			for (int i = 0; i < tiers.Length; ++i)
			{
				tiers[i].SetClaimState(season.points, season.redeemedPoints, season.redeemedPremium);
				tiers[i].SetPrecedingPoints(precedingTier);
				tiers[i].Index = i;
				
				Tier tier = tiers[i];
				tier.isStandardExclusive = tier.rewards != null && season.exclusiveCrew.Any(crewDesc => tier.rewards.Any(reward => reward.fullName == crewDesc.name));
				tier.isPremiumExclusive = tier.premiumRewards != null && season.exclusiveCrew.Any(crewDesc => tier.premiumRewards.Any(reward => reward.fullName == crewDesc.name));
				tiers[i] = tier;
				
				precedingTier = tiers[i];
			}
			return true;
		}

		/// <summary>
		/// The redeemed totals act as high-water marks. With 250 points and 100 redeemed, a
		/// 100-point tier is met and claimed, a 200-point tier is met but unclaimed, and a
		/// 300-point tier is unmet.
		/// </summary>
		void SetClaimState(int points, int redeemedPoints, int redeemedPremium)
		{
			thresholdMet = points >= this.points;
			standardClaimed = redeemedPoints >= this.points;
			premiumClaimed = redeemedPremium >= this.points;
		}

		void SetPrecedingPoints(Tier preceding)
		{
			precedingPoints = preceding == null ? 0 : preceding.points;
		}
		
		public int GoalProgressPoints
		{
			get { return (points - precedingPoints); }
		}
		
		/// <summary>
		/// Clamped to the range 0 to GoalProgressPoints. With a previous tier at 100 and this one
		/// at 200, 150 points give 50 and 250 points give 100.
		/// </summary>
		public int CurrentProgressPoints(int absolutePoints)
		{
			var behind = absolutePoints - precedingPoints;
			return Mathf.Max(0, Mathf.Min(behind, GoalProgressPoints));
		}
		
		/// <summary>
		/// With the same tiers, 150 points give 0.5.
		/// </summary>
		public float CurrentProgressPercent(int absolutePoints)
		{
			var progress = CurrentProgressPoints(absolutePoints);
			return Mathf.Clamp01((float)progress / GoalProgressPoints);
		}
	}
}
