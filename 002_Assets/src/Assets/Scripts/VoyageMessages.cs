/// <summary>
/// Sends two voyage requests via NetMsg: a GET describe by voyage symbol, and a POST
/// update_first_leave with the voyage id sent as text.
/// </summary>
public static class VoyageMessages
{
	public static void Describe(string voyageSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("voyage/describe", success, error,
			"voyage_symbol", voyageSymbol);
	}

	public static void UpdateFirstLeave(long voyageId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("voyage/update_first_leave", success, error,
			"voyage_status_id", voyageId.ToString());
	}
}
