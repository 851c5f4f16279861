/// <summary>
/// A QuestContext that resumes an expedition by calling Continue(null) on its mission, skipping a
/// null mission; cancelling does nothing.
/// </summary>
public sealed class ExpeditionReplayContext : QuestContext {

    private readonly Mission _mission;

    internal ExpeditionReplayContext(Mission mission) {
        _mission = mission;
    }

    public void Resume() {
        if (_mission != null) _mission.Continue(null);
    }
    public void OnCancel() { }
}
