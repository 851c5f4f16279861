/*
 * Holds the active tutorial state machines in a lazily created singleton and passes each fired
 * event to them. Registering a machine replaces any machine with the same symbol, and completed
 * machines are dropped when an event reaches them.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialStateMachineManager : IStateMachineManager
{
	private static TutorialStateMachineManager sInstance;

	private readonly List<ITutorialStateMachine> _activeStateMachines = new List<ITutorialStateMachine>();

	public static TutorialStateMachineManager Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new TutorialStateMachineManager();
			}
			return sInstance;
		}
	}

	public void Register(ITutorialStateMachine stateMachine)
	{
		if (stateMachine == null)
		{
			return;
		}
		for (int i = _activeStateMachines.Count - 1; i >= 0; i--)
		{
			if (_activeStateMachines[i].Symbol == stateMachine.Symbol)
			{
				_activeStateMachines.RemoveAt(i);
			}
		}
		_activeStateMachines.Add(stateMachine);
	}

	public void RemoveActiveStateMachine(ITutorialStateMachine stateMachine)
	{
		_activeStateMachines.Remove(stateMachine);
	}

	public void FireEvent(Dictionary<string, string> condition)
	{
		string eventName;
		if (condition == null || !condition.TryGetValue("event", out eventName))
		{
			Debug.LogWarning("Tutorial - event without an \"event\" key ignored");
			return;
		}
		// A skip event must name the tutorial it skips.
		if (eventName == "TutorialSkipped" && !condition.ContainsKey("symbol"))
		{
			Debug.LogWarning("Tutorial - TutorialSkipped event without the tutorial's \"symbol\" ignored");
			return;
		}

		// a state change may register, complete or skip machines while the event goes round
		var stateMachines = new List<ITutorialStateMachine>(_activeStateMachines);
		for (int i = 0; i < stateMachines.Count; i++)
		{
			// Machines removed during this event are skipped. Machines added during it only
			// receive the next event, since they are not in the copy.
			if (!_activeStateMachines.Contains(stateMachines[i]))
			{
				continue;
			}
			// A completed machine receives no event and is removed.
			if (stateMachines[i].IsCompleted)
			{
				_activeStateMachines.Remove(stateMachines[i]);
				continue;
			}
			stateMachines[i].FireEvent(condition);
		}
	}

	public void Reset()
	{
		_activeStateMachines.Clear();
	}
}
