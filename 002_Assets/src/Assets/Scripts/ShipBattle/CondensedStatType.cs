/*
 * The three stat kinds that IStatBase.CondensedWithBonus takes to select a stat.
 */
namespace ShipBattle
{
	public enum CondensedStatType
	{
		Attack,
		Evasion,
		Accuracy
	}
}
