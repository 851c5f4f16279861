/*
 * Kinds of ship battle ability. COUNT follows the last one, so its value, 13, is the number of
 * kinds.
 */
namespace ShipBattle
{
	public enum AbilityType
	{
		Boost,
		DirectAttack,
		RepairHull,
		RepairShield,
		AddToCritRate,
		AddToCritBonus,
		AddToShieldRegen,
		AddToAttackSpeedPercent,
		ForceCooldown,
		Overcharge,
		BoostBoarding,
		ReduceDamage,
		ReflectDamage,
		COUNT
	}
}
