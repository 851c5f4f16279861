/*
 * Looks up missions on the character and asks the server's mission/info endpoint only for those
 * that are not yet complete, meaning they lack a symbol or quests. After a successful response,
 * each callback reads the missions again from the character. When nothing has to be fetched, the
 * callback runs synchronously; after a failed request it never runs.
 */
using System;
using System.Collections.Generic;

namespace JalvoLio
{
	// fetches a mission's quests from the server the first time they are needed
	public sealed class MissionFetcher
	{
		private readonly Character _character;

		public MissionFetcher(Character character)
		{
			_character = character;
		}

		public void FetchById(int missionId, Action<Mission> callback, bool ignoreUILock)
		{
			Mission known = _character.GetMissionById(missionId);
			if (IsComplete(known))
			{
				callback(known);
				return;
			}
			// The callback may still receive null if the response did not supply the mission.
			Fetch(ignoreUILock, () => callback(_character.GetMissionById(missionId)), "mission_id", missionId.ToString());
		}

		public void FetchBySymbol(string symbol, Action<Mission> callback, bool ignoreUILock)
		{
			Mission known = _character.GetMissionBySymbol(symbol);
			if (IsComplete(known))
			{
				callback(known);
				return;
			}
			Fetch(ignoreUILock, () => callback(_character.GetMissionBySymbol(symbol)), "mission_symbol", symbol);
		}

		public void FetchMultiById(List<int> missionIds, Action<Mission[]> callback, bool ignoreUILock)
		{
			var missing = new List<int>();
			for (int i = 0; i < missionIds.Count; i++)
			{
				if (!IsComplete(_character.GetMissionById(missionIds[i])))
				{
					// Only incomplete IDs are sent, but the result covers every requested ID.
					missing.Add(missionIds[i]);
				}
			}
			Action done = () => {
				// The result array matches the input order one to one, with entries that are null
				// or incomplete where the character still lacks them.
				var missions = new Mission[missionIds.Count];
				for (int i = 0; i < missionIds.Count; i++)
				{
					missions[i] = _character.GetMissionById(missionIds[i]);
				}
				callback(missions);
			};
			if (missing.Count == 0)
			{
				done();
				return;
			}
			Fetch(ignoreUILock, done, NetMsg.ArrayParam("mission_ids", missing.ToArray()));
		}

		private static bool IsComplete(Mission mission)
		{
			return mission != null && mission.symbol != null && mission.quests != null;
		}

		// a caller that holds the UI lock itself asks to leave it alone
		private static void Fetch(bool ignoreUILock, Action done, params string[] kvp)
		{
			if (!ignoreUILock)
			{
				UIMgr.Instance.IsUILocked = true;
			}
			NetMsg.Get("mission/info",
				response => {
					if (!ignoreUILock)
					{
						UIMgr.Instance.IsUILocked = false;
					}
					done();
				},
				ignoreUILock ? (NetMsg.CallbackDelegate)ErrorPanel.DoStandardError : ErrorPanel.DoStandardErrorUnlockUI,
				kvp);
		}
	}
}
