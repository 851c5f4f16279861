/*
 * Holds one quest mastery level's energy cost, lock state, rewards, progress and jackpots as read
 * by the stream serializer, and derives discounted costs from the local character and a combined
 * reward list.
 */
using static JsonSerializable;
using System;
using System.Collections.Generic;

public class QuestMastery : ISerializable
{
	// the common stuff
	public int id;
	public int energy_cost;
	public bool locked;
	public Reward[] rewards;
	public Timeline.Completion progress;
	public List<Jackpot> jackpots;

	public virtual void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("energy_cost", ref energy_cost);
		s.Serialize("locked", ref locked);
		s.SerializeArray("rewards", ref rewards);
		s.Serialize("progress", ref progress);
		s.SerializeList("jackpots", ref jackpots);
	}

	public int EnergyCostWithDiscount
	{
		get
		{
			// The character supplies the discount for this base cost; a cost of 10 with a discount
			// of 3 gives 7.
			var discount = Account.Instance.character.DiscountForEnergyCost(energy_cost);
			return energy_cost - discount;
		}
	}

	public int EnergyCostWithoutDiscount
	{
		get
		{
			return energy_cost;
		}
	}

	public int EnergyCostDiscount
	{
		get
		{
			return Account.Instance.character.DiscountForEnergyCost(energy_cost);
		}
	}

	/// <summary>
	/// Jackpot rewards come first, then the regular ones: 2 jackpots and 3 rewards give a 5-element
	/// array. With no jackpot list, the regular array itself is returned.
	/// </summary>
	public Reward[] AllRewards
	{
		get
		{
			if (jackpots == null)
				return this.rewards;
			
			var rewards = new Reward[jackpots.Count + this.rewards.Length];
			for (int i = 0; i < jackpots.Count; ++i)
				rewards[i] = jackpots[i].reward;
			this.rewards.CopyTo(rewards, jackpots.Count);
			return rewards;
		}
	}
	
	/// <summary>
	/// Only the first jackpot with a matching id counts; an unknown id or no jackpot list gives
	/// false.
	/// </summary>
	public bool UnclaimedJackpot(int nodeId)
	{
		if (jackpots == null)
			return false;
		for (int i = 0; i < jackpots.Count; ++i)
		{
			if (nodeId == jackpots[i].id)
				return !jackpots[i].claimed;
		}
		return false;
	}
		
	public class Jackpot : ISerializable
	{
		public int id;
		public bool claimed;
		public Reward reward;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("claimed", ref claimed);
			// The reward arrives as a list and only its first element is kept; the kept reward is
			// then flagged as a jackpot and given this jackpot's claimed state.
			List<Reward> rewards = null;
			if (s.SerializeList("reward", ref rewards) && rewards.Count > 0)
				reward = rewards[0];
			if (reward != null) {
				reward.jackpot = true;
				reward.claimed = claimed;
			}
		}
	}
}
