using UnityEngine;

/// <summary>
/// Deal with nothing to resume.
/// </summary>
public sealed class NullConflictContext : ConflictContext
{
	/// <summary>
	/// Used when there is nothing to return to. Resume and OnCancel are both no-ops.
	/// </summary>
	public NullConflictContext()
	{
	}
	
	public void Resume()
	{
		// Do nothing
	}
	
	public void OnCancel()
	{
		// Do nothing
	}
}
