/*
 * Base of a tutorial condition that is read through Serialize and reports through Poll's callback
 * whether it holds.
 */
using System;
using static JsonSerializable;

public abstract class TutorialCondition : ISerializable
{
	protected TutorialCondition()
	{
	}

	public abstract void Serialize(IStreamSerializer s);

	public abstract void Poll(Action<bool> callback);
}
