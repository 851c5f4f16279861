/*
 * For each skill, counts the chosen crew whose card's crew has it and writes that count into the
 * text at the same index.
 */
using TMPro;
using UnityEngine;

// how many of the chosen gauntlet crew have each skill
public class GauntletSkillCount : MonoBehaviour
{
	public Skill[] skills = { Skill.command_skill, Skill.diplomacy_skill, Skill.engineering_skill, Skill.security_skill, Skill.science_skill, Skill.medicine_skill };
	public TextMeshProUGUI[] countTxts;

	public void SetCrew(GauntletCrewPrefab[] crew)
	{
		// Only as many pairs as the shorter array are filled, and the rest keep their old text.
		for (int i = 0; i < skills.Length && i < countTxts.Length; i++)
		{
			int count = 0;
			for (int j = 0; j < crew.Length; j++)
			{
				// A null slot or card counts as a member without the skill.
				Crew member = crew[j] != null && crew[j].crewCard != null ? crew[j].crewCard.crew : null;
				if (member != null && member.HasSkill(skills[i]))
				{
					count++;
				}
			}
			countTxts[i].text = count.ToString();
		}
	}
}
