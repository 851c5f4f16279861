/*
 * Plays the highlight effect on the skill icon that matches a skill check. It then waits 2 seconds
 * so the effect is seen before the next command runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DataVar;

public class SkillCheckSFX : UICommand {
	VoyageDetailsPanel panel;
	SkillCheck skillCheck;

	public SkillCheckSFX(VoyageDetailsPanel panel, SkillCheck skillCheck) {
		this.panel = panel;
		this.skillCheck = skillCheck;
	}

	public IEnumerator Execute() {
		VoyageSkillCheckEffect _effect = null;

		// Each of the six skills maps to its own icon on the info prefab; any other value leaves
		// _effect null.
		switch (skillCheck.skill) {
		case Skill.command_skill:
			_effect = panel.voyageInfoPrefab.comSkill.GetComponent<VoyageSkillCheckEffect> ();
			break;

		case Skill.diplomacy_skill:
			_effect = panel.voyageInfoPrefab.dipSkill.GetComponent<VoyageSkillCheckEffect> ();
			break;

		case Skill.engineering_skill:
			_effect = panel.voyageInfoPrefab.engSkill.GetComponent<VoyageSkillCheckEffect> ();
			break;

		case Skill.security_skill:
			_effect = panel.voyageInfoPrefab.secSkill.GetComponent<VoyageSkillCheckEffect> ();
			break;

		case Skill.medicine_skill:
			_effect = panel.voyageInfoPrefab.medSkill.GetComponent<VoyageSkillCheckEffect> ();
			break;

		case Skill.science_skill:
			_effect = panel.voyageInfoPrefab.sciSkill.GetComponent<VoyageSkillCheckEffect> ();
			break;
		}

		// With no matching effect nothing plays, but the 2-second wait still happens.
		if (_effect != null) {
			_effect.DoEffect ();
		}

		yield return new WaitForSeconds (2f);
	}

}
