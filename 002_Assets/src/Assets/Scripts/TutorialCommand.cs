/*
 * Base of a tutorial step. Subclasses read their fields in Serialize and act in Execute, calling
 * the callback when finished. A command waits its turn unless SupportsImmediateExecution returns
 * true. Info describes the tutorial, state and order for logs.
 */
using System;
using static JsonSerializable;

public abstract class TutorialCommand : ISerializable
{
	private string _tutorial;
	private string _state;
	private int _stateOrder = -1;

	protected TutorialCommand()
	{
	}

	public string Tutorial
	{
		get { return _tutorial; }
		set { _tutorial = value; }
	}

	public string State
	{
		get { return _state; }
		set { _state = value; }
	}

	public int StateOrder
	{
		get { return _stateOrder; }
		set { _stateOrder = value; }
	}

	public abstract void Serialize(IStreamSerializer s);

	public abstract void Execute(Action callback);

	public virtual bool SupportsImmediateExecution()
	{
		return false;
	}

	public virtual string Info()
	{
		return string.Format("{0} tutorial={1} state={2} order={3}", GetType().Name, _tutorial, _state, _stateOrder);
	}
}
