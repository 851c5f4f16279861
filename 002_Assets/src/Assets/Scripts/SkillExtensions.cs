/// <summary>
/// Lets a Skill value call SkillUtil.ToLocalizedName as an extension method.
/// </summary>
public static class SkillExtensions
{
	public static string ToLocalizedName(this Skill skill)
	{
		return SkillUtil.ToLocalizedName(skill);
	}
}
