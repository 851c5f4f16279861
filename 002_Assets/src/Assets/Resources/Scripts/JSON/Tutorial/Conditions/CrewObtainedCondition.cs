/*
 * Tutorial condition that reads a crew symbol and scans the current character's crew list. It
 * reports true at the first member with that symbol, and false if none matches.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class CrewObtainedCondition : TutorialCondition {
	public string symbol;

	public CrewObtainedCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("symbol", ref symbol);
	}
	
	public override void Poll(Action<bool> callback)
	{
		Character character = Account.Instance.character;
		for ( int i = 0; i < character.crew.Count; i++ ) {
			if ( character.crew[i].symbol == symbol ) {
				callback(true);
				return;
			}
		}
		callback(false);
	}
}
