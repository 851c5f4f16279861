/*
 * Identifies a game system; only the game client is defined, with the value 1.
 */
namespace TalreRia
{
	public enum GameSystem
	{
		GAME_CLIENT = 1
	}
}
