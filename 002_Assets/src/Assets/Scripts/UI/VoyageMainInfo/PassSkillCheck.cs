/*
 * Shows the hazard-passed group at full opacity and holds it for 2 seconds. It then starts a
 * 3-second fade and ends without waiting for the fade to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DataVar;

public class PassSkillCheck : UICommand {
	VoyageDetailsPanel panel;

	public PassSkillCheck(VoyageDetailsPanel panel) {
		this.panel = panel;
	}

	public IEnumerator Execute() {
		panel.hazardPassedGrp.alpha = 1;

		yield return new WaitForSeconds (2f);
		
		panel.hazardPassedGrp.DOFade (0, 3);

		yield return null;
	}

}
