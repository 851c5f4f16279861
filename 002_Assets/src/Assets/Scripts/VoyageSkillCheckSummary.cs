/*
 * Tallies skill checks: how many were made and how many passed.
 */
using static JsonSerializable;

public class VoyageSkillCheckSummary : ISerializable
{
	public int count;
	public int passed;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("count", ref count);
		s.Serialize("passed", ref passed);
	}
}
