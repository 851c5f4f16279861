/// <summary>
/// Wraps the gauntlet server calls, reading status and rankings with GET and posting crew entry,
/// opponent-pool refresh, contests, revives and reward claims. Ids are sent as strings and booleans
/// as "true" or "false", except crew entry, which uses the builder form.
/// </summary>
public static class GauntletMessages
{
	// a gauntlet id below zero asks for the player's active gauntlet
	public static void Status(long gauntletId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("gauntlet/status", success, error,
			"gauntlet_id", gauntletId.ToString());
	}

	public static void TopRankings(long gauntletId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("gauntlet/top_rankings", success, error,
			"gauntlet_id", gauntletId.ToString());
	}

	public static void YourRankings(long gauntletId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("gauntlet/your_rankings", success, error,
			"gauntlet_id", gauntletId.ToString());
	}

	public static void EnterCrewContestGauntlet(long gauntletId, int[] crewIds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The builder form sends the gauntlet id as a number and the crew ids as an array
		// parameter.
		NetMsg.Post("gauntlet/enter_crew_contest_gauntlet")
			.OnSuccess(success)
			.OnError(error)
			.Param("gauntlet_id", gauntletId)
			.ArrayParam("crew_ids", crewIds)
			.Send();
	}

	public static void RefreshOpponentPoolAndReviveCrew(long gauntletId, bool pay, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("gauntlet/refresh_opponent_pool_and_revive_crew", success, error,
			"gauntlet_id", gauntletId.ToString(),
			"pay", pay ? "true" : "false");
	}

	/// <summary>
	/// The opponent player's id goes under the name "opponent_id".
	/// </summary>
	public static void ExecuteCrewContest(long gauntletId, long crewId, long opponentPlayerId, long opponentCrewId, bool boost, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("gauntlet/execute_crew_contest", success, error,
			"gauntlet_id", gauntletId.ToString(),
			"crew_id", crewId.ToString(),
			"opponent_id", opponentPlayerId.ToString(),
			"opponent_crew_id", opponentCrewId.ToString(),
			"boost", boost ? "true" : "false");
	}

	public static void ReviveAfterCrewContestLoss(long gauntletId, long crewId, bool saveStreak, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("gauntlet/revive_after_crew_contest_loss", success, error,
			"gauntlet_id", gauntletId.ToString(),
			"crew_id", crewId.ToString(),
			"save_streak", saveStreak ? "true" : "false");
	}

	/// <summary>
	/// No gauntlet id is sent, only the request itself.
	/// </summary>
	public static void ClaimRankRewards(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("gauntlet/claim_rank_rewards", success, error);
	}
}
