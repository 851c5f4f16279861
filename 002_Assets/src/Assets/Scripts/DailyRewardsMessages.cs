/// <summary>
/// Daily rewards calls: UpdateAll as a GET and ClaimToday as a POST, both without parameters.
/// </summary>
public static class DailyRewardsMessages
{
	public static void UpdateAll(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("daily_rewards/update_all", success, error);
	}

	public static void ClaimToday(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("daily_rewards/claim_today", success, error);
	}
}
