/// <summary>
/// Dispute calls, both POSTs: Accept sends dispute_id, and StartResolution sends dispute_id and
/// mission_id, as ToString() text.
/// </summary>
public static class DisputeMessages
{
	public static void Accept(long disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("dispute/accept", success, error,
			"dispute_id", disputeId.ToString());
	}

	public static void StartResolution(long disputeId, long missionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("dispute/start_resolution", success, error,
			"dispute_id", disputeId.ToString(),
			"mission_id", missionId.ToString());
	}
}
