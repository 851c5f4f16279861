/*
 * Season models one timed season as sent by the server. It holds a start and end time, the
 * player's points, the totals already redeemed on the standard and premium tracks, and an ordered
 * array of reward tiers. Serialize reads points, the redeemed totals and exclusiveCrew before the
 * tiers, because Tier.SerializeAndPrepare derives each tier's claim and exclusivity flags from
 * them. The state and the unclaimed counts are recomputed on each access from the timestamps and
 * tier flags. Claim locks the UI and sends the claim request; GetOnClaimAction then unlocks the
 * UI, shows the granted loot and runs the caller's callback.
 */
using System;
using System.Collections.Generic;
using static ZentaLor.Payments.CommerceService;
using TalreRia;
using static JsonSerializable;
using Game.Season;

namespace Game.Season
{
	public class Season : NetMsg.RootObject, IDeletable, JsonSerializable.ISerializable
	{
		public int id;
		public string title;
		public string description;
		public Timestamp startAt, endAt;

		public int points;  // registered player score
		public int redeemedPoints;
		public int redeemedPremium;
		public int tierDilithiumCost;
		public int pointsPerTier;
		public List<ExclusiveCrewDescription> exclusiveCrew = new List<ExclusiveCrewDescription>(2);

		// These are the rewards available to the player depending upon the amount of points registered.
		public Tier[] tiers;
		
		string              premiumTierOfferStoreSymbol;
		string premiumTierEntitlementSymbol,
		premiumTierEntitlementSpecialization;
		
		bool acknowledged;
		bool concluded;

		/// <summary>
		/// Completion is checked first, so a season past its end reports Completed even if its
		/// start time is still ahead. Otherwise it is InProgress or Future, never Invalid.
		/// </summary>
		public State GetState()
		{
            if (IsComplete)
			{
				return State.Completed;
			}

			return IsInProgress ? State.InProgress : State.Future;
		}

		public enum State
		{
			Invalid,
			Future,
			InProgress,
			Completed
		};

		public bool HasUnclaimedThresholdRewards
		{
			get { return NumUnclaimedTierRewards > 0; }
		}
		
		bool HasTierRewards
		{
			get { return tiers != null && tiers.Length != 0; }
		}
		
		/// <summary>
		/// Walks the tiers in array order and stops at the first unmet threshold. Each tier adds
		/// one for claimable standard rewards and, with the premium entitlement, one for claimable
		/// premium rewards. For example, tiers at 100, 200 and 300 with 250 points, 100 redeemed
		/// points and no entitlement give 1, from the 200 tier.
		/// </summary>
		public int NumUnclaimedTierRewards
		{
			get
			{
				int result = 0;
				if (HasTierRewards)
				{
                    var hasPremium = HasPremiumEntitlement();
					foreach (Tier tier in tiers) {
						if (!tier.thresholdMet) {
							break;
						}
						else
						{
							if (tier.HasClaimableStandardRewards)
							{
								result++;
							}
							if (hasPremium && tier.HasClaimablePremiumRewards)
							{
								result++;
							}
						}
					}					
				}
				return result;
			}
		}

		/// <summary>
		/// Counts the leading run of met tiers, stopping at the first unmet one.
		/// </summary>
		public int NumTierThresholdsMet
		{
			get
			{
				int result = 0;
				if (HasTierRewards)
				{
					foreach (Tier tier in tiers) {
						if (!tier.thresholdMet) {
							break;
						}
						result++;
					}
				}
				return result;
			}
		}

		public bool HasUnclaimedRewards
		{
			get { return HasUnclaimedThresholdRewards; }
		}

		public bool IsComplete
		{
			get
			{
                return endAt.SecondsFromNow <= 0f;
            }
		}

		/// <summary>
		/// A season with no defined start counts as started, and it stays in progress until endAt
		/// passes.
		/// </summary>
		public bool IsInProgress
		{
			get
			{
				return (!startAt.IsDefined || startAt.IsComplete) && endAt.IsIncomplete;
			}
		}

		public bool IsUpcoming
		{
			get { return startAt.IsIncomplete; }
		}

        /// <summary>
        /// The player has not been notified (via modal) that a season has been completed.
        /// </summary>
		public bool IsUnacknowledged
		{
			get { return !acknowledged; }
		}

		public bool IsNotConcluded
		{
			get { return !this.concluded; }
		}

		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("title", ref title);
			s.Serialize("description", ref description);
			s.SerializeTimestamp("start_at", ref startAt);
			s.SerializeTimestamp("end_at", ref endAt);
			s.SerializeList("exclusive_crew", ref exclusiveCrew);
			s.Serialize ("points", ref points);
			s.Serialize ("redeemed_points", ref redeemedPoints);
			s.Serialize ("redeemed_premium", ref redeemedPremium);
			// Must follow points, redeemed_points, redeemed_premium and exclusive_crew, which it
			// reads from this season.
			Tier.SerializeAndPrepare (s, this, "tiers", ref tiers);
			s.Serialize ("premium_tier_offer_store_symbol", ref premiumTierOfferStoreSymbol);
			s.Serialize ("premium_tier_entitlement_symbol", ref premiumTierEntitlementSymbol);
			s.Serialize ("premium_tier_entitlement_specialization", ref premiumTierEntitlementSpecialization);
			s.Serialize("acknowledged", ref acknowledged);
			s.Serialize("concluded", ref concluded);
			s.Serialize("tier_dilithium_cost", ref tierDilithiumCost);
			s.Serialize("points_per_tier", ref pointsPerTier);
			// AfterLoad runs right after the fields are read. OnAfterSeasonDeserialized is handed
			// to NetMsg.AfterDeserialize and raises OnChanged when invoked with the response.
			AfterLoad();
			NetMsg.AfterDeserialize(OnAfterSeasonDeserialized);
		}

