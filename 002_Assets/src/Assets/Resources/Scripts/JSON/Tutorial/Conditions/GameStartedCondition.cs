/*
 * Reports false while no AutoSignInPanel can be found; once one is found, reports that panel's
 * IsGameStarted result. Nothing is serialized.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class GameStartedCondition : TutorialCondition
{
	public GameStartedCondition()
		: base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
	}

	public override void Poll(Action<bool> callback)
	{
		AutoSignInPanel pan = UIMgr.Instance.FindPanel<AutoSignInPanel>();
		if ( pan == null ) {
			callback(false);
		} else {
			callback(pan.IsGameStarted());
		}
	}
}
