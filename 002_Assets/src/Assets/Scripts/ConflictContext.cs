public interface ConflictContext
{
	void Resume();
	void OnCancel();
}
