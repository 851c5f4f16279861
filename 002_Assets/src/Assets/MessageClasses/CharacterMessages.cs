/*
 * Sends character-level requests: renaming, listing and choosing crew avatars, skipping new-player
 * content, and refreshing faction data.
 */
using UnityEngine;

public static class CharacterMessages
{
	public static void UpdateName(string newName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The new name travels under the short key n and is not checked here.
		NetMsg.Post("character/update_name", success, error,
			"n", newName);
	}

	public static void GetCrewAvatars(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("character/get_avatar_crew_archetypes", success, error);
	}

	public static void UpdateCrewAvatar(string newCrewAvatarSymbol,  NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The avatar symbol is sent under the short key s.
		NetMsg.Post("character/update_crew_avatar", success, error,
			"s", newCrewAvatarSymbol);
	}

	public static void UpdateAllDailyRefreshTimer() {
		// With null callbacks, the caller learns nothing about the outcome.
		NetMsg.Post("character/update_all_daily_refresh", null, null);
	}

	public static void SkipNPEContent(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Post("character/skip_npe_content", success, error);
	}

	/// <summary>
	/// Both callbacks default to null, so a call with only the faction id is allowed.
	/// </summary>
	public static void RefreshFaction(int factionId, NetMsg.CallbackDelegate success = null, NetMsg.CallbackDelegate error = null) {
		NetMsg.Get("character/refresh_faction", success, error, "faction_id", factionId.ToString());
	}

	public static void RefreshAllFactions(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("character/refresh_all_factions", success, error);
	}
}
