/*
 * Reports true as soon as the character's active conflict has this condition's symbol; otherwise
 * defers to the inherited quest-completed check.
 */
using System;
using UnityEngine;

public class ConflictStartedCondition : QuestCompletedCondition {

	public ConflictStartedCondition() : base()
	{
	}

	public override sealed void Poll( System.Action<bool> callback )
	{
		Conflict.ConflictProgress conflict = Account.Instance.character.activeConflict;
		if ( conflict != null && conflict.symbol == symbol ) {
			callback(true);
		} else {
			base.Poll( callback );
		}
	}
}
