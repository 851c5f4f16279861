/// <summary>
/// Two calls an implementer must provide: resuming, and reacting to a cancel.
/// </summary>
public interface QuestContext
{
	void Resume();
	void OnCancel();
}
