/// <summary>
/// Wraps each mission request the client makes in one static call: it names a "mission/…" endpoint,
/// turns numeric ids and levels into decimal strings, and hands the success and error callbacks to
/// NetMsg unchanged. Every call but ConflictInfo is a Post, and ConflictInfo is a Get. The strings
/// after the callbacks go in name–value pairs, so each name must stay directly before its value.
/// StartConflict uses NetMsg's builder form instead, which takes ints and an array as they are.
/// </summary>
public static class MissionMessages
{
	public static void NavigateToPlace(string place, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/navigate_to_place", success, error,
			"place", place);
	}

	public static void Arrive(string place, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/arrive", success, error,
			"place", place);
	}

	public static void EnterCadet(long missionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/enter_cadet", success, error,
			"mission_id", missionId.ToString());
	}

	/// <summary>
	/// The quest is named twice, by its symbol and by questId, and both travel as strings, so
	/// questId is sent exactly as given.
	/// </summary>
	public static void StartQuest(string symbol, string questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/start_quest", success, error,
			"quest_symbol", symbol,
			"quest_id", questId);
	}

	/// <summary>
	/// One answer is identified by the quest, the event instance inside it, the screen id and the
	/// index of the chosen response.
	/// </summary>
	public static void QuestChoice(long questId, long eventInstanceId, string screenId, int responseIndex, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/quest_choice", success, error,
			"quest_id", questId.ToString(),
			"event_instance_id", eventInstanceId.ToString(),
			"screen_id", screenId,
			"response_index", responseIndex.ToString());
	}

	public static void CompleteAnimation(string symbol, long questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/complete_animation", success, error,
			"quest_symbol", symbol,
			"quest_id", questId.ToString());
	}

	public static void ConflictInfo(long questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("mission/conflict_info", success, error,
			"quest_id", questId.ToString());
	}

	/// <summary>
	/// masteryLevel and factor go as decimal strings, while WarpWithAd below sends no factor.
	/// </summary>
	public static void Warp(long questId, int masteryLevel, int factor, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/warp", success, error,
			"quest_id", questId.ToString(),
			"mastery_level", masteryLevel.ToString(),
			"factor", factor.ToString());
	}

	public static void WarpWithAd(long questId, int masteryLevel, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/warp_with_ad", success, error,
			"quest_id", questId.ToString(),
			"mastery_level", masteryLevel.ToString());
	}

	public static void DoubleRewards(long questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/double_rewards", success, error,
			"quest_id", questId.ToString());
	}

	public static void StartConflict(int questId, int[] crewIds, Quest.MasteryLevel mastery, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The builder form is needed because crewIds goes as an array parameter named "crew".
		// mastery is sent as the enum's integer value, so reordering Quest.MasteryLevel changes
		// what the server receives.
		NetMsg.Post("mission/start_conflict")
			.OnSuccess(success)
			.OnError(error)
			.Param("quest_id", questId)
			.Param("mastery_level", (int)mastery)
			.ArrayParam("crew", crewIds)
			.Send();
	}

	public static void ConflictChoice(int conflictId, int challengeId, int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/conflict_choice", success, error,
			"conflict_id", conflictId.ToString(),
			"challenge_id", challengeId.ToString(),
			"crew_id", crewId.ToString());
	}

	public static void CompleteConflict(int conflictId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mission/complete_conflict", success, error,
			"conflict_id", conflictId.ToString());
	}
}
