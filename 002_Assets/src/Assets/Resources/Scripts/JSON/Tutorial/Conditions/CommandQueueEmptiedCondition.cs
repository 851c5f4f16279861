/*
 * Tutorial condition with no serialized fields that reports true when the TutorialManager's queue
 * size is zero.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class CommandQueueEmptiedCondition : TutorialCondition
{
	public CommandQueueEmptiedCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
	}

	public override void Poll(System.Action<bool> callback)
	{
		callback(TutorialManager.instance.QueueSize() == 0);
	}
}
