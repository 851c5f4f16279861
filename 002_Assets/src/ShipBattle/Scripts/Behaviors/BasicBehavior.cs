/*
 * Picks the first ready or charging action, in the unit's order, whose bonus type has no active
 * action already; null if none qualifies.
 */
using ShipBattle.Behaviors.Extensions;

namespace ShipBattle.Behaviors {
	internal class BasicBehavior : IBehavior {
		private readonly ShipBattleUnit _unit;

		internal BasicBehavior(ShipBattleUnit unit) {
			_unit = unit;
		}

		public ActionState SelectAction() {
			foreach (var state in _unit.actions) {
				if (state.Ready && !_unit.HasActiveAction(state.Action.bonusType)) {
					return state;
				}
			}
			return null;
		}
	}
}
