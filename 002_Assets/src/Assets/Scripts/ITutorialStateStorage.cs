/// <summary>
/// Reads and writes the saved state ID for each tutorial.
/// </summary>
public interface ITutorialStateStorage
{
	string GetTutorialState(string tutorial);
	void SetTutorialState(string tutorial, string stateId);
}
