/*
 * Wraps admin and debug server endpoints as static one-call methods. Each method turns typed
 * arguments into strings and passes the caller's success and error delegates straight to NetMsg.
 * Parameters go as a flat list alternating name and value; for example, GiveCrew sends the
 * archetype, level and rarity pairs, with the ints formatted by ToString. Three calling forms
 * appear: NetMsg.Get with callbacks, NetMsg.Send with a leading false flag, and a builder chain
 * from NetMsg.Get(path) that must end in Send. Nothing is stored between calls, and every method
 * returns void, so outcomes reach the caller only through the two delegates.
 */
using UnityEngine;

public static class AdminMessages
{

	/// <summary>
	/// The symbol is forwarded unchanged under the key symbol; nothing here checks it for null or
	/// empty.
	/// </summary>
	public static void FetchTutorial(string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/fetch_tutorial", success, error,
			new string[] {
				"symbol", symbol
			});
	}

	/// <summary>
	/// fleetid is a long, so ids beyond int range still fit, and ToString writes the full digits,
	/// e.g. 9000000000 becomes "9000000000".
	/// </summary>
	public static void ClearStarbase(long fleetid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/clear_starbase", success, error,
			new string[] { "fleetid", fleetid.ToString() });
	}

	/// <summary>
	/// No parameters are sent, so the path alone selects the action.
	/// </summary>
	public static void CompleteStarbaseRoom(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/complete_starbase_room", success, error);
	}

	/// <summary>
	/// All three values arrive as strings and are sent as typed, so quantity is neither parsed nor
	/// range-checked on the client.
	/// </summary>
	public static void DonateToRoom(string quantity, string item, string room, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/donate_amount_to_room", success, error,
			new string[] { "quantity", quantity, "item", item, "room", room });
	}

	/// <summary>
	/// The key roomSymbol is camelCase, unlike the snake_case keys elsewhere in this class, so it
	/// must be kept exactly as written for the server to match it.
	/// </summary>
	public static void SetStarbaseRoomLevel(string roomSymbol, string level, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/set_starbase_room_level", success, error,
			new string[] { "roomSymbol", roomSymbol, "level", level });
	}

	/// <summary>
	/// Mirrors RevokeEntitlement; the two differ only in the path.
	/// </summary>
	public static void GrantEntitlement(string entitlement, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/grant_entitlement", false, success, error,
			new[] { "entitlement", entitlement });
	}

	public static void RevokeEntitlement(string entitlement, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/revoke_entitlement", false, success, error,
			new[] { "entitlement", entitlement });
	}

	/// <summary>
	/// The count is formatted with ToString, e.g. 5 becomes "5", with no bound applied here.
	/// </summary>
	public static void GiveRandomItems(int quantity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/give_random_items", false, success, error,
			new[] { "quantity", quantity.ToString() });
	}

	/// <summary>
	/// Identifies the item by archetype symbol and includes a quantity; GiveItemById uses the same
	/// path with a numeric id and no quantity.
	/// </summary>
	public static void GiveItem(string archetype, int quantity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/give_item", false, success, error,
			new[] { "archetype", archetype, "quantity", quantity.ToString()});
	}

	/// <summary>
	/// The numeric id goes under archetype_id.
	/// </summary>
	public static void ImmortalizeOwnedCrew(int archetypeid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/immortalize_owned_crew", false, success, error,
			new[] { "archetype_id", archetypeid.ToString() });
	}

	public static void ForceDirtyCollections(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/force_dirty_collections", false, success, error);
	}

	/// <summary>
	/// Shares admin/give_item with GiveItem, but sends only archetype_id, so the two calls differ
	/// purely in which parameters they carry.
	/// </summary>
	public static void GiveItemById(int archetypeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_item", false, success, error,
			new[] { "archetype_id", archetypeId.ToString() });
	}

	public static void GiveBuff(string archetype, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_buff", false, success, error,
			new[] { "archetype", archetype });
	}

	/// <summary>
	/// The empty array means no name/value pairs are sent.
	/// </summary>
	public static void ClearBuffs(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/clear_buff_char_cache", false, success, error,
			new string[] { });
	}

	/// <summary>
	/// Counterpart of GiveBuff; both identify the buff by archetype symbol.
	/// </summary>
	public static void RemoveBuff(string archetype, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/remove_buff", false, success, error,
			new[] { "archetype", archetype });
	}

	/// <summary>
	/// The numeric id travels under the key archetype, whereas GiveItemById sends its numeric id
	/// under archetype_id; quantity is sent as a second pair.
	/// </summary>
	public static void RemoveItem(int archetypeId, int quantity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/remove_item", false, success, error,
			new[] { "archetype", archetypeId.ToString(), "quantity", quantity.ToString() });
	}

	/// <summary>
	/// Level and rarity are sent as decimal strings alongside the archetype symbol.
	/// </summary>
	public static void GiveCrew(string archetype, int level, int rarity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_crew", false, success, error, new[] { "archetype", archetype, "level", level.ToString(), "rarity", rarity.ToString() });
	}

	/// <summary>
	/// Same shape as GiveCrew, with a trait in place of the archetype.
	/// </summary>
	public static void GiveCrewWithTrait(string trait, int level, int rarity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_crew_with_trait", false, success, error, new[] { "trait", trait, "level", level.ToString(), "rarity", rarity.ToString() });
	}

	/// <summary>
	/// Converts the enum with CommerceMessages.StringForCurrency, not this class's own
	/// StringForCurrency, and then reuses the string overload.
	/// </summary>
	public static void GiveMoney(Currency currency, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		GiveMoney(CommerceMessages.StringForCurrency(currency), amount, success, error);
	}

	/// <summary>
	/// The currency symbol itself is the parameter name and the amount is its value, so symbol
	/// honor with amount 50 sends the single pair (honor, "50").
	/// </summary>
	public static void GiveMoney(string symbol, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/give_currency", false, success, error,
					symbol, amount.ToString());
	}

	/// <summary>
	/// Targets one event instance by id and sends the intel amount as a second pair.
	/// </summary>
	public static void GiveIntel(int eventInstanceId, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/give_intel", false, success, error, "instance_id", eventInstanceId.ToString(), "amount", amount.ToString());
	}

	/// <summary>
	/// Applies xp to one crew member chosen by id; GiveCharacterXp below sends xp without a crew.
	/// </summary>
	public static void GiveXp(int crewId, int xp, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_xp", false, success, error, "crew", crewId.ToString(), "xp", xp.ToString());
	}

	public static void GiveCharacterXp(int xp, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_character_xp", false, success, error, "xp", xp.ToString());
	}

	/// <summary>
	/// Uses a dedicated cadet path; AddTickets below takes the ticket type as a parameter instead.
	/// </summary>
	public static void AddCadetTickets(int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/give_cadet_tickets", success, error, new string[]{"amount", amount.ToString() });
	}

	public static void AddTickets(string type, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/give_tickets", success, error, new string[] { "type", type, "amount", amount.ToString() });
	}

	/// <summary>
	/// Takes the ticket type, the same key that AddTickets uses, and sends no amount.
	/// </summary>
	public static void ResetTickets(string type, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/reset_tickets", success, error, new string[] { "type", type });
	}

	public static void ResetCadetTickets(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/reset_cadet_tickets", success, error);
	}

	/// <summary>
	/// The int is formatted as given, e.g. 1 becomes "1" under include_history.
	/// </summary>
	public static void DaboReset(int includeHistory, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/force_dabo_reset", success, error,
			"include_history", includeHistory.ToString());
	}

	public static void ListSystems(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/list_systems", false, success, error);
	}

	/// <summary>
	/// The system name is sent unchanged under the key system.
	/// </summary>
	public static void ListPlacesInSystem(string system, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/list_places_in_system", false, success, error, "system", system);
	}

	public static void GivePlace(string place, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_place", false, success, error, "place", place);
	}

	public static void GiveShipLoadout(string ship_loadout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_ship_loadout", false, success, error, "ship_loadout", ship_loadout);
	}

	/// <summary>
	/// Shares its path with AddUtcOffset; this call sends the value under amount.
	/// </summary>
	public static void SetUtcOffset(int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/set_utc_offset", false, success, error,
					"amount", amount.ToString());
	}

	/// <summary>
	/// Same path as SetUtcOffset, but the value goes under delta instead of amount, and that key is
	/// the only difference between the two requests.
	/// </summary>
	public static void AddUtcOffset(int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/set_utc_offset", false, success, error,
					"delta", amount.ToString());
	}

	/// <summary>
	/// Sends the value under amount to the conflict energy path.
	/// </summary>
	public static void SetEnergy(int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/set_conflict_energy", false, success, error,
					"amount", amount.ToString());
	}

	public static void AddVipPoints(int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/add_vip_points", success, error, "points", points.ToString());
	}

	public static void SetVipLevel(int level, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/set_vip_level", success, error, "level", level.ToString());
	}

	/// <summary>
	/// Uses Send, while SkipMission below uses Get; both send the mission symbol under mission.
	/// </summary>
	public static void GiveMission(string mission, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/give_mission", false, success, error, "mission", mission);
	}

	public static void SkipMission(string mission, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/skip_mission", success, error, "mission", mission);
	}

	/// <summary>
	/// Sends three pairs, symbol, level and stars, with the two ints formatted by ToString.
	/// </summary>
	public static void ForceMastery(string symbol, int level, int stars, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/force_mastery", success, error, 
			new string[] 
			{
				"symbol", symbol,
				"level", level.ToString(),
				"stars", stars.ToString()
			});
	}

	public static void Reset(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/reset", false, success, error);
	}

	public static void ResetConflicts(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/reset_conflicts", false, success, error);
	}

	/// <summary>
	/// amount may be negative, and ToString keeps the sign, e.g. -10 becomes "-10".
	/// </summary>
	public static void ModifyReputation(string faction, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/modify_reputation", false, success, error,
					"faction", faction, "amount", amount.ToString());
	}

	/// <summary>
	/// Sends the faction symbol and the count as two pairs.
	/// </summary>
	public static void OverrideCompletedShuttleMissionCount(string faction, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Send("admin/override_completed_shuttle_count", false, success, error,
					"faction", faction, "count", count.ToString());
	}
	
	public static void StartDispute(string dispute, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/start_dispute", success, error, "dispute", dispute);
	}

	/// <summary>
	/// Sends three pairs: dispute, faction and points.
	/// </summary>
	public static void GiveDisputePoints(string dispute, string faction, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/give_dispute_points", success, error, "dispute", dispute, "faction", faction, "points", points.ToString());
	}

	public static void CompleteDisputeMissions(string dispute, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/complete_dispute_missions", success, error, "dispute", dispute);
	}

	/// <summary>
	/// The score goes under score, next to the dispute symbol.
	/// </summary>
	public static void SetDisputeLeaderboardScore(string dispute, int score, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/set_dispute_leaderboard", success, error, "dispute", dispute, "score", score.ToString());
	}

	public static void SkipDispute(string dispute, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/skip_dispute", success, error, "dispute", dispute);
	}

	public static void StartConflict(string conflict, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/start_conflict", success, error, "conflict", conflict);
	}

	public static void Conflicts(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/conflicts", success, error);
	}

	public static void ClearQuestProgress(string quest, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/clear_quest_progress", success, error, "quest", quest);
	}

	public static void GeneratePvpTraffic(string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The symbol argument is sent under the key division.
		NetMsg.Get("admin/generate_pvp_traffic", success, error, new string[] { "division", symbol });
	}

	public static void SeedPvpLeaderboards(bool force, bool rand, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The builder is kept in a variable so that parameters can be added conditionally before
		// sending.
		var builder = NetMsg.Get("admin/seed_pvp_leaderboards")
			.OnSuccess(success)
			.OnError(error);
		// Flags are added only when true; a false flag leaves the parameter out rather than
		// sending "false", so force true with rand false sends just force.
		if (force)
			builder.Param("force", "true");
		if (rand)
			builder.Param("rand", "true");
		// Send runs after the optional Param calls so that they are included in the request.
		builder.Send();
	}

	public static void FlushPvpDefs(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/flush_pvp_defs", success, error);
	}

	public static void FakePvpRewardMonth(int month, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The month is sent as an int string under month.
		NetMsg.Send("admin/fake_pvp_reward_month", false, success, error, "month", month.ToString());
	}

	public static void GiveDailyActivityProgress(int dailyActivityID, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The daily activity id goes under the plain key id.
		NetMsg.Get("admin/give_da_progress", success, error, new string[] { "id", dailyActivityID.ToString() });
	}

	public static void ResetDailyActivities(int delay, bool all, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// bool.ToString yields "True" or "False" with a capital letter, unlike the lowercase
		// "true" written in SeedPvpLeaderboards; delay 30 with all set to true sends "30" and
		// "True".
		NetMsg.Get("admin/reset_daily_activities", success, error, "delay", delay.ToString(), "all", all.ToString());
	}

    public static void Scan(string scanSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
    {
        // The scan symbol is sent under the key scan.
        NetMsg.Get("admin/scan", success, error, "scan", scanSymbol);
    }

    public static void ScanReset(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
    {
        NetMsg.Get("admin/scan_reset", success, error);
    }

    public static void ResetReplicator(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/reset_replicator", success, error);
	}

	public static void GetRewards(string rewardSymbol, int characterXp, int crewXp, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// Sends the reward symbol plus character and crew xp amounts as three pairs.
		NetMsg.Get("admin/get_rewards", success, error, new string[] { "symbol", rewardSymbol, "character_xp", characterXp.ToString(), "crew_xp", crewXp.ToString() });
	}

	public static void StartFreestandingQuest(string questSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/start_freestanding_quest", success, error, "quest", questSymbol);
	}

	/// <summary>
	/// Year, month and day are passed through as strings, with no validation or padding here.
	/// </summary>
	public static void DailyRewardsOverride(string year, string month, string day, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/set_daily_reward_override", success, error, 
			new string[] {
				"year", year, 
				"month", month,
				"day", day
			});
	}

	public static void DailyRewardsIncrementOverride(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/increment_daily_reward_override", success, error);
	}

	public static void EchoAPIResponse(string response, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// Sends the given text under response.
		NetMsg.Get("admin/echo_response", success, error,
			new string[] {
				"response", response
			});
	}

	public static void EtPhoneHome(string message) {
		// Null is passed for both callbacks and the method returns nothing, so the caller gets no
		// signal of success or failure.
		NetMsg.Get("admin/et_phone_home", null, null, new string[]{"message", message});
	}

	public static void ResetEnergyBoost(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/reset_energy_boost", false, success, error);
	}

	/// <summary>
	/// The builder's Param takes the int directly, so no ToString call is needed in this form.
	/// </summary>
	public static void ExtendStimpack(int seconds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/extend_stimpack")
			.OnSuccess(success)
			.OnError(error)
			.Param("seconds", seconds)
			.Send();
	}

	public static void ResetStimpack(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/reset_stimpack")
			.OnSuccess(success)
			.OnError(error)
			.Send();
	}

	public static void ScheduleEvent(string symbol, float delay, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// delay is a float formatted by float.ToString, which follows the current culture's
		// decimal separator.
		NetMsg.Send("admin/schedule_event", false, success, error, "symbol", symbol, "delay", delay.ToString());
	}
	public static void StartEventNow(int instance_id, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// The event instance id is sent under instance_id, the same key that EndEventNow and the
		// other event calls use.
		NetMsg.Send("admin/start_event_now", false, success, error, "instance_id", instance_id.ToString());
	}
	public static void EndEventNow(int instance_id, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/end_event_now", false, success, error, "instance_id", instance_id.ToString());
	}
	public static void GiveEventVictoryPoints(int instance_id, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// Victory and squad point calls share this shape, differing only in the path.
		NetMsg.Send("admin/give_event_victory_points", false, success, error, "instance_id", instance_id.ToString(), "points", points.ToString());
	}
	public static void GiveEventSquadPoints(int instance_id, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_event_squad_points", false, success, error, "instance_id", instance_id.ToString(), "points", points.ToString());
	}
	public static void GiveEventCommunalGoalPoints(int instance_id, string faction, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// The faction symbol sits between the instance id and the points.
		NetMsg.Send("admin/give_event_communal_goal_points", false, success, error, "instance_id", instance_id.ToString(), "faction", faction, "points", points.ToString());
	}
	public static void GiveEventVotePoints(int instance_id, string symbol, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/give_event_vote_points", false, success, error, "instance_id", instance_id.ToString(), "symbol", symbol, "points", points.ToString());
	}
	public static void GiveEventVotePointsForPlayer(int instance_id, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// Same path as GiveEventVotePoints, but instead of a symbol it sends for_player with the
		// literal "true".
		NetMsg.Send("admin/give_event_vote_points", false, success, error, "instance_id", instance_id.ToString(), "for_player", "true", "points", points.ToString());
	}
	public static void SetCrewDebuffs(int event_instance_id, int crew_id, int debuffs, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// The parameters are renamed on the wire: event_instance_id goes as instance_id, crew_id
		// as crew and debuffs as debuffs.
		NetMsg.Send("admin/set_debuffs", false, success, error, "instance_id", event_instance_id.ToString(), "crew", crew_id.ToString(), "debuffs", debuffs.ToString());
	}

	public static void ResetVideoAds(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/reset_video_ads", false, success, error);
	}

	public static void ExitGauntlet(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/exit_gauntlet", false, success, error);
	}

	public static void SeedGauntlet(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/seed_gauntlet", false, success, error);
	}

	public static void FillDailyGauntlet(int days, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// The day count is sent as an int string under days.
		NetMsg.Send("admin/fill_daily_gauntlet", false, success, error, "days", days.ToString());
	}

	public static void ReplaceDailyGauntlet(string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// A null or empty symbol drops the parameter entirely, so the request then carries no
		// symbol; any other value, including whitespace, is sent as is.
		if (symbol == null || symbol == string.Empty) {
			NetMsg.Send("admin/replace_daily_gauntlet", false, success, error);
		} else {
			NetMsg.Send("admin/replace_daily_gauntlet", false, success, error, "symbol", symbol);
		}
	}

	public static void DestroyDailyGauntlet(string dateString, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// The date text is forwarded verbatim under date, with no parsing here.
		NetMsg.Send("admin/destroy_daily_gauntlet", false, success, error, "date", dateString);
	}

	public static void CauseError(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/cause_error", success, error);
	}
	
	public static void EndPlayersGauntlet(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/end_players_gauntlet", false, success, error);
	}

	public static void GauntletSkipCrewTimer(string seconds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// seconds is already a string and is sent unchanged.
		NetMsg.Send("admin/gauntlet_skip_crew_timer", false, success, error, "seconds", seconds);
	}
	
	public static void ExpirePlayersGauntlet(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Send("admin/expire_players_gauntlet", false, success, error);
	}

	public static void SetFleetActivityContribution(string activitySymbol, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// Contribution, claims and reset for fleet activities all identify the activity by its
		// symbol under the key symbol.
		NetMsg.Get("admin/fleet_activity_contribution", success, error, new string[]{"symbol", activitySymbol, "amount", amount.ToString()});
	}

	public static void SetFleetActivityClaims(string activitySymbol, int claims, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/fleet_activity_claims", success, error, new string[]{"symbol", activitySymbol, "claims", claims.ToString()});
	}

	public static void ResetFleetActivity(string activitySymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		NetMsg.Get("admin/fleet_activity_reset", success, error, new string[]{"symbol", activitySymbol});
	}

	public static void ExpireFactionWinners(int seconds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// Sends the number of seconds under seconds.
		NetMsg.Get("admin/expire_faction_winners", success, error, "seconds", seconds.ToString());
	}
	
	public static void CalculateShuttleSpeedupCost(float seconds, string version, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error) {
		// seconds is a float formatted by the current culture; version is sent unchanged.
		NetMsg.Get("admin/calculate_shuttle_speedup_cost", success, error, new string[]{"seconds", seconds.ToString(), "version", version});
	}

	public static void ResetSeason(int seasonID, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The season id goes under id, as it also does in RevokePremiumTrack.
		NetMsg.Get("admin/reset_current_season", success, error, "id", seasonID.ToString());
	}

	public static void RevokePremiumTrack(int seasonID, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/revoke_season_premium", success, error, "id", seasonID.ToString());
	}

	/// <summary>
	/// Maps the four listed Currency values to their wire symbols; any other value falls to default
	/// and returns null.
	/// </summary>
	static string StringForCurrency(Currency currency)
	{
		switch (currency)
		{
			case Currency.Nonpremium:
				return "nonpremium";
			case Currency.PremiumEarnable:
				return "premium_earnable";
			case Currency.PremiumPurchasable:
				return "premium_purchasable";
			case Currency.Honor:
				return "honor";
			default:
				return null;
		}
	}
}
