/*
 * Runs one unit action through a timed cycle of modes. It starts cooling down for the action's
 * initial cooldown, then either charges through phases or becomes ready, becomes active or
 * ability-active when StartActive is called, and afterwards cools down again or is used up once
 * its limit is reached. Tick must be called repeatedly; it moves to the next mode only after the
 * current mode's end time has passed. Cooldown, duration and amounts are read from the current
 * charge phase, with the action's own value passed to GetOr.
 */
using System;
using UnityEngine;

namespace ShipBattle {
	public class ActionState {
		private readonly UnitAction _action;
		private readonly Ability    _ability;
		private readonly int        _index;
		private readonly Log.Logger _log;

		private ActionMode _mode;
		/// <summary>
		/// Start and end are Time.time stamps written by StartMode; _originalTime is the mode's
		/// full length and is the divisor in PercentTimeRemaining.
		/// </summary>
		private float      _stateStart;
		private float      _stateEnd;
		private float      _originalTime;
		/// <summary>
		/// Set when an active period ends and cleared by TryLogEnd, so each end is logged at most
		/// once.
		/// </summary>
		private bool       _shouldLogEnd;
		/// <summary>
		/// Only incremented, in StartActive; AtUseLimit and UsesRemaining compare it with the
		/// action's limit.
		/// </summary>
		private int        _activationCount;
		/// <summary>
		/// Charge phase index: CompleteCharge raises it by one, and EndActive and ForceCooldown
		/// reset it to 0.
		/// </summary>
		private int        _phase;

		public ActionState(UnitAction action, int index, Log.Logger log) {
			_action = action;
			_ability = action.ability;
			_index = index;
			_log = log;
			// A new action is not usable at once; it first waits out the initial cooldown.
			StartInitialCooldown();
		}

		/// <summary>
		/// Raised by SetPhase only when the phase value really changes.
		/// </summary>
		public event Action ChargePhaseChanged;

		public string     Name          => _action.name;
		public ActionMode Mode          => _mode;
		public int        Index         => _index;
		public UnitStatus Status        => _action.status;
		public float      TimeRemaining => Mathf.Max(0, _stateEnd - Time.time);

		/// <summary>
		/// Example: 3 seconds left of a 12 second cooldown gives 0.25.
		/// </summary>
		public float PercentTimeRemaining => TimeRemaining / _originalTime;

		public bool    Active        => _mode == ActionMode.Active || _mode == ActionMode.AbilityActive;
		public bool    AbilityActive => _mode == ActionMode.AbilityActive;
		/// <summary>
		/// Charging counts as ready, so an action can be started before its next phase finishes
		/// charging.
		/// </summary>
		public bool    Ready         => _mode == ActionMode.Ready || _mode == ActionMode.Charging;
		public UnitAction Action => _action;
		public Ability    Ability       => _ability;
		public CondensedStatType BonusType => _action.bonusType;
		private  ChargePhase CurrentPhase => _action.GetPhase(_phase);
		public   int         ChargePhase  => _phase;
		public   int         ChargePhaseCount => _action.PhaseCount;

		public float TimeInMode => Time.time - _stateStart;

		private float Cooldown => CurrentPhase.cooldown.GetOr(_action.cooldown);

		private float Duration => CurrentPhase.duration.GetOr(_action.duration);

		private int BaseBonusAmount => CurrentPhase.bonusAmount.GetOr(_action.bonusAmount);

		private int PenaltyAmount => CurrentPhase.penaltyAmount.GetOr(_action.penalty.amount);

		public int AbilityAmount => CurrentPhase.abilityAmount.GetOr(_ability.amount);

		public bool AbilityWillFire(ShipBattleUnit unit) => _ability != null && unit.HasStatus(_ability.condition);

		public bool ShouldCutCamera() {
			return _action.status == UnitStatus.Position || (AbilityActive && HasAbilityType(AbilityType.DirectAttack));
		}

		/// <summary>
		/// Returns -1 when there is no limit; with a limit of 3 after one activation it returns 2.
		/// </summary>
		public int UsesRemaining() {
			if (!_action.HasLimit) {
				return -1;
			}

			return _action.limit - _activationCount;
		}

