/// <summary>
/// Wrappers for the dabo endpoints: View sends a GET with force_refresh and Spin sends a POST with
/// with_ad, each flag as "true" or "false".
/// </summary>
public static class DaboMessages
{
	public static void View(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error, bool forceRefresh = false)
	{
		NetMsg.Get("dabo/view", success, error,
			"force_refresh", forceRefresh ? "true" : "false");
	}

	public static void Spin(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error, bool withAd = false)
	{
		NetMsg.Post("dabo/spin", success, error,
			"with_ad", withAd ? "true" : "false");
	}
}
