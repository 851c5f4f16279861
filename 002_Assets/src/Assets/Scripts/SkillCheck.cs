/*
 * One skill and a passed flag, serialized under the keys skill and passed.
 */
using static JsonSerializable;

public class SkillCheck : ISerializable
{
	public Skill skill = Skill.none;
	public bool passed;

	public void Serialize(IStreamSerializer s)
	{
		s.SerializeEnum("skill", ref skill);
		s.Serialize("passed", ref passed);
	}
}
