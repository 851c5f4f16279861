/*
 * A token's id, symbol and faction id, serialized under the keys id, symbol and faction_id.
 */
using static JsonSerializable;

public sealed class Token : ISerializable
{
	public int id;
	public string symbol;
	public int factionId;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("faction_id", ref factionId);
	}
}
