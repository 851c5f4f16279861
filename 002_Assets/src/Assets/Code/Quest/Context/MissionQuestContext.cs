/// <summary>
/// A quest context whose Resume continues its quest through ContinueIfImmediate and whose cancel
/// does nothing; ForQuest picks the context type for a quest.
/// </summary>
public sealed class MissionQuestContext : QuestContext {

    private readonly Quest _quest;

    private MissionQuestContext(Quest quest) {
        _quest = quest;
    }

    /// <summary>
    /// The checks run in order: a quest with a mission wins; a ConflictQuest whose found mission is
    /// an expedition gets an expedition context; anything else, including null, gets the shared
    /// null context.
    /// </summary>
    public static QuestContext ForQuest(Quest quest) {
        if (quest != null && quest.mission != null) return new MissionQuestContext(quest);

        Conflict.ConflictQuest cq = quest as Conflict.ConflictQuest;
        if (cq != null) {
            var mission = cq.FindMission();
            if (mission != null && mission.IsExpedition) return new ExpeditionReplayContext(mission);
        }
        return NullQuestContext.INSTANCE;
    }

    public void Resume() {
        _quest.ContinueIfImmediate();
    }

    public void OnCancel() { }
}
