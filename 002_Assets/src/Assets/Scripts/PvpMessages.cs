/// <summary>
/// Wraps the PvP requests. Each is sent through NetMsg with the callbacks passed on unchanged and
/// the division id, where there is one, as a decimal string. All are Gets except SetShipSetup,
/// which is a Post. SetShipSetup sends the ship's id, or "0" when no ship is set, with the roster
/// ids joined into one string by IdStringFromRoster.
/// </summary>
public static class PvpMessages
{
	public static void RewardTimer(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("pvp/reward_timer", success, error);
	}

	public static void Opponents(long divisionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("pvp/opponents", success, error,
			"division_id", divisionId.ToString());
	}

	public static void Rewards(long divisionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("pvp/rewards", success, error,
			"division_id", divisionId.ToString());
	}

	public static void PlayerRank(long divisionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("pvp/player_rank", success, error,
			"division_id", divisionId.ToString());
	}

	public static void PvpRankings(long divisionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("pvp/rankings", success, error,
			"division_id", divisionId.ToString());
	}

	public static void YourRankings(long divisionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("pvp/your_rankings", success, error,
			"division_id", divisionId.ToString());
	}

	public static void SetShipSetup(long divisionId, Pvp.InflatedShipSetup setup, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("pvp/set_ship_setup", success, error,
			"division_id", divisionId.ToString(),
			"ship_id", setup.ship != null ? setup.ship.id.ToString() : "0",
			"roster_ids", setup.roster.IdStringFromRoster());
	}
}
