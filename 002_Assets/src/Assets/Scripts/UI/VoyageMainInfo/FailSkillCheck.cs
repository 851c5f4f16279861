/*
 * Plays the failed-check feedback: a damage particle spawned at the ship's position, plus a
 * 3-second shake of strength 30.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DataVar;

public class FailSkillCheck : UICommand {
	VoyageDetailsPanel panel;

	public FailSkillCheck(VoyageDetailsPanel panel) {
		this.panel = panel;
	}

	public IEnumerator Execute() {
		UnityEngine.Object.Instantiate (panel.voyageDamageParticle, panel.shipSprite.transform.position, Quaternion.identity);

		panel.shipShaker.DOShakePosition (3, 30);
		// Returns after 1.5 seconds, so the shake keeps running into the next command.
		yield return new WaitForSeconds (1.5f);
	}

}
