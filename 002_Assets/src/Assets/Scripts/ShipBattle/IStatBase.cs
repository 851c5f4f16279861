/*
 * One method: a condensed stat of the given type, given a bonus.
 */
namespace ShipBattle
{
	public interface IStatBase
	{
		int CondensedWithBonus(CondensedStatType type, int bonus);
	}
}
