using static JsonSerializable;

public class VoyageCrewSlot : ISerializable
{
	public string symbol;
	public string name;
	public Skill skill = Skill.none;
	public string trait;
	public Crew crew;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.SerializeEnum("skill", ref skill);
		s.Serialize("trait", ref trait);
		if (s.isSaving)
		{
			s.Serialize("crew", ref crew);
			return;
		}
		// the slot holds a copy of the crew as it left on the voyage
		UnownedCrew snapshot = crew as UnownedCrew;
		// Loading replaces crew only when Serialize returns true; otherwise the earlier crew
		// stays.
		if (s.Serialize("crew", ref snapshot))
		{
			crew = snapshot;
		}
	}
}
