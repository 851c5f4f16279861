/*
 * Posts battle-station crew changes, both for the standing lineup and for a running skirmish
 * event. The short event overloads read the current event from Account.Instance.character, check
 * that it exists and has skirmish content, and then pass its instance id, opened phase and current
 * difficulty to the explicit overloads. Those explicit overloads build the request with the NetMsg
 * builder.
 */
using UnityEngine;

internal static class BattleStationsMessages
{
	/// <summary>
	/// Places one crew member at a slot index; both ints are sent as strings under crew and index.
	/// </summary>
	public static void AddCrew(int crewId, int index, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("battle_stations/add_crew", success, error,
			"crew", crewId.ToString(),
			"index", index.ToString()
			);
	}

	public static void RemoveCrew(int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("battle_stations/remove_crew", success, error,
			"crew", crewId.ToString());
	}

	/// <summary>
	/// If no event is running, or the event has no SkirmishContent, an error is logged and the
	/// method returns without sending, so neither callback is called.
	/// </summary>
	public static void AddCrewForEvent(int crewId, int index, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		GameEvent evt = Account.Instance.character.GetCurrentEvent();
		if (evt == null)
		{
			Debug.LogError("Tried to add crew to event when no event is running");
			return;
		}
		GameEvent.SkirmishEventContent skirmish = evt.SkirmishContent;
		if (skirmish == null)
		{
			Debug.LogError("Tried to add crew to event but event is not a Skirmish");
			return;
		}
		AddCrewForEvent(crewId, index, evt.instance_id, evt.opened_phase, skirmish.currentDifficulty, success, error);
	}

	/// <summary>
	/// Callers that already know the event can call this overload directly; Send comes last so that
	/// all five parameters are attached.
	/// </summary>
	public static void AddCrewForEvent(int crewId, int index, int eventInstanceId, int phase, string difficulty, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("battle_stations/add_crew_for_event")
			.OnSuccess(success)
			.OnError(error)
			.Param("crew", crewId)
			.Param("index", index)
			.Param("instance_id", eventInstanceId)
			.Param("phase", phase)
			.Param("difficulty", difficulty)
			.Send();
	}

	/// <summary>
	/// Applies the same two checks and early return as AddCrewForEvent, without a slot index.
	/// </summary>
	public static void RemoveCrewForEvent(int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		GameEvent evt = Account.Instance.character.GetCurrentEvent();
		if (evt == null)
		{
			Debug.LogError("Tried to remove crew to event when no event is running");
			return;
		}
		GameEvent.SkirmishEventContent skirmish = evt.SkirmishContent;
		if (skirmish == null)
		{
			Debug.LogError("Tried to remove crew to event but event is not a Skirmish");
			return;
		}
		RemoveCrewForEvent(crewId, evt.instance_id, evt.opened_phase, skirmish.currentDifficulty, success, error);
	}

	public static void RemoveCrewForEvent(int crewId, int eventInstanceId, int phase, string difficulty, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("battle_stations/remove_crew_for_event")
			.OnSuccess(success)
			.OnError(error)
			.Param("crew", crewId)
			.Param("instance_id", eventInstanceId)
			.Param("phase", phase)
			.Param("difficulty", difficulty)
			.Send();
	}
	
	/// <summary>
	/// rosterIds is a single string sent as roster_ids, with no checks on its format.
	/// </summary>
	public static void ForceSync(string rosterIds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("battle_stations/force_sync")
			.OnSuccess(success)
			.OnError(error)
			.Param("roster_ids", rosterIds)
			.Send();
	}
}
