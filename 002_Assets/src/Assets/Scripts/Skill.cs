/// <summary>
/// Six skills plus none, which SkillCheck uses as its default.
/// </summary>
public enum Skill
{
	command_skill,
	science_skill,
	security_skill,
	engineering_skill,
	diplomacy_skill,
	medicine_skill,
	none
}
