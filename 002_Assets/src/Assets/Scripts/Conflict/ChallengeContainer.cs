/*
 * Describes a grid of conflict challenges: its stages and challenges, lookups by id, and each
 * challenge's total difficulty at a mastery level.
 */
using System.Collections.Generic;

namespace Conflict
{
	public interface ChallengeContainer : ICrewSkillModifierSource
	{
		List<Stage> Stages { get; }
		List<Challenge> Challenges { get; }
		Challenge StartingChallenge { get; }
		bool StarBackground { get; }
		string MaterialBundle { get; }
		int GridWidth { get; }
		int GridHeight { get; }

		Stage FindStage(int x);
		Challenge FindChallengeById(int id);
		ChallengeResult FindResultById(int id);
		int GetTotalDifficulty(Challenge challenge, Quest.MasteryLevel masteryLevel);
	}
}
