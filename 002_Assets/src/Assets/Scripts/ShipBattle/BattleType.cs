/*
 * Five battle kinds, held in Battle.type and serialized with SerializeEnum.
 */
namespace ShipBattle
{
	public enum BattleType
	{
		Quest,
		Event,
		Pvp,
		Skirmish,
		ClientTest
	}
}
