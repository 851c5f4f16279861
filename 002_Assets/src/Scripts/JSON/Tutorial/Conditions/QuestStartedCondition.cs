/*
 * Same scan as the completed check, but a current matching quest passes once its status reaches
 * Started. Example: with quests A, B and C and B current, checking C gives false because B came
 * earlier, while checking A gives true.
 */
using System;
using UnityEngine;

public class QuestStartedCondition : AbstractQuestStateCondition {

	public QuestStartedCondition() : base()
	{
	}

	public override sealed void CheckQuestState(Mission mission, Action<bool> callback)
	{
		bool hasCurrentQuest = false;
		for ( int i = 0; i < mission.quests.Count; i++ ) {
			Timeline.ReplayableQuest quest = mission.quests[i];
			if (quest.symbol == this.symbol)
			{
				if ( mission.current_quest == null ) {
					callback(mission.state == Mission.State.Completed);
				} else if ( mission.current_quest != null && mission.current_quest.symbol == symbol ) {
					callback(mission.current_quest.status >= Quest.State.Started);
				} else {
					callback( !hasCurrentQuest );
				}
				return;
			} else if ( mission.current_quest != null ) {
				hasCurrentQuest |= quest.id == mission.current_quest.id;
			}
		}

		callback(false);
	}
}
