/*
 * Option button that can show a dispute faction badge: Reset hides the badge, and
 * ShowDisputePoints fills it from the first dispute-type reward in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class NarrativeOptionButton : UICompoundIconWebspriteButton {
    public DisputeFactionItem disputeFactionItem;

    [HideInInspector] public bool showingParaphrase = false;

    public void Reset() {
        showingParaphrase = false;
        disputeFactionItem.gameObject.SetActive(false);
    }

    public void ShowDisputePoints(Dispute dispute, List<Reward> rewards) {
        for (int i = 0; i < rewards.Count; i++) {
            // Only the first dispute reward is shown; with none, the badge keeps its current
            // state, so Reset is what hides it.
            if (rewards[i].type == Reward.Type.dispute) {
                disputeFactionItem.gameObject.SetActive(true);
                disputeFactionItem.Set(dispute, dispute.GetFactionDataByName(rewards[i].name), rewards[i].quantity, true);
                break;
            }
        }
    }
}
