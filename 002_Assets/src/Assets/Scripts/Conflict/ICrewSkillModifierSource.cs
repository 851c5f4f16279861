/*
 * Gives the float skill modifier that applies to a given crew member.
 */
namespace Conflict
{
	public interface ICrewSkillModifierSource
	{
		float GetCrewSkillModifier(Crew crew);
	}
}
