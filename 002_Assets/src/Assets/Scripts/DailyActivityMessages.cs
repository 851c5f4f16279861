/// <summary>
/// Calls for the daily_activity endpoints. Refresh is a GET with no parameters. Complete and
/// ProgressOneTime POST the activity id as ToString() text under "id". The chroniton ad boost POSTs
/// with no parameters, and every call passes its success and error callbacks straight through.
/// </summary>
public static class DailyActivityMessages
{
	public static void Refresh(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("daily_activity/refresh", success, error);
	}

	public static void Complete(long activityId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("daily_activity/complete", success, error,
			"id", activityId.ToString());
	}

	public static void ProgressOneTime(long activityId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("daily_activity/progress_one_time", success, error,
			"id", activityId.ToString());
	}

	public static void BoostChronitonsWithAd(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("daily_activity/boost_chronitons_with_ad", success, error);
	}
}