		/// <summary>
		/// While active, the remaining active time is added to the action's base cooldown; 2
		/// seconds left plus a 10 second cooldown gives 12.
		/// </summary>
		public float TimeUntilReady() {
			switch (_mode) {
				case ActionMode.Ready:
				case ActionMode.Charging:
					return 0;
				case ActionMode.Active:
				case ActionMode.AbilityActive:
					return TimeRemaining + _action.cooldown;
				case ActionMode.CoolingDown:
					return TimeRemaining;
				case ActionMode.UsedUp:
					return float.MaxValue;
				default:
					return float.MaxValue;
			}
		}

		/// <summary>
		/// Ready and UsedUp have no end time and never expire here; any other mode changes once
		/// TimeRemaining reaches 0, and true reports that a change was made.
		/// </summary>
		internal bool Tick() {
			if (InIndefiniteLengthMode()) {
				return false;
			}

			if (TimeRemaining > 0) {
				return false;
			}

			switch (_mode) {
				case ActionMode.Active:
				case ActionMode.AbilityActive:
					EndActive();
					break;
				case ActionMode.CoolingDown:
					StartReady();
					break;
				case ActionMode.Charging:
					CompleteCharge();
					break;
			}

			return true;
		}

		/// <summary>
		/// The ability amount is added only for Boost abilities; base 20 plus ability 10 gives 30.
		/// </summary>
		public int ExpectedBonus(bool useAbility) {
			if (useAbility && HasAbilityType(AbilityType.Boost)) {
				return BaseBonusAmount + AbilityAmount;
			}

			return BaseBonusAmount;
		}

		public void TryLogEnd() {
			if (_shouldLogEnd) {
				_log.LogActionEnd(_index);
				_shouldLogEnd = false;
			}
		}

		/// <summary>
		/// The phase is raised before StartReady, so StartReady sees the new phase. With PhaseCount
		/// 2, phases 1 and 2 are each charged, and after phase 2 the action becomes Ready.
		/// </summary>
		private void CompleteCharge() {
			SetPhase(_phase + 1);
			StartReady();
		}

		private void StartReady() {
			if (_phase < _action.PhaseCount) {
				var nextPhase = _action.GetPhase(_phase + 1);
				StartMode(ActionMode.Charging, nextPhase.chargeTime);
			} else {
				StartMode(ActionMode.Ready);
			}
		}

		/// <summary>
		/// Cooldown is read before SetPhase(0), so the cooldown of the phase the action was used at
		/// applies.
		/// </summary>
		private void EndActive() {
			_shouldLogEnd = true;
			if (AtUseLimit()) {
				StartMode(ActionMode.UsedUp);
			} else {
				StartMode(ActionMode.CoolingDown, Cooldown);
			}

			SetPhase(0);
		}

		private void StartInitialCooldown() => StartMode(ActionMode.CoolingDown, _action.initialCooldown);

		/// <summary>
		/// The default duration of 0 suits Ready and UsedUp, which Tick never ends.
		/// </summary>
		private void StartMode(ActionMode mode, float duration = 0) {
			var now = Time.time;
			_stateStart = now;
			_stateEnd = now + duration;
			_originalTime = duration;
			_mode = mode;
		}

		/// <summary>
		/// Shifting both stamps earlier cuts TimeRemaining while _originalTime stays unchanged.
		/// With 6 of 10 seconds left, 2 leaves 4, and the percentage drops to 0.4. Ready and active
		/// modes are ignored.
		/// </summary>
		public void AdjustCooldown(int numberOfSeconds) {
			switch (_mode) {
				case ActionMode.Ready:
				case ActionMode.Active:
				case ActionMode.AbilityActive:
					return;
			}

			_stateStart -= numberOfSeconds;
			_stateEnd   -= numberOfSeconds;
		}

		private bool AtUseLimit() => _action.HasLimit && _activationCount >= _action.limit;

		private bool InIndefiniteLengthMode() => _mode == ActionMode.Ready || _mode == ActionMode.UsedUp;

