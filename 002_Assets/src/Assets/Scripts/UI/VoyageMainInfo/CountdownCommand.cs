/*
 * Shows the panel's countdown slider and drains it as panel.timeLeft falls, running on the panel's
 * coroutine host.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CountdownCommand : UICommand {

	VoyageDetailsPanel panel;

	bool useFirstUse;

	public CountdownCommand(VoyageDetailsPanel panel, bool firstUse = false) {
		this.panel = panel;

		useFirstUse = firstUse;
	}

	public IEnumerator Execute() {
		yield return panel.StartCoroutine (CountDown ());
	}

	public IEnumerator CountDown() {
		panel.countdownSlider.gameObject.SetActive (true);

		float countdownLength = panel.timeLeft;
		// On first use the bar is scaled against the server's per-event length instead of the time
		// left; for example, 15 left of 30 shows 0.5.
		if (useFirstUse) {
			countdownLength = ConfigFromServer.Instance.voyages_seconds_per_narrative_event;
		}

		// Ends only once panel.timeLeft reaches zero or below, and this loop never changes it.
		while(panel.timeLeft > 0) {
			panel.countdownSlider.value = panel.timeLeft / countdownLength;
			yield return null;
		}

		panel.countdownSlider.gameObject.SetActive (false);
	}
}
