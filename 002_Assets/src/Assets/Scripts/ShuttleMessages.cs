/*
 * Static wrappers for the shuttle endpoints, each sending one request with the given success and
 * error callbacks. Start uses the request builder for its crew id array and optional item. The
 * others use the short form with string values, and RentalCost and ValidateAllowedShuttle are GET
 * requests.
 */
using System.Collections.Generic;

public static class ShuttleMessages
{
	public static void Start(long shuttleId, List<Crew> crew, long itemId, string displayedPercentSuccess, bool rental, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// Crew slots map to ids in order, and an empty slot is sent as 0 to keep positions. For
		// example, [crew with id 5, empty, crew with id 9] sends [5, 0, 9].
		var crewIds = new List<long>();
		for (int i = 0; i < crew.Count; i++)
		{
			crewIds.Add(crew[i] != null ? crew[i].id : 0);
		}
		// A null percent text is sent as an empty string, and the rental flag as the text true or
		// false.
		NetMsg.Builder builder = NetMsg.Post("shuttle/start")
			.OnSuccess(success)
			.OnError(error)
			.Param("shuttle_id", shuttleId)
			.ArrayParam("crew_ids", crewIds)
			.Param("displayed_percent_success", displayedPercentSuccess ?? string.Empty)
			.Param("rental", rental ? "true" : "false");
		// item_id is left out unless the id is positive.
		if (itemId > 0)
		{
			builder.Param("item_id", itemId);
		}
		builder.Send();
	}

	public static void Complete(long shuttleId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("shuttle/complete", success, error,
			"shuttle_id", shuttleId.ToString());
	}

	public static void Speedup(long shuttleId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("shuttle/speedup", success, error,
			"shuttle_id", shuttleId.ToString());
	}

	public static void SpeedupWithAd(long shuttleId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("shuttle/speedup_with_ad", success, error,
			"shuttle_id", shuttleId.ToString());
	}

	public static void RentalCost(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("shuttle/rental_cost", success, error);
	}

	public static void ValidateAllowedShuttle(int rentalsInProgress, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("shuttle/validate_allowed_shuttle", success, error,
			"rentals_in_progress", rentalsInProgress.ToString());
	}

	public static void PurchaseShuttleBay(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("shuttle/purchase_shuttle_bay", success, error);
	}

	public static void RedeemToken(long itemId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("shuttle/redeem_token", success, error,
			"id", itemId.ToString());
	}
}
