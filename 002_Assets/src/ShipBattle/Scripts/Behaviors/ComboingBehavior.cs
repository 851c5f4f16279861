using UnityEngine;
using ShipBattle.Behaviors.Extensions;

namespace ShipBattle.Behaviors {
	/// <summary>
	/// Picks actions after a random 0.2–0.6 s pause, skipping ones whose bonus or ability would be
	/// wasted.
	/// </summary>
	internal class ComboingBehavior : IBehavior {
		private const float MIN_DELAY = 0.2f;
		private const float MAX_DELAY = 0.6f;
		private readonly ShipBattleUnit _unit;
		private          float          _lastSelectTime;
		private          float          _nextDelay;

		internal ComboingBehavior(ShipBattleUnit unit) {
			_unit = unit;
			// Marking here makes even the first selection wait for a delay.
			MarkSelection();
		}

		private void MarkSelection() {
			_lastSelectTime = Time.time;
			_nextDelay = Random.Range(MIN_DELAY, MAX_DELAY);
		}

		private bool ShouldWaitForAbility(ActionState state) {
			var action = state.Action;
			var ability = action.ability;
			if (ability == null) {
				return false;
			}

			if (_unit.HasStatus(ability.condition)) {
				// Should wait if the ability isn't useful yet
				return !ability.IsUsefulYet(_unit, state.AbilityAmount);
			}
			// Should wait if the status is coming up soon, and will let the ability actually fire
			return _unit.TimeUntilStatus(ability.condition) <= action.RoundTripTime();
		}

		private bool WillOverlapUselessly(UnitAction action) {
			// If we aren't in that mode, or the ability is going to make use of it, don't bother
			if (!_unit.HasStatus(action.status)) {
				return false;
			}

			if (action.ability != null && _unit.HasStatus(action.ability.condition)) {
				return false;
			}

			// If the unit already has an action of the same type, and the status doesn't give us extra
			// effect, ignore it
			return _unit.HasActiveAction(action.bonusType);
		}

		/// <summary>
		/// Boarding actions are skipped while the enemy is cloaked.
		/// </summary>
		private bool WillBeBlocked(UnitAction action) {
			if (action.status == UnitStatus.Boarding && _unit.EnemyIsCloaked()) {
				return true;
			}

			return false;
		}

		private bool ShouldSelectAction(ActionState state) {
			var action = state.Action;
			if (!state.Ready) {
				return false;
			}

			// The same delay also applies after an action becomes ready, so it isn't taken on the
			// very frame it's available.
			if (state.TimeInMode < _nextDelay) {
				return false;
			}

			if (WillOverlapUselessly(action)) {
				return false;
			}

			if (ShouldWaitForAbility(state)) {
				return false;
			}

			if (WillBeBlocked(action)) {
				return false;
			}

			return true;
		}

		public ActionState SelectAction() {
            float time = Time.time - _lastSelectTime;
			if (time < _nextDelay) {
				return null;
			}

			foreach (var state in _unit.actions) {
				if (ShouldSelectAction(state)) {
					// The delay is re-rolled only when something is chosen. Otherwise every call
					// checks again.
					MarkSelection();
					return state;
				}
			}

			return null;
		}
	}
}
