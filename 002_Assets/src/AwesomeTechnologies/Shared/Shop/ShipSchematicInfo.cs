/*
 * Pairs a schematic's id, icon and cost with a nested ShipInfo, each mapped to a JSON key.
 */
using static JsonSerializable;


public class ShipSchematicInfo : ISerializable
{
	public int id;
	public ImageRef icon;
	public int cost;
	public ShipInfo ship;
	
	public virtual void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("icon", ref icon);
		s.Serialize("cost", ref cost);
		s.Serialize("ship", ref ship);
	}
}