		public event Action OnChanged;
		
		void OnAfterSeasonDeserialized(NetMsg.Response response)
		{
			if (OnChanged != null)
			{
				OnChanged();
			}
		}

		public override void AfterDelete()
		{
			UnityEngine.Debug.Log("Deleting Season");
			base.AfterDelete();
		}

		public override string GetObjectTypeName()
		{
			return "season";
		}

		/// <summary>
		/// Ratio of points to the last tier's points, not clamped: 250 of 300 gives about 0.83 and
		/// 600 gives 2. With no tiers it reports 1.
		/// </summary>
		public float GetThresholdProgress()
		{
			if (tiers == null || tiers.Length == 0)
			{
				return 1;
			}

			int thresholdForLastTier = tiers[tiers.Length - 1].points;
			return (float) points / thresholdForLastTier;
		}

		/// <summary>
		/// Orders by start time ascending. Equal starts put the higher id first, so ids 3 and 7
		/// starting together sort as 7, 3.
		/// </summary>
		public static int SortByStartAt(Season c1, Season c2) {
			int comp = c1.startAt.CompareTo(c2.startAt);
			return comp == 0 ? c2.id.CompareTo(c1.id) : comp;
		}

		/// <summary>
		/// Returns the first tier not yet reached, or the last tier once all are met. Returns null
		/// when there are no tiers.
		/// </summary>
		public Tier ActiveThreshold()
		{
			if (!HasTierRewards)
				return null;
			foreach (var threshold in tiers)
			{
				if (!threshold.thresholdMet)
					return threshold;
			}
			
			return tiers[tiers.Length - 1];
		}

		/// <summary>
		/// Like ActiveThreshold, but also stops at an earlier met tier whose standard rewards are
		/// unclaimed. Premium rewards do not count here.
		/// </summary>
		public Tier ActionableThreshold()
		{
			if (!HasTierRewards)
				return null;
			foreach (var threshold in tiers)
			{
				if (!threshold.thresholdMet || threshold.HasClaimableStandardRewards)
					return threshold;
			}

			return tiers[tiers.Length - 1];
		}

		public bool HasPremiumEntitlement()
		{
			return Account.Instance.entitlements.HasClaimed(premiumTierEntitlementSymbol, premiumTierEntitlementSpecialization);
		}

		public bool PremiumStoreAvailable()
		{
			var storefronts = ConfigFromServer.Instance.platform.commerce.storeFronts;
			var store = storefronts.Find(sf => sf.symbol == premiumTierOfferStoreSymbol);
			
			return store != null;
		}

		/// <summary>
		/// Finds the store whose symbol is the premium offer store. It then returns the first
		/// listing whose offer grants the premium entitlement with the same specialization, or null
		/// if either is missing.
		/// </summary>
		public PlayerListingView FindListing(List<PlayerStoreView> stores)
		{
			var store = stores.Find (s => s.symbol == premiumTierOfferStoreSymbol);
			
			if (store == null) 
			{
				return null;
			}

			return store.listings.Find (l => l.offer.obtain.Find (o => o.ent == premiumTierEntitlementSymbol && o.spec == premiumTierEntitlementSpecialization) != null);
		}

		public void Claim(Action callback)
		{
			// The UI is locked before the request. The success path in GetOnClaimAction unlocks
			// it, and the error path uses the unlocking error handler.
			UIMgr.Instance.IsUILocked = true;
			SeasonMessages.ClaimTierRewards(
				id, 
				GetOnClaimAction(callback),
				ErrorPanel.DoStandardErrorUnlockUI
				);
		}

		public NetMsg.CallbackDelegate GetOnClaimAction(Action callback)
		{
			// The UI is unlocked before anything else. With no rewards the callback runs at once.
			// A single loot item is shown in a popup and the callback runs right after ShowReward
			// returns. Several items go to EventRewardsPanel, which receives the callback instead.
			NetMsg.CallbackDelegate onClaimAction = (response) => 
			{
				UIMgr.Instance.IsUILocked = false;
				
				Rewards.EphemeralResponse rewardsResponse = new Rewards.EphemeralResponse();
				response.DeserializeInto(rewardsResponse);
				if (!rewardsResponse.HasRewards())
				{
					callback();
					return;
				}

				if (rewardsResponse.rewards.loot.Count == 1)
				{
					SpecialRewardPopup.Get().ShowReward(rewardsResponse.rewards.loot[0], UnityEngine.Vector3.one * 0.5f, UnityEngine.Vector3.one * 0.5f, 1f);
					callback();
				}
				else
				{
					EventRewardsPanel.Open(rewardsResponse.rewards.loot.ToArray(), callback, true);
				}
			};

			return onClaimAction;
		}

		// Helper subclasses

		public class ExclusiveCrewDescription : JsonSerializable.ISerializable
		{
			public string name;
			public int maxRarity;
			public ImageRef fullBody;

			public virtual void Serialize(IStreamSerializer s)
			{
				s.Serialize("name", ref name);
				s.Serialize("max_rarity", ref maxRarity);
				s.Serialize<ImageRef>("full_body", ref fullBody);
			}
		}
	}


	/// <summary>
	/// A short summary of a season: id, symbol, title and description only, with none of the timing
	/// or tier data.
	/// </summary>
	public class SeasonDescription : JsonSerializable.ISerializable
	{
		public int id;
		public string symbol;
		public string title;
		public string description;
		
		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("title", ref title);
			s.Serialize("description", ref description);
		}
	}
}
