/*
 * Queries a unit's actions: whether an active action gives a bonus type, and the shortest wait
 * until an action granting a status is ready.
 */
using UnityEngine;

namespace ShipBattle.Behaviors.Extensions {
	internal static class UnitExtensions {
		public static bool HasActiveAction(this ShipBattleUnit unit, CondensedStatType type) {
			foreach (var action in unit.actions) {
				if (action.Active && action.Action.bonusType == type) {
					return true;
				}
			}

			return false;
		}

		public static float TimeUntilStatus(this ShipBattleUnit unit, UnitStatus status) {
			// Stays float.MaxValue when no action grants the status.
			var result = float.MaxValue;
			foreach (var action in unit.actions) {
				if (action.Status == status) {
					result = Mathf.Min(result, action.TimeUntilReady());
				}
			}

			return result;
		}
	}
}
