/// <summary>
/// Lets tutorial state machines register and be removed from the active set.
/// </summary>
public interface IStateMachineManager
{
	void Register(ITutorialStateMachine stateMachine);
	void RemoveActiveStateMachine(ITutorialStateMachine stateMachine);
}
