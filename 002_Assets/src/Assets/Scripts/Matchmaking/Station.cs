/*
 * A ship whose removal from the simulation ends the game: its owner loses, and the owner's enemy
 * wins if still playing.
 */
using Royale;

namespace Matchmaking
{
	public class Station : Royale.Ship
	{
		public override void SimExit()
		{
			base.SimExit();

			Player loser = owner;
			// The isPlaying checks keep a game that has already ended from being ended again.
			if (loser != null && loser.isPlaying)
			{
				loser.EndGame(false);
				if (loser.enemy != null && loser.enemy.isPlaying)
				{
					loser.enemy.EndGame(true);
				}
			}
		}
	}
}
