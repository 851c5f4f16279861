/// <summary>
/// Three dispute kinds, Faction, Story and Cadet, valued 0 to 2.
/// </summary>
public enum DisputeType
{
	Faction,
	Story,
	Cadet
}
