using UnityEngine;

/// <summary>
/// A conflict context knows how to resume its conversation or encounter.
/// </summary>
public sealed class GatherConflictContext : ConflictContext
{
	private readonly Quest.GatherQuest _quest;

	public GatherConflictContext( Quest.GatherQuest quest )
	{
		_quest = quest;
	}
	
	public void Resume()
	{
		UIMgr.Instance.FindPanel< GatherQuestPanel >().Open( _quest );
	}
	
	public void OnCancel()
	{
		// Cancelling reopens the gather panel, the same as resuming.
		Resume();
	}
}
