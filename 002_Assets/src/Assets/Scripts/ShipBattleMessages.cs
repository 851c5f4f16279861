/// <summary>
/// Static request helpers for ship battle endpoints, each sending one request and passing the
/// caller's success and error callbacks through. The quest, event and Complete calls use the
/// chained builder with typed values and end with Send. The rest use the short Post or Get form,
/// with values turned into strings. StartForQuest and StartForEvent add roster_ids only when the
/// string is neither null nor empty, and the quest call sends the mastery level as its integer
/// value. Complete sends the result text, the seconds value as time, and the log bytes as binary
/// data typed application/json. ReplayDescription is the only GET.
/// </summary>
public static class ShipBattleMessages
{
	public static void StartForQuest(int questId, Quest.MasteryLevel mastery, string rosterIds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Builder builder = NetMsg.Post("ship_battle/start_for_quest")
			.OnSuccess(success)
			.OnError(error)
			.Param("quest_id", questId)
			.Param("mastery_level", (int)mastery);
		if (!string.IsNullOrEmpty(rosterIds))
		{
			builder.Param("roster_ids", rosterIds);
		}
		builder.Send();
	}

	public static void StartForEvent(int instanceId, int phase, string rosterIds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Builder builder = NetMsg.Post("ship_battle/start_for_event")
			.OnSuccess(success)
			.OnError(error)
			.Param("instance_id", instanceId)
			.Param("phase", phase);
		if (!string.IsNullOrEmpty(rosterIds))
		{
			builder.Param("roster_ids", rosterIds);
		}
		builder.Send();
	}

	public static void StartForEventCheat(int instanceId, int phase, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship_battle/start_for_event_cheat", success, error,
			"instance_id", instanceId.ToString(),
			"phase", phase.ToString());
	}

	public static void StartForBossFight(int bossFightId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship_battle/start_for_boss_fight", success, error,
			"boss_fight_id", bossFightId.ToString());
	}

	public static void CreateForId(int opponentId, int divisionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship_battle/create_for_id", success, error,
			"opponent_id", opponentId.ToString(),
			"division_id", divisionId.ToString());
	}

	public static void Complete(string result, byte[] log, int seconds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship_battle/complete")
			.OnSuccess(success)
			.OnError(error)
			.Param("result", result)
			.Param("time", seconds)
			.AddBinaryData("log", log, "application/json")
			.Send();
	}

	public static void Resign(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("ship_battle/resign", success, error);
	}

	public static void ReplayDescription(int questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("ship_battle/replay_description", success, error,
			"quest_id", questId.ToString());
	}
}
