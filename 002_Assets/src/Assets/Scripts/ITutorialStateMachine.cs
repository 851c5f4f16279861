/*
 * A tutorial's state machine: it tracks its current and next state and takes condition events.
 */
using System.Collections.Generic;

public interface ITutorialStateMachine
{
	string Symbol { get; }
	bool IsNPE { get; }
	bool IsCompleted { get; }
	ITutorialState CurrentState { get; set; }
	ITutorialState NextState { get; }
	bool FireEvent(Dictionary<string, string> condition);
}
