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
        comSkill.Set(Skill.command_skill, voyage.skillAgggregates.commandSkill.core + (voyage.skillAgggregates.commandSkill.range_min + voyage.skillAgggregates.commandSkill.range_max) / 2);
        dipSkill.   Set(Skill.diplomacy_skill, voyage.skillAgggregates.diplomacySkill.core + (voyage.skillAgggregates.diplomacySkill.range_min + voyage.skillAgggregates.diplomacySkill.range_max) / 2);
        engSkill.   Set(Skill.engineering_skill, voyage.skillAgggregates.engineeringSkill.core + (voyage.skillAgggregates.engineeringSkill.range_min + voyage.skillAgggregates.engineeringSkill.range_max) / 2);
        secSkill.   Set(Skill.security_skill, voyage.skillAgggregates.securitySkill.core + (voyage.skillAgggregates.securitySkill.range_min + voyage.skillAgggregates.securitySkill.range_max) / 2);
        medSkill.   Set(Skill.medicine_skill, voyage.skillAgggregates.medicineSkill.core + (voyage.skillAgggregates.medicineSkill.range_min + voyage.skillAgggregates.medicineSkill.range_max) / 2);
        sciSkill.	Set(Skill.science_skill, voyage.skillAgggregates.scienceSkill.core + (voyage.skillAgggregates.scienceSkill.range_min + voyage.skillAgggregates.scienceSkill.range_max) / 2);
        
		Skill primarySkill = voyage.orderSkills.primarySkill;
		Skill secondarySkill = voyage.orderSkills.secondarySkill;
		comSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.command_skill, secondarySkill == Skill.command_skill);
		dipSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.diplomacy_skill, secondarySkill == Skill.diplomacy_skill);
		engSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.engineering_skill, secondarySkill == Skill.engineering_skill);
		secSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.security_skill, secondarySkill == Skill.security_skill);
		medSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.medicine_skill, secondarySkill == Skill.medicine_skill);
		sciSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.science_skill, secondarySkill == Skill.science_skill);
	}
}
