/*
 * Holds the narrative events read from "voyage_narrative". LatestRewards joins every event's
 * rewards, in event order, into a new list and skips null lists.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class NarrativeLog : ISerializable
{
	public List<NarrativeEvent> narrativeEvents = new List<NarrativeEvent>();

	public void Serialize(IStreamSerializer s)
	{
		s.SerializeList("voyage_narrative", ref narrativeEvents);
	}

	public List<Reward> LatestRewards()
	{
		var latest = new List<Reward>();
		for (int i = 0; i < narrativeEvents.Count; i++)
		{
			if (narrativeEvents[i].rewards != null)
			{
				latest.AddRange(narrativeEvents[i].rewards);
			}
		}
		return latest;
	}
}
