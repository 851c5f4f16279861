/*
 * Helpers for timing actions: round-trip time is duration plus cooldown, and IsUsefulYet says
 * whether an ability would help the unit now.
 */
using UnityEngine;

namespace ShipBattle.Behaviors.Extensions {
	internal static class ActionStateExtensions {
		public static float RoundTripTime(this UnitAction action) => action.duration + action.cooldown;

		/// <summary>
		/// The percent passed is 100 minus the ability amount capped at 30; amount 50 passes 70.
		/// </summary>
		private static int RepairTarget(int max, int abilityAmount) =>
			ShipBattleUnit.MultiplyByPercent(max, 100 - Mathf.Min(30, abilityAmount));

		public static bool IsUsefulYet(this Ability ability, ShipBattleUnit unit, int amount) {
			switch (ability.type) {
				case AbilityType.RepairHull:
					return unit.Hull <= RepairTarget(unit.MaxHull, amount);
				case AbilityType.RepairShield:
					return unit.Shields <= RepairTarget(unit.MaxShields, amount);
				case AbilityType.ForceCooldown:
					return unit.EnemyActionsCanCooldown();
				case AbilityType.Overcharge:
					return unit.CooldownsCanSpeedUp();
				// Ability types not listed count as always useful.
				default:
					return true;
			}
		}
	}
}
