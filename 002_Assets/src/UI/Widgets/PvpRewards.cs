/*
 * Lists a division's reward tiers for the month chosen by monthOffset, acting as its own
 * virtual-list source and centring on the tier that holds the character's rank. When tiers for
 * that offset are not yet available, Open waits for the division's RewardsChanged event to rebuild
 * the list.
 */
using Pvp;
using VirtualList;
using UnityEngine;
using UnityEngine.UI;

public class PvpRewards : MonoBehaviour, IListSource
{
    [Header("Rewards")]
    public GameObject rewardsPage;
    public AbstractVirtualList rewardsListRoot;

    public Division _division;
	private GameObject[] _scheduleItems;
	public int monthOffset;


	public void Open(Division division)
	{
		RemoveListeners();

		_division = division;
		PopulateRewardTiers();

		if (_division.RewardTiersWithMonthOffset(monthOffset) == null)
		{
			_division.RewardsChanged += PopulateRewardTiers;
		}
	}

	public void Clear()
	{
		RemoveListeners();
		_division = null;
		if (rewardsListRoot != null)
		{
			rewardsListRoot.Clear();
		}
	}

	private void RemoveListeners()
	{
		if (_division != null)
		{
			_division.RewardsChanged -= PopulateRewardTiers;
		}
	}

	private void PopulateRewardTiers()
	{
		var rewardTiers = _division.RewardTiersWithMonthOffset(monthOffset);

		if (rewardTiers != null)
		{
			rewardsListRoot.SetSourceAndCenterOn(this, FindCurrentRewardIndex());
		}
		else
		{
			rewardsListRoot.SetSource(null);
		}

	}

	private int FindCurrentRewardIndex()
	{
		// Returns the first tier whose predicted rank is at least the character's rank: with
		// predictions 5, 10, 20 and rank 7, it returns index 1. Falls back to 0.
		var size = _division.SizeForRewardCalculation();
		var rank = _division.rank;
		var rewardTiers = _division.RewardTiersWithMonthOffset(monthOffset);

		for (var i = 0; i < rewardTiers.Length; i++)
		{
			if (rank <= rewardTiers[i].PredictedRank(size))
			{
				return i;
			}
		}
		return 0;
	}

	public int Count
	{
		get
		{
			return _division.RewardTiersWithMonthOffset(monthOffset) != null ? _division.RewardTiersWithMonthOffset(monthOffset).Length : 0;
		}
	}

	public void SetItem(GameObject view, int index)
	{
		var pvpListItem = view.GetComponent<PvpRewardListItem>();
		var rewardTier = _division.RewardTiersWithMonthOffset(monthOffset)[index];
		var size = _division.SizeForRewardCalculation();
		// Each tier covers the ranks after the previous tier's prediction: for index 1 with a
		// previous prediction of 5, the row starts at 6.
		var lastRank = index > 0 ? _division.RewardTiersWithMonthOffset(monthOffset)[index-1].PredictedRank(size) : 0;

		bool isCurrentRank = false;
		// Only the current month highlights the character's tier.
		if (monthOffset == 0)
		{
			isCurrentRank = (_division.rank > lastRank) && !(_division.rank > rewardTier.PredictedRank(size));
		}
		pvpListItem.Set(rewardTier, size, isCurrentRank, lastRank + 1);
	}
}
