using UnityEngine;

/// <summary>
/// A conflict context knows how to resume its conversation or encounter.
/// </summary>
public sealed class QuestConflictContext : ConflictContext
{
	private readonly Quest _quest;

	private QuestConflictContext( Quest quest )
	{
		_quest = quest;
	}

	/// <summary>
	/// With no quest or no mission, this returns a no-op context, so callers never receive null.
	/// </summary>
	public static ConflictContext ForQuest( Quest quest )
	{
		if ( quest != null && quest.mission != null )
		{
			return new QuestConflictContext( quest );
		}
		else
		{
			return new NullConflictContext();
		}
	}

	public void Resume()
	{
		// The mission is checked again at resume time. Without one, Resume does nothing.
		if ( _quest.mission != null )
		{
			_quest.Continue();
		}
	}

	public void OnCancel()
	{
		// canceling means ignoring, which we can do by not starting the encounter.
	}
}
