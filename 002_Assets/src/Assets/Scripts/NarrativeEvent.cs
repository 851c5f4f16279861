/*
 * Holds one narrative entry, mapped to snake_case keys, and gives its time as a clock string.
 */
using System.Collections.Generic;
using System.Globalization;
using static JsonSerializable;

public class NarrativeEvent : ISerializable
{
	public int index;
	public string text;
	public string encounterType;
	public int eventTime;
	public string[] crew = new string[0];
	public SkillCheck skillCheck;
	public List<Reward> rewards = new List<Reward>();

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("index", ref index);
		s.Serialize("text", ref text);
		s.Serialize("encounter_type", ref encounterType);
		s.Serialize("event_time", ref eventTime);
		s.SerializeArray("crew", ref crew);
		s.Serialize("skill_check", ref skillCheck);
		s.SerializeList("rewards", ref rewards);
	}

	// the voyage clock: hours and minutes since the voyage left
	public string EventTime()
	{
		// eventTime counts seconds: 7530 makes 125 minutes, shown as "2:05". Hours don't wrap, and
		// the invariant culture keeps the output the same in every locale.
		int minutes = eventTime / 60;
		return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes / 60, minutes % 60);
	}
}
