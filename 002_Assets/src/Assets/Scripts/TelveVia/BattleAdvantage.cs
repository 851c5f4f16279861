/*
 * Which side of a battle holds the advantage: neither, player 1, player 2 or both.
 */
namespace TelveVia
{
	public enum BattleAdvantage
	{
		None,
		Player1,
		Player2,
		Both
	}
}
