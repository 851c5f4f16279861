/*
 * Stops the highlight effect on each of the six skill icons of the panel's info prefab, so no icon
 * is left highlighted from an earlier skill check. The stops happen in a fixed order, and the
 * command ends after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DataVar;

public class StopAllSkillFX : UICommand {
	VoyageDetailsPanel panel;

	public StopAllSkillFX(VoyageDetailsPanel panel) {
		this.panel = panel;
	}

	public IEnumerator Execute() {
			panel.voyageInfoPrefab.comSkill.GetComponent<VoyageSkillCheckEffect> ().StopEffect ();
			panel.voyageInfoPrefab.dipSkill.GetComponent<VoyageSkillCheckEffect> ().StopEffect ();
			panel.voyageInfoPrefab.engSkill.GetComponent<VoyageSkillCheckEffect> ().StopEffect ();
			panel.voyageInfoPrefab.secSkill.GetComponent<VoyageSkillCheckEffect> ().StopEffect ();
			panel.voyageInfoPrefab.medSkill.GetComponent<VoyageSkillCheckEffect> ().StopEffect ();
			panel.voyageInfoPrefab.sciSkill.GetComponent<VoyageSkillCheckEffect> ().StopEffect ();

		yield return null;
	}

}
