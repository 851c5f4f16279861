/*
 * Reads the server's schematic list from the JSON array under the schematics key.
 */
using static JsonSerializable;

public class ShipSchematicsResponse : ISerializable
{
	public ShipSchematicInfo[] schematics;

	public virtual void Serialize(IStreamSerializer s)
	{
		s.SerializeArray("schematics", ref schematics);
	}
}
