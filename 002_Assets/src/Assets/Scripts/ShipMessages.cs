/// <summary>
/// Two POST wrappers for ship endpoints that pass along the caller's success and error callbacks.
/// Numeric ids are sent as strings, and ShipForEvent passes the difficulty text unchanged.
/// </summary>
public static class ShipMessages
{
	public static void Switch(long shipId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship/switch", success, error,
			"ship_id", shipId.ToString());
	}

	public static void ShipForEvent(long shipId, long instanceId, int phase, string difficulty, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship/ship_for_event", success, error,
			"ship_id", shipId.ToString(),
			"instance_id", instanceId.ToString(),
			"phase", phase.ToString(),
			"difficulty", difficulty);
	}
}
