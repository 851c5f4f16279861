/*
 * Shows a voyage's six skill totals and marks which of them the voyage ranks primary and
 * secondary. Each displayed value is the core aggregate plus the midpoint of its range, and each
 * skill row's SelectionFeaturedIcon gets two flags from the voyage's ordered skills.
 */
using UnityEngine;
using TMPro;

public class VoyageInfoPrefab : MonoBehaviour
{
    public SkillDisplay[] totalSkills;
    public SkillDisplay dipSkill;
    public SkillDisplay comSkill;
    public SkillDisplay engSkill;
    public SkillDisplay secSkill;
    public SkillDisplay medSkill;
    public SkillDisplay sciSkill;
    public TextMeshProUGUI totalAntimatterBonusTxt;

    public void SetVoyageInfo(Voyage voyage)
    {
        // Core plus the midpoint of the range, e.g. core 1000 with min 200 and max 300 shows 1000
        // + 250 = 1250.
        comSkill.Set(Skill.command_skill, voyage.skillAggregates.commandSkill.core + (voyage.skillAggregates.commandSkill.range_min + voyage.skillAggregates.commandSkill.range_max) / 2);
        dipSkill.   Set(Skill.diplomacy_skill, voyage.skillAggregates.diplomacySkill.core + (voyage.skillAggregates.diplomacySkill.range_min + voyage.skillAggregates.diplomacySkill.range_max) / 2);
        engSkill.   Set(Skill.engineering_skill, voyage.skillAggregates.engineeringSkill.core + (voyage.skillAggregates.engineeringSkill.range_min + voyage.skillAggregates.engineeringSkill.range_max) / 2);
        secSkill.   Set(Skill.security_skill, voyage.skillAggregates.securitySkill.core + (voyage.skillAggregates.securitySkill.range_min + voyage.skillAggregates.securitySkill.range_max) / 2);
        medSkill.   Set(Skill.medicine_skill, voyage.skillAggregates.medicineSkill.core + (voyage.skillAggregates.medicineSkill.range_min + voyage.skillAggregates.medicineSkill.range_max) / 2);
        sciSkill.	Set(Skill.science_skill, voyage.skillAggregates.scienceSkill.core + (voyage.skillAggregates.scienceSkill.range_min + voyage.skillAggregates.scienceSkill.range_max) / 2);
        
		// Every row is given both flags on each call, so highlights from an earlier voyage are
		// overwritten and rows matching neither get false, false.
		Skill primarySkill = voyage.orderSkills.primarySkill;
		Skill secondarySkill = voyage.orderSkills.secondarySkill;
		// Each skill display object must carry a SelectionFeaturedIcon for these lookups to
		// succeed.
		comSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.command_skill, secondarySkill == Skill.command_skill);
		dipSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.diplomacy_skill, secondarySkill == Skill.diplomacy_skill);
		engSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.engineering_skill, secondarySkill == Skill.engineering_skill);
		secSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.security_skill, secondarySkill == Skill.security_skill);
		medSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.medicine_skill, secondarySkill == Skill.medicine_skill);
		sciSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.science_skill, secondarySkill == Skill.science_skill);
	}
}
