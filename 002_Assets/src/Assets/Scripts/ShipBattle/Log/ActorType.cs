/*
 * Player and enemy, the two actors in the ShipBattle.Log namespace.
 */
namespace ShipBattle.Log
{
	public enum ActorType
	{
		Player,
		Enemy
	}
}
