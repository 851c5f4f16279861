/*
 * Wraps one TutorialStateMachine read from the "tutorial" key and exposes it read-only; it stays
 * null until Serialize runs.
 */
using UnityEngine;
using static JsonSerializable;

public class TutorialStatemachineContainer : ISerializable
{
	private TutorialStateMachine _tsm;

	public TutorialStatemachineContainer() : base()
	{
	}

	public TutorialStateMachine TutorialStateMachine {
		get { return _tsm; }
	}

	public void Serialize( IStreamSerializer s )
	{
		s.Serialize<TutorialStateMachine>("tutorial", ref _tsm);
	}
}
