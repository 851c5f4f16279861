/*
 * The eleven kinds of event in the ShipBattle.Log namespace.
 */
namespace ShipBattle.Log
{
	public enum EventType
	{
		Fire,
		Hit,
		ActionStart,
		ActionEnd,
		ShieldRegen,
		HullRegen,
		RepairHull,
		RepairShield,
		ForceCooldown,
		Overcharge,
		DamageReflection
	}
}
