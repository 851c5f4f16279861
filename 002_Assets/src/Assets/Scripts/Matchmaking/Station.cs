using Royale;

namespace Matchmaking
{
	// A player's base on the battle map: a ship that does not move; when it is destroyed its player loses the game.
	public class Station : Royale.Ship
	{
		public override void SimExit()
		{
			base.SimExit();

			Player loser = owner;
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
