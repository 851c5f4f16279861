/*
 * Adds a stage threshold to the quest-completed check. When the character's active conflict
 * matches symbol and has a last completed result, it reports whether that result's challenge
 * grid_x has reached stage. Otherwise it falls back to the inherited mission and quest check.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class ConflictStageCompletedCondition : QuestCompletedCondition {
	public int stage;

	public ConflictStageCompletedCondition() : base()
	{
	}

	public override sealed void Serialize( IStreamSerializer s )
	{
		base.Serialize( s );
		s.Serialize("stage", ref stage);
	}

	public override sealed void Poll( Action<bool> callback )
	{
		Conflict.ConflictProgress conflict = Account.Instance.character.activeConflict;

		if ( conflict != null && conflict.symbol == symbol ) {
			Conflict.ChallengeResult result = conflict.GetLastCompletedResult();
			if ( result != null ) {
				Conflict.Challenge challenge = result.GetChallenge();
				// Example: stage 2 passes once grid_x is 2 or more.
				callback(stage <= challenge.grid_x);
			} else {
				base.Poll( callback );
			}
		} else {
			base.Poll( callback );
		}
	}
}
