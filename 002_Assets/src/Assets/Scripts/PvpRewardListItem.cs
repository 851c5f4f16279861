/*
 * Fills one row of the PvP reward list for a tier. The row shows its "Top N%" title, the rank or
 * rank range it covers, up to rewardItems.Length reward icons and a tap target for the first
 * reward, plus a marker when the tier holds the player's rank.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// the rewards of one PvP reward tier: the top percentage it covers, the ranks that makes, and the rewards
public class PvpRewardListItem : MonoBehaviour
{
	public TextMeshProUGUI rankedTitle;
	public TextMeshProUGUI rankedSubTitle;
	public Button rewardBg;
	public ItemDisplay[] rewardItems;
	public GameObject currentRankObj;

	public void Set(Pvp.RewardTier tier, int size, bool isCurrentRank, int firstRank)
	{
		int lastRank = tier.PredictedRank(size);
		rankedTitle.text = string.Format("Top {0}%", tier.percentage);
		rankedTitle.color = isCurrentRank ? UIConfig.UIColor.HighlightYellow : UIConfig.UIColor.White;
		// lastRank is the tier's predicted cutoff for this board size: firstRank 11 with lastRank
		// 20 gives the range 11 to 20. When the cutoff does not pass firstRank, only the larger of
		// the two is shown.
		if (lastRank > firstRank)
		{
			rankedSubTitle.text = LanguageManager.Get("GameEventRankRewardRange", firstRank, lastRank);
		}
		else
		{
			rankedSubTitle.text = LanguageManager.Get("GameEventRankRewardSingular", Mathf.Max(firstRank, lastRank));
		}

		for (int i = 0; i < rewardItems.Length; i++)
		{
			// Slots beyond the reward count are hidden, and rewards beyond the slot count are not
			// shown.
			bool shown = tier.rewards != null && i < tier.rewards.Length;
			rewardItems[i].gameObject.SetActive(shown);
			if (shown)
			{
				rewardItems[i].Set(tier.rewards[i]);
			}
		}

		rewardBg.onClick.RemoveAllListeners();
		bool hasReward = tier.rewards != null && tier.rewards.Length > 0;
		rewardBg.interactable = hasReward;
		if (hasReward)
		{
			Reward reward = tier.rewards[0];
			rewardBg.onClick.AddListener(() => ItemInfoPopup.ShowReward(reward));
		}

		currentRankObj.SetActive(isCurrentRank);
	}
}
