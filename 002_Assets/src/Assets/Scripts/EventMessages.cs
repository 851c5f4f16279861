/// <summary>
/// Request helpers for the event endpoints; every helper except RefreshAll sends instance_id.
/// Refresh, current phase, victory points and the two leaderboards are GETs, and the leaderboards
/// also send max and type. Reward claims, resolution prep, and the expedition and skirmish actions
/// are POSTs. The phase actions share PostForPhase, which adds instance_id and phase, and
/// SkirmishDifficulty also adds difficulty. Numbers go out as ToString() text. Only RefreshAll
/// defaults its error callback to null.
/// </summary>
public static class EventMessages
{
	public static void RefreshAll(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error = null)
	{
		NetMsg.Get("event/refresh", success, error);
	}

	public static void RefreshCurrentPhase(long instanceId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("event/refresh_current_phase", success, error,
			"instance_id", instanceId.ToString());
	}

	public static void RefreshVictoryPoints(long instanceId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("event/refresh_victory_points", success, error,
			"instance_id", instanceId.ToString());
	}

	public static void Leaderboard(long instanceId, int max, string type, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("event/leaderboard", success, error,
			"instance_id", instanceId.ToString(),
			"max", max.ToString(),
			"type", type);
	}

	public static void SquadronLeaderboard(long instanceId, int max, string type, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("event/squadron_leaderboard", success, error,
			"instance_id", instanceId.ToString(),
			"max", max.ToString(),
			"type", type);
	}

	public static void ClaimThresholdRewards(long instanceId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("event/claim_threshold_rewards", success, error,
			"instance_id", instanceId.ToString());
	}

	public static void ClaimRankRewards(long instanceId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("event/claim_rank_rewards", success, error,
			"instance_id", instanceId.ToString());
	}

	public static void PrepareForResolution(long instanceId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("event/prepare_for_resolution", success, error,
			"instance_id", instanceId.ToString());
	}

	public static void StartExpedition(long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPhase("event/start_expedition", instanceId, phase, success, error);
	}

	public static void SpeedupExpeditionAttempt(long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPhase("event/speedup_expedition_attempt", instanceId, phase, success, error);
	}

	public static void SkirmishDifficulty(long instanceId, int phase, string difficulty, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("event/skirmish_difficulty", success, error,
			"instance_id", instanceId.ToString(),
			"phase", phase.ToString(),
			"difficulty", difficulty);
	}

	public static void SkirmishClaimLoot(long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPhase("event/skirmish_claim_loot", instanceId, phase, success, error);
	}

	public static void SkirmishRerollLoot(long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPhase("event/skirmish_reroll_loot", instanceId, phase, success, error);
	}

	public static void SkirmishHullRepair(long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPhase("event/skirmish_hull_repair", instanceId, phase, success, error);
	}

	public static void ResetSkirmishProgression(long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPhase("event/reset_skirmish_progression", instanceId, phase, success, error);
	}

	private static void PostForPhase(string url, long instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post(url, success, error,
			"instance_id", instanceId.ToString(),
			"phase", phase.ToString());
	}
}
