/// <summary>
/// Wraps the server's crew requests. Each method sends one NetMsg request to a fixed crew path and
/// hands the caller's success and error callbacks to NetMsg. Ids go as decimal strings, and
/// SellMany sends its ids through NetMsg.ArrayParam. Only BorrowableCrew uses Get; every other call
/// is a Post.
/// </summary>
public static class CrewMessages
{
	public static void SetFavorite(long crewId, bool favorite, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/set_favorite", success, error,
			"id", crewId.ToString(),
			"favorite", favorite ? "true" : "false");
	}

	public static void RankUp(long crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/rank_up", success, error,
			"id", crewId.ToString());
	}

	public static void Sell(long crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/sell", success, error,
			"id", crewId.ToString());
	}

	public static void SellMany(int[] crewIds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/sell_many", success, error,
			NetMsg.ArrayParam("ids", crewIds));
	}

	public static void BuyBack(long crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/buy_back", success, error,
			"id", crewId.ToString());
	}

	public static void PurchaseCrewLimitIncrease(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/purchase_crew_limit_increase", success, error);
	}

	public static void Fuse(long crewId, long otherCrewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/fuse", success, error,
			"id", crewId.ToString(),
			"other_id", otherCrewId.ToString());
	}

	public static void FuseWithHonorableCitations(long crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/fuse_with_honorable_citations", success, error,
			"id", crewId.ToString());
	}

	public static void Share(long crewId, long shareId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("crew/share", success, error,
			"id", crewId.ToString(),
			"share_id", shareId.ToString());
	}

	public static void BorrowableCrew(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("crew/borrowable_crew", success, error);
	}
}
