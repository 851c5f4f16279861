// Fleets and squadrons (a squadron is a fleet inside a fleet) share these calls; a guild id names either.
public static class FleetMessages
{
	/// <summary>
	/// Reads the player's own fleet state with no ids. This is the only call in the class whose
	/// error callback may be left out; it defaults to null.
	/// </summary>
	public static void RefreshFleet(NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback = null)
	{
		NetMsg.Get("fleet/refresh", okCallback, errorCallback);
	}

	/// <summary>
	/// Every number in this class is sent through ToString as a decimal string under its key, for
	/// example a guild id of 4021 goes as "4021". Reads use Get and changes use Post.
	/// </summary>
	public static void GetFleetDetails(long guildId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/details", okCallback, errorCallback,
			"guild_id", guildId.ToString());
	}

	/// <summary>
	/// Asks for a fleet and one of its squadrons in a single request, each named by its own id.
	/// </summary>
	public static void GetFleetAndSquadDetails(long fleetId, long squadId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/details_with_squad", okCallback, errorCallback,
			"fleet_id", fleetId.ToString(),
			"squad_id", squadId.ToString());
	}

	/// <summary>
	/// Lists the members of one rank, perPage at most. Unlike GetSquads and the searches, this call
	/// sends no page number.
	/// </summary>
	public static void GetFleetMembersWithRank(long guildId, int rank, int perPage, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/members_with_rank", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"rank", rank.ToString(),
			"per_page", perPage.ToString());
	}

	public static void GetCompleteMemberInfo(long guildId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/complete_member_info", okCallback, errorCallback,
			"guild_id", guildId.ToString());
	}

	/// <summary>
	/// page and per_page are sent exactly as given, with no check for zero or negative values.
	/// </summary>
	public static void GetSquads(long fleetId, int page, int perPage, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/squads", okCallback, errorCallback,
			"fleet_id", fleetId.ToString(),
			"page", page.ToString(),
			"per_page", perPage.ToString());
	}

	/// <summary>
	/// Uses the same paging keys as GetSquads, for the fleet named by fleetId.
	/// </summary>
	public static void GetSquadEligibleMembers(long fleetId, int page, int perPage, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/squad_eligible_members", okCallback, errorCallback,
			"fleet_id", fleetId.ToString(),
			"page", page.ToString(),
			"per_page", perPage.ToString());
	}

	/// <summary>
	/// Takes a player's dbid alone, with no fleet or squad id.
	/// </summary>
	public static void SquadLeader(long dbid, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/squad_leader", okCallback, errorCallback,
			"dbid", dbid.ToString());
	}

	/// <summary>
	/// A null term is sent as an empty string, while enrollments is passed through unchanged.
	/// </summary>
	public static void SearchFleet(int page, int perPage, string term, string enrollments, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/search", okCallback, errorCallback,
			"page", page.ToString(),
			"per_page", perPage.ToString(),
			"term", term ?? string.Empty,
			"enrollments", enrollments);
	}

	// players a fleet may invite (in no fleet), by part of their name; answers a leaderboard of them
	public static void SearchPlayers(string name, int page, int perPage, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/search_players", okCallback, errorCallback,
			"name", name ?? string.Empty,
			"page", page.ToString(),
			"per_page", perPage.ToString());
	}

	/// <summary>
	/// The name is sent as given; unlike SearchFleet and SearchPlayers, a null name is not replaced
	/// here.
	/// </summary>
	public static void CheckName(string name, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/check_name", okCallback, errorCallback,
			"name", name);
	}

	/// <summary>
	/// Only description is defaulted, with null sent as empty. enrollment and min_level go as the
	/// caller's strings, whereas UpdateSettings formats min_level from an int.
	/// </summary>
	public static void CreateFleet(string name, string description, string icon, string enrollment, string minLevel, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/create", okCallback, errorCallback,
			"name", name,
			"description", description ?? string.Empty,
			"icon", icon,
			"enrollment", enrollment,
			"min_level", minLevel);
	}

	/// <summary>
	/// Works like CreateFleet, but ties the new squadron to its parent by fleet_id and sends no
	/// min_level.
	/// </summary>
	public static void CreateSquad(long fleetId, string name, string description, string icon, string enrollment, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/create_squad", okCallback, errorCallback,
			"fleet_id", fleetId.ToString(),
			"name", name,
			"description", description ?? string.Empty,
			"icon", icon,
			"enrollment", enrollment);
	}

	public static void JoinFleet(long fleetId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/join", okCallback, errorCallback,
			"fleet_id", fleetId.ToString());
	}

	/// <summary>
	/// Posts with no parameters, so the client names no fleet.
	/// </summary>
	public static void AutoJoin(NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/auto_join", okCallback, errorCallback);
	}

	/// <summary>
	/// Note the argument order: squadId comes first and fleetId second, and both are sent.
	/// </summary>
	public static void JoinSquad(long squadId, long fleetId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/join_squad", okCallback, errorCallback,
			"squad_id", squadId.ToString(),
			"fleet_id", fleetId.ToString());
	}

	public static void InviteByDbid(long guildId, long dbid, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/invite_by_dbid", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"dbid", dbid.ToString());
	}

	/// <summary>
	/// The email is posted as given under "email", with no null default.
	/// </summary>
	public static void InviteByEmail(long guildId, string email, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/invite_by_email", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"email", email);
	}

	/// <summary>
	/// One endpoint serves both a kick and a leave. The request carries only the guild id and the
	/// member's dbid, and nothing in it says which of the two is meant.
	/// </summary>
	public static void KickOrLeave(long guildId, long dbid, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/kick_or_leave", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"dbid", dbid.ToString());
	}

	public static void DisbandFleet(long guildId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/disband", okCallback, errorCallback,
			"guild_id", guildId.ToString());
	}

	/// <summary>
	/// PromoteOfficer, DemoteOfficer and PromoteLeader share one shape: the guild id plus the
	/// member's dbid, each posted to its own endpoint.
	/// </summary>
	public static void PromoteOfficer(long guildId, long dbid, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/promote_officer", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"dbid", dbid.ToString());
	}

	public static void DemoteOfficer(long guildId, long dbid, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/demote_officer", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"dbid", dbid.ToString());
	}

	public static void PromoteLeader(long guildId, long dbid, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/promote_leader", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"dbid", dbid.ToString());
	}

	/// <summary>
	/// A null message of the day is sent as an empty string.
	/// </summary>
	public static void SetMotd(long guildId, string motd, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/set_motd", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"motd", motd ?? string.Empty);
	}

	/// <summary>
	/// The description parameter comes before guildId, but guild_id is still sent first. A null
	/// description goes as empty.
	/// </summary>
	public static void UpdateDescription(string description, long guildId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/update_description", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"description", description ?? string.Empty);
	}

	/// <summary>
	/// icon and minLevel are ints here and are sent as decimal strings. Both are always sent
	/// together with the guild id.
	/// </summary>
	public static void UpdateSettings(int icon, int minLevel, long guildId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/update_settings", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"icon", icon.ToString(),
			"min_level", minLevel.ToString());
	}

	/// <summary>
	/// enrollment is posted as the caller's string.
	/// </summary>
	public static void ChangeEnrollmentState(long guildId, string enrollment, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/change_enrollment_state", okCallback, errorCallback,
			"guild_id", guildId.ToString(),
			"enrollment", enrollment);
	}

	// index 0 is the running (or last) event, 1 the one before, and so on
	public static void Leaderboard(int index, long fleetId, long squadId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		// fleet_id and squad_id are both sent on every request, whatever the index.
		NetMsg.Get("fleet/leaderboard", okCallback, errorCallback,
			"index", index.ToString(),
			"fleet_id", fleetId.ToString(),
			"squad_id", squadId.ToString());
	}

	/// <summary>
	/// The activity calls take no guild id. Refresh and contributions are reads, and the claims are
	/// posts.
	/// </summary>
	public static void RefreshActivities(NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/refresh_activities", okCallback, errorCallback);
	}

	public static void ActivityContributions(NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Get("fleet/activity_contributions", okCallback, errorCallback);
	}

	/// <summary>
	/// ClaimActivity names one activity by its id, while ClaimAllActivities posts with no
	/// parameters.
	/// </summary>
	public static void ClaimActivity(long activityId, NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/claim_activity", okCallback, errorCallback,
			"activity_id", activityId.ToString());
	}

	public static void ClaimAllActivities(NetMsg.CallbackDelegate okCallback, NetMsg.CallbackDelegate errorCallback)
	{
		NetMsg.Post("fleet/claim_all_activities", okCallback, errorCallback);
	}
}
