/*
 * Pairs the player's and the enemy's ship statistics.
 */
namespace ShipBattle.Stats {
	public sealed class BattleStatistics {
		public ShipStats player;
		public ShipStats enemy;
	}
}
