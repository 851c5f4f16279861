/*
 * An activity or achievement received from the server. Serialize fills the fields, calls AfterLoad
 * and raises Changed on updates, but not on the first load. Predicates classify the activity by
 * category and lifetime. Showable and Claimable check it against the account's character. The
 * static factories build client-side entries for monthly cards.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class DailyActivity : NetMsg.RootObject, ISerializable {
	public enum Category {
		conflict,
		ship_battle,
		daily_rewards,
		scan,
		crew_training,
		purchase_packs,
		shuttle_adventure,
		crew_item_equip,
		crew_level_up,
		pvp_battle,
		energy_boost_window,
		cadet_challenge,
		account_registration,
		daily_meta,
		gauntlet_contest,
		fleet_join,
		crew_immortalize,
		captain_level_up,
		gauntlet_rank,
		event_rank,
		event_participation,
		event_vp,
		dilemmas_complete,
		voyages_length_rank,
		complete_voyages,
		name_change,
		faction_reputation,
		/// <summary>
		/// The monthly-card categories have explicit values 100 to 102. IsMonthly tests exactly
		/// these three.
		/// </summary>
		monthly_card_daily_collect = 100,
		monthly_card_daily_renewal = 101,
		purchase_monthly_card = 102,
	};
	public enum Lifetime { 
		daily,
		one_time,
	};

	public event Action Changed;
	public event Action Deleted;

	public long id;
	public ImageRef icon;
	public string description;
	public string name;
	public float goal;
	public float progress;
	public int min_level;
	public int rarity;
	public string status;              
	public Category category;
	public int weight;
	public Lifetime lifetime;
	public string area;
	public Reward[] rewards;

	MonthlyOffer _monthlyOffer;
	public MonthlyOffer MonthlyOffer { get { return _monthlyOffer; } }

	public DailyActivity() {
	}

	public void Serialize(IStreamSerializer s) {
		// An id of 0 before reading marks a fresh object, so its first deserialize does not raise
		// Changed.
		bool first = this.id==0;

		s.Serialize("id", ref id);
		s.Serialize("description", ref description);
		s.Serialize("name", ref name);
		s.Serialize("goal", ref goal);
		s.Serialize("progress", ref progress);
		s.Serialize("status", ref status);
		s.SerializeEnum("category", ref category);
		s.Serialize("weight", ref weight);
		s.SerializeEnum("lifetime", ref lifetime);
		s.Serialize("icon", ref icon);
		s.Serialize("area", ref area);
		s.SerializeArray("rewards", ref rewards);
		s.Serialize("min_level", ref min_level);
		s.Serialize("rarity", ref rarity);

		AfterLoad();

		if(!first ) DispatchEvent(Changed);
	}

	public bool IsRankActivity() {
		// Depends on the enum name suffix: gauntlet_rank, event_rank and voyages_length_rank
		// match. Renaming or adding a category ending in "rank" changes this result.
		return category.ToString().EndsWith("rank");
	}

	public bool IsEnergyBoostWindow{ get{ return this.category == Category.energy_boost_window; } }

	public bool IsAchievement() {
		return lifetime == Lifetime.one_time;
	}

	public bool IsDaily() {
		return lifetime == Lifetime.daily;
	}

	public bool IsDailyMeta() {
		return category == Category.daily_meta;
	}

	public bool IsMonthly
	{
		get
		{
			return this.category == Category.monthly_card_daily_collect || this.category == Category.monthly_card_daily_renewal || this.category == Category.purchase_monthly_card;
		}
	}
	public bool IsDailyReward {
		get {
			return category == Category.daily_rewards;
		}
	}

	public bool HasRewards{ get{ return (this.rewards != null && this.rewards.Length > 0); } }

	public override string GetObjectTypeName() {
		return "daily_activity";
	}

	public bool Showable() {
		Character character = Account.Instance.character;

		if (min_level > character.level) {
			return false;
		}


		switch(this.category)
		{
		case Category.cadet_challenge:
			return character.HasActiveCadetChallenge();
		}
		return true;
	}

	public bool Claimable() {
		Character character = Account.Instance.character;

		if (min_level > character.level) {
			return false;
		}

		switch(this.category) {

		case Category.daily_rewards:
			return character.CanClaimTodaysDailyReward();
		case Category.energy_boost_window:
			return character.energy.InBoostWindow();
		default:
			if (IsRankActivity())
            {
				//A goal of 0 means never completed
                return progress != 0 && progress <= goal && rewards.Length > 0;
            }

			// Once the daily reset timer completes, non-rank activities stop being claimable.
			if (character.nextDailyActivityReset.IsComplete)
            {
				return false;
            }

			// Requires exact float equality between progress and goal.
			return (progress == goal) && rewards.Length > 0;
		}
	}

	public bool AllRewardsClaimed() {
		// A null or empty reward list counts as all rewards claimed.
		return rewards == null || rewards.Length == 0;
	}

	public float NormalizedProgress {
		get {
			if(!IsRankActivity()) {
				// Example: progress 3 with goal 4 gives 0.75. Rank activities are binary instead.
				return Mathf.Clamp01(progress/goal);
			}
			if(HasRewards){
				return Claimable()?1:0;
			}

			return 1;
		}
	}

	public override void AfterDelete() {
		DispatchEvent(Deleted);
		base.AfterDelete();
	}

	void DispatchEvent(Action action) {
		if(action != null) action();
	}

	public void DispatchChanged() {
		DispatchEvent(Changed);
	}

	public static DailyActivity CreateFromMonthlyCard(MonthlyOffer offer, Entitlements.Entitlement mce)
	{
		// Enum.Parse throws unless the entitlement symbol is exactly a Category name.
		Category category = (Category)(Enum.Parse(typeof(Category),mce.symbol));
		ImageRef image = new ImageRef(mce.GetParam("reward_image"));

		int obtain = 1;
		// When "obtain" parses, the entry is a completed currency reward of that amount. On
		// failure TryParse sets obtain to 0, so the pack entry gets goal 0 and progress 1.
		if (Int32.TryParse(mce.GetParam("obtain"), out obtain)) {
			return new DailyActivity() { goal = obtain, progress = obtain, _monthlyOffer = offer, category = category, rewards = new Reward[] { new Reward() { quantity = obtain, type=Reward.Type.currency, rarity = 4, name = CurrencyUtils.ToLocalizedName(Currency.PremiumPurchasable), flavor = CurrencyUtils.ToLocalizedFlavor(Currency.PremiumPurchasable), icon = image } }, rarity = 4 };
		} 
		return new DailyActivity() { goal = obtain, progress = 1, _monthlyOffer = offer, category = category, rewards = new Reward[] { new Reward() { quantity = 1, type = Reward.Type.pack, icon = image } }, rarity = 4 };
	}

	public static DailyActivity CreateUnownedMonthlyCard(MonthlyOffer offer)
	{
		// goal and progress keep their default of 0.
		return new DailyActivity() { _monthlyOffer = offer, category = Category.purchase_monthly_card, rewards = new Reward[] { new Reward() { type = Reward.Type.currency, rarity = 4, name = CurrencyUtils.ToLocalizedName(Currency.PremiumPurchasable), flavor = CurrencyUtils.ToLocalizedFlavor(Currency.PremiumPurchasable), icon = new ImageRef("currency/monthly_deal") } }, rarity = 4 };
	}

}
