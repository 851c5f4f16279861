/*
 * Tutorial condition that reads a symbol and reports true if any entry in the current character's
 * dispute histories has it. It reports false otherwise, including when the list is empty.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class DisputeCompletedCondition : TutorialCondition {
	public string symbol;

	public DisputeCompletedCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("symbol", ref symbol);
	}
	
	public override void Poll(Action<bool> callback)
	{
		Character character = Account.Instance.character;
		for ( int i = 0; i < character.disputeHistories.Count; i++ ) {
			if ( character.disputeHistories[i].symbol == symbol ) {
				callback(true);
				return;
			}
		}
		callback(false);
	}
}
