/// <summary>
/// Wrappers for ship schematics: List fetches by GET, and GainShip posts one schematic id as a
/// string.
/// </summary>
public static class ShipSchematicMessages
{
	public static void List(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("ship_schematic/list", success, error);
	}

	public static void GainShip(long schematicId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship_schematic/gain_ship", success, error,
			"schematic_id", schematicId.ToString());
	}
}
