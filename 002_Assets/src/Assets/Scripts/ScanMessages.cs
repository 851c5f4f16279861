/// <summary>
/// Posts a scan request for a dispute id to one of three scan endpoints, plain, premium or
/// ad-backed, and passes the callbacks to NetMsg unchanged.
/// </summary>
public static class ScanMessages
{
	public static void DoScan(long disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("scan/do_scan", success, error,
			"dispute_id", disputeId.ToString());
	}

	public static void DoPremiumScan(long disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("scan/do_premium_scan", success, error,
			"dispute_id", disputeId.ToString());
	}

	public static void DoScanWithAd(long disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("scan/do_scan_with_ad", success, error,
			"dispute_id", disputeId.ToString());
	}
}
