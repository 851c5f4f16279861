/*
 * Names the six modes an action can be in during a ship battle.
 */
namespace ShipBattle
{
	public enum ActionMode
	{
		CoolingDown,
		Charging,
		Ready,
		Active,
		AbilityActive,
		UsedUp
	}
}
