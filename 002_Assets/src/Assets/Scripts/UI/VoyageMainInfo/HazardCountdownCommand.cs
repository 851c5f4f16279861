/*
 * Runs a hazard countdown of a given length on the panel's slider and hides the slider when the
 * time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HazardCountdownCommand : UICommand {

	VoyageDetailsPanel panel;

	float time;

	public HazardCountdownCommand(VoyageDetailsPanel panel, float time) {
		this.panel = panel;
		this.time = time;
	}

	public IEnumerator Execute() {
		yield return panel.StartCoroutine (CountDown ());
	}

	public IEnumerator CountDown() {
		panel.countdownSlider.gameObject.SetActive (true);

		float countdownLength = time;
		// Seeds panel.timeLeft so the bar starts full; with time 10, 2.5 left shows 0.25.
		panel.timeLeft = time;

		// Exits only when panel.timeLeft reaches zero or below.
		while(panel.timeLeft > 0) {
			panel.countdownSlider.value = panel.timeLeft / countdownLength;
			yield return null;
		}

		panel.countdownSlider.gameObject.SetActive (false);
	}
}
