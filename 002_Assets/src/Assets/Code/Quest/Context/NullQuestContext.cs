/// <summary>
/// A QuestContext that does nothing; INSTANCE is the shared object ForQuest returns when no other
/// context fits.
/// </summary>
public sealed class NullQuestContext : QuestContext {
    public static readonly NullQuestContext INSTANCE = new NullQuestContext();

    public void Resume() { }
    public void OnCancel() { }
}
