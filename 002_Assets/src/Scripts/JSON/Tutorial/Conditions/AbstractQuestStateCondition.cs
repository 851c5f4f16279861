/*
 * Base for conditions on a quest within a mission. Poll looks up the mission by missionSymbol:
 * unstarted gives false and completed gives true. A started mission with quests loaded goes
 * straight to the subclass's CheckQuestState. An unknown mission, or a started one without quests,
 * is fetched first and then checked in the fetch callback.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public abstract class AbstractQuestStateCondition : TutorialCondition {
	public string missionSymbol;
	public string symbol;

	public override void Serialize(IStreamSerializer s)
	{
		s.Serialize("mission", ref this.missionSymbol);
		s.Serialize("symbol", ref this.symbol);
	}

	public override void Poll(Action<bool> callback)
	{
		Mission missionBySymbol = Account.Instance.character.GetMissionBySymbol(this.missionSymbol);
		if (missionBySymbol == null)
		{
			Action<Mission> action = delegate(Mission m)
			{
				this.CheckQuestState(m, callback);
			};
			Account.Instance.character.FindOrFetchMission(this.missionSymbol, action);
		}
		else if (missionBySymbol.state == Mission.State.Unstarted)
		{
			callback(false);
		}
		else if (missionBySymbol.state == Mission.State.Started)
		{
			if (missionBySymbol.quests == null)
			{
				Action<Mission> action = delegate(Mission m)
				{
					this.CheckQuestState(m, callback);
				};
				Account.Instance.character.FindOrFetchMission(missionBySymbol.id, action);
			}
			else
			{
				this.CheckQuestState(missionBySymbol, callback);
			}
		}
		else if (missionBySymbol.state == Mission.State.Completed)
		{
			callback(true);
		}
	}

	public abstract void CheckQuestState( Mission mission, Action<bool> callback );
}
