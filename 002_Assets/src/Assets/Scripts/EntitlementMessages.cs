/// <summary>
/// Sends a GET to entitlement/refresh with null success and error callbacks.
/// </summary>
public static class EntitlementMessages
{
	public static void RefreshEntitlements()
	{
		NetMsg.Get("entitlement/refresh", null, null);
	}
}
