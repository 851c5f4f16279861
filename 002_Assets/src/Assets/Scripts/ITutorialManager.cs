/// <summary>
/// Takes tutorial commands and queues them for processing.
/// </summary>
public interface ITutorialManager
{
	void QueueCommand(TutorialCommand command);
}
