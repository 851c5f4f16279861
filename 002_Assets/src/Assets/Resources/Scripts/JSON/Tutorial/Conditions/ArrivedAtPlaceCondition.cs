/*
 * Tutorial condition that reads a target place and reports true when the current character's
 * location place equals it.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class ArrivedAtPlaceCondition : TutorialCondition {
	public string place;

	public ArrivedAtPlaceCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("place", ref place);
	}
	
	public override void Poll(Action<bool> callback)
	{
		callback(Account.Instance.character.location.place == place);
	}
}
