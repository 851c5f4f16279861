/// <summary>
/// Sends gather requests keyed by instance, phase and pool: Refresh reads them with a GET, and
/// Complete posts them along with an adventure id. Each value is sent as a string, and replies go
/// to the given callbacks.
/// </summary>
public static class GatherMessages
{
	public static void Refresh(long instanceId, int phase, long poolId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("gather/refresh", success, error,
			"instance_id", instanceId.ToString(),
			"phase", phase.ToString(),
			"pool_id", poolId.ToString());
	}

	public static void Complete(long instanceId, int phase, long poolId, long adventureId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("gather/complete", success, error,
			"instance_id", instanceId.ToString(),
			"phase", phase.ToString(),
			"pool_id", poolId.ToString(),
			"adventure_id", adventureId.ToString());
	}
}