		/// <summary>
		/// Restarts a full cooldown at the current phase's length, then drops the phase to 0;
		/// active and UsedUp modes are left as they are.
		/// </summary>
		public void ForceCooldown() {
			switch (_mode) {
				case ActionMode.Active:
				case ActionMode.AbilityActive:
					break;
				case ActionMode.Ready:
				case ActionMode.Charging:
				case ActionMode.CoolingDown:
					StartMode(ActionMode.CoolingDown, Cooldown);
					SetPhase(0);
					break;
			}
		}

		public bool CanForceCooldown() {
			var result = false;
			switch (_mode) {
				case ActionMode.Active:
				case ActionMode.AbilityActive:
					break;
				case ActionMode.Ready:
				case ActionMode.Charging:
				case ActionMode.CoolingDown:
					result = true;
					break;
			}

			return result;
		}

		/// <summary>
		/// True only for Charging and CoolingDown, the timed modes that AdjustCooldown shifts and
		/// Tick later ends.
		/// </summary>
		public bool CanBeSpedUp() {
			var result = false;
			switch (_mode) {
				case ActionMode.Ready:
				case ActionMode.Active:
				case ActionMode.AbilityActive:
					break;
				case ActionMode.Charging:
				case ActionMode.CoolingDown:
					result = true;
					break;
			}

			return result;
		}

		private void SetPhase(int phase) {
			if (_phase != phase) {
				_phase = phase;
				ChargePhaseChanged?.Invoke();
			}
		}

		private bool HasAbilityType(AbilityType type) => _ability != null && _ability.type == type;

		/// <summary>
		/// Throws unless Ready or Charging. The count is raised first, so the limit check in
		/// EndActive includes this use. Whether the ability fires is decided once, here.
		/// </summary>
		internal void StartActive(ShipBattleUnit unit) {
			if (!Ready) {
				throw new ArgumentException("cannot become active if not ready");
			}

			_activationCount++;
			var mode = AbilityWillFire(unit) ? ActionMode.AbilityActive : ActionMode.Active;
			StartMode(mode, Duration);
		}

		public void LogStart() => _log.LogActionStart(_index, _phase);

		/// <summary>
		/// The ability's bonus is included only if the action started ability-active.
		/// </summary>
		internal int BonusAmount() => ExpectedBonus(AbilityActive);

		/// <summary>
		/// Works only while active; the three stat penalties are cast to CondensedStatType by
		/// underlying value, and other penalty types are ignored here.
		/// </summary>
		internal void ApplyPenalty(ref CondensedStats stats) {
			if (!Active || _action.penalty == null) {
				return;
			}

			var penalty = _action.penalty;
			switch (penalty.type) {
				case PenaltyType.Attack:
				case PenaltyType.Evasion:
				case PenaltyType.Accuracy:
					stats.AddPenalty((CondensedStatType) penalty.type, PenaltyAmount);
					break;
			}
		}

		/// <summary>
		/// Attack speed is scaled rather than added: an amount of 25 multiplies it by 1.25.
		/// </summary>
		internal void ApplyRawBonus(ref RawStats stats) {
			if (!AbilityActive) {
				return;
			}

			switch (_ability.type) {
				case AbilityType.AddToCritRate:
					stats.critRate += AbilityAmount;
					break;
				case AbilityType.AddToCritBonus:
					stats.critDamage += AbilityAmount;
					break;
				case AbilityType.AddToShieldRegen:
					stats.shieldRegen += AbilityAmount;
					break;
				case AbilityType.AddToAttackSpeedPercent:
					stats.attacksPerSecond *= (100 + AbilityAmount) / 100f;
					break;
				case AbilityType.BoostBoarding:
					stats.boardingBonus += AbilityAmount;
					break;
				case AbilityType.ReduceDamage:
					stats.reduceDamage += AbilityAmount;
					break;
				case AbilityType.ReflectDamage:
					stats.reflectDamage += AbilityAmount;
					break;
			}
		}

		internal void ApplyRawPenalty(ref RawStats stats) {
			if (!Active || _action.penalty == null) {
				return;
			}

			var penalty = _action.penalty;
			switch (penalty.type) {
				case PenaltyType.ShieldRegen:
					// The subtraction is capped at the current regen: regen 5 with a penalty of 8
					// gives 0.
					stats.shieldRegen -= Mathf.Min(stats.shieldRegen, PenaltyAmount);
					break;
			}
		}
	}
}
