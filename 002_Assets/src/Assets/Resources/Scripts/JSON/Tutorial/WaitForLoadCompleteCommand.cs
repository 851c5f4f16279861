/*
 * Completes at once when no AutoSignInPanel exists; otherwise hands the callback to that panel's
 * CallWhenComplete, so completion waits on it.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class WaitForLoadCompleteCommand : TutorialCommand {

	public WaitForLoadCompleteCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
	}

	public override void Execute(Action callback)
	{
		var pan = UIMgr.Instance.FindPanel<AutoSignInPanel>();
		if ( pan == null ) {
			callback();
			return;
		}
		pan.CallWhenComplete(callback);
	}
}
