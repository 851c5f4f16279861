/*
 * A single integer field, crew_id, mapped to the key of the same name.
 */
using static JsonSerializable;

public sealed class EphemeralCrossFuseResponse : ISerializable
{
	public int crew_id;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("crew_id", ref crew_id);
	}
}
