/*
 * Refreshes the reward list with every reward of the active voyage. It then pops up the newest
 * rewards one at a time, starting each when the previous popup's animations complete, and ends
 * once all have been shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpdateRewardsCommand : UICommand {
	VoyageDetailsPanel panel;

	List<Reward> latestRewards;

	private bool popupsRunning;
	private Action showNextReward;

	public UpdateRewardsCommand(VoyageDetailsPanel panel, List<Reward> latestRewards) {
		this.panel = panel;
		this.latestRewards = latestRewards;
	}

	public IEnumerator Execute() {
		Reward[] allRewards = VoyageService.Instance.FindActive().Rewards().ToArray();

		panel.rewardScrollView.Set(allRewards, true);

		var rewardPopup = SpecialRewardPopup.Get();
		showNextReward = () => {
			ShowReward (latestRewards);
		};
		// Each finished popup triggers the next one; ShowReward removes this handler once the list
		// is empty.
		rewardPopup.PopupAnimationsComplete += showNextReward;

		// Giving rewards
		popupsRunning = true;
		ShowReward (latestRewards);

		// let's wait until the rewards are finished
		while(popupsRunning) {
			yield return null;
		}
	}

	/// <summary>
	/// Consumes the given list from the front, so the caller's list ends up empty. Zero-quantity
	/// rewards are dropped at once and the next is tried; for example, [qty 0, qty 2 rarity 3]
	/// skips the first and shows the second as a jackpot.
	/// </summary>
	private void ShowReward(List<Reward> rewards) {
		var rewardPopup = SpecialRewardPopup.Get();
		if (rewards.Count > 0) {
			Reward r = rewards [0];
			if (r.quantity > 0) {
				bool jackpot = r.rarity >= 3;
				rewardPopup.ShowReward (r, new Vector3 (0.5f, 0.5f, 0.5f), panel.transform.position, 1f, "JackpotReward", jackpot);
			}
			rewards.RemoveAt (0);
			if (r.quantity <= 0) {
				ShowReward (rewards);
			}
		} else {
			rewardPopup.PopupAnimationsComplete -= showNextReward;
			popupsRunning = false;
			return;
		}
	}

}
