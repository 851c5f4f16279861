/*
 * Holds a voyage summary: its rewards and skill check tallies keyed by string, as
 * VoyageService.Summary reads them.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class VoyageSummary : ISerializable
{
	public Rewards rewards = new Rewards();
	public Dictionary<string, VoyageSkillCheckSummary> skillChecks = new Dictionary<string, VoyageSkillCheckSummary>();

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("rewards", ref rewards);
		s.SerializeDictionary("skill_checks", ref skillChecks);
	}
}
