/*
 * Simulates one side of a real-time ship battle. Each frame, Update ticks the unit's actions,
 * recomputes stats when any of them changed, counts down to the next shot and applies queued hits
 * whose deadline has passed. Shields and hull are stored lazily, as a base value plus a regen rate
 * times the time since the last update, so code that changes a rate or a stored value first bakes
 * the elapsed regen into the base. Shots roll hit and crit on a seeded XorShift32 and queue a
 * WeaponHit on the enemy, which applies it through ProcessHit. Two units point at each other
 * through SetEnemy, which must run before Update, and many methods read or change the enemy's
 * state directly.
 */
using System;
using System.Collections.Generic;
using TelveVia;
using ShipBattle;
using ShipBattle.Log;
using ShipBattle.Stats;
using UnityEngine;
using Logger = ShipBattle.Log.Logger;
using Random = UnityEngine.Random;

public class ShipBattleUnit : IStatBase
{
    private readonly UnitSpec _spec;
    private readonly BattleConfig _config;
    /// <summary>
    /// Raw stats left over after converting spec.stats to condensed form and back. RecalculateStats
    /// adds the recomputed condensed values on top of this remainder, so raw detail lost by
    /// condensing is kept.
    /// </summary>
    private readonly RawStats _baseStats;
    private readonly CondensedStats _baseCondensed;
    /// <summary>
    /// Condensed base after every action's penalty. It is compared before and after each
    /// RecalculateStats to decide whether BaseStatsChanged fires.
    /// </summary>
    private CondensedStats _currentBaseCondensed;
    private RawStats _stats;
    private readonly SpaceShipModel _model;
    private readonly NewShipBattleUnitDisplay _display;
    private readonly XorShift32 _rng;
    private readonly Logger _log;
    private float _timeToNextAttack;
    /// <summary>
    /// Shield value as of _lastShieldUpdateTime; the current value adds the regen accrued since
    /// then.
    /// </summary>
    private int _baseShields;
    private float _lastShieldUpdateTime;
    private int _baseHull;
    private float _lastHullUpdateTime;
    /// <summary>
    /// Hull change per second, set only by SetBoardingDamage to the negative of the enemy's
    /// boarding damage, so it drains hull while the enemy boards.
    /// </summary>
    private int _hullRegenRate;
    private int _nextShotId;
    /// <summary>
    /// Hits queued by the enemy and not yet applied; CheckHitDeadlines applies any that outlive
    /// their deadline.
    /// </summary>
    private readonly List<WeaponHit> _pendingHits = new List<WeaponHit>();
    private readonly ShipStats.Reporter _statReporter = new ShipStats.Reporter();
    private UnitStatus _status;
    /// <summary>
    /// Statuses masked out of _status at the end of each RecalculateStats, until an action that
    /// grants them starts again.
    /// </summary>
    private UnitStatus _cancelledStatuses;
    private ShipBattleUnit _enemy;

    public readonly ActionState[] actions;

    public ShipBattleUnit(UnitSpec spec, SpaceShipModel model, BattleConfig config, Logger log,
        NewShipBattleUnitDisplay display)
    {
        _spec = spec;
        _config = config;
        _baseCondensed = spec.stats.ToCondensed(config);
        _currentBaseCondensed = _baseCondensed;
        _baseStats = spec.stats - _baseCondensed.ToRaw(config);
        _model = model;
        _log = log;
        _baseShields = _spec.shields;
        // Both regen clocks start now, so the first read shows the spec values with no regen.
        _lastShieldUpdateTime = _lastHullUpdateTime = Time.time;
        _baseHull = _spec.hull;
        // Seeded from the spec, so hit and crit rolls repeat for the same seed; attack timing uses
        // UnityEngine.Random instead.
        _rng = new XorShift32((uint)spec.seed);
        _display = display;

        // A null action list becomes an empty array, so loops over actions need no null check.
        if (_spec.actions != null)
        {
            actions = new ActionState[_spec.actions.Length];
            for (int i = 0; i < actions.Length; i++)
                actions[i] = new ActionState(_spec.actions[i], i, log);
        }
        else
        {
            actions = new ActionState[0];
        }

        // ScheduleNextAttack must follow this call because it reads the computed
        // _stats.attacksPerSecond; the enemy-dependent steps in RecalculateStats are null-guarded
        // because SetEnemy has not run yet.
        RecalculateStats();
        ScheduleNextAttack();
    }

    public event Action StatusChanged;
    public event Action BaseStatsChanged;

    /// <summary>
    /// Uses the lazily regenerated Hull, so a unit drained by boarding counts as dead before
    /// _baseHull reaches zero.
    /// </summary>
    public bool Dead => Hull <= 0;

    /// <summary>
    /// Reads 0 while the enemy holds ShieldsDisruptor, but the stored shield value is kept and
    /// shows again once suppression ends.
    /// </summary>
    public int Shields => ShieldsSuppressed() ? 0 : ShieldsIgnoringSuppression();

    public int ShieldsIgnoringSuppression()
    {
        // Example: base 50, regen 10 per second, 3 s elapsed gives 50 + 30 = 80, then clamped to
        // 0..maxShields; the cast truncates, so 2.9 points of regen count as 2.
        var elapsed = Time.time - _lastShieldUpdateTime;
        var regen = (int)(elapsed * ShieldRegen);
        return Mathf.Clamp(_baseShields + regen, 0, _spec.maxShields);
    }

    public int MaxShields => _spec.maxShields;

    public int Hull
    {
        get
        {
            var elapsed = Time.time - _lastHullUpdateTime;
            // Same lazy scheme as shields. A rate of -5 with 4 s elapsed reads base minus 20,
            // floored at 0.
            var regen = (int)(elapsed * _hullRegenRate);
            return Mathf.Clamp(_baseHull + regen, 0, _spec.maxHull);
        }
    }

    public int MaxHull => _spec.maxHull;

    /// <summary>
    /// There is no regen while suppressed or once stored shields are at or below 0, so emptied
    /// shields stay empty until something adds to them.
    /// </summary>
    private int ShieldRegen => ShieldsSuppressed() || _baseShields <= 0 ? 0 : _stats.shieldRegen;

    /// <summary>
    /// Must be called before the first Update, which dereferences the enemy without a null check.
    /// </summary>
    internal void SetEnemy(ShipBattleUnit enemy) => _enemy = enemy;

    public ShipStats CollectStats()
    {
        // Final hull is read lazily at collection time, so it includes any regen or drain up to
        // now.
        _statReporter.ReportIcon(_spec.icon);
        _statReporter.ReportFinalHull(Hull, _spec.maxHull);
        return _statReporter.Collect();
    }

    public void Update()
    {
        // Dead while _baseHull is still positive means boarding drain emptied the hull without
        // being baked. ForceHullRegen stores the 0, so this branch does not repeat.
        var isDead = Dead;
        if (isDead && _baseHull > 0)
        {
            ForceHullRegen();
            OnDeath();
        }

        // Neither side acts once either one is dead.
        if (isDead || _enemy.Dead)
            return;

        // Only when some action changed state. Stats are recomputed, and if that flipped this
        // unit's ShieldsDisruptor effect on the enemy, the enemy's shield regen clock is reset at
        // the moment of the change.
        if (TickActions())
        {
            var oldSuppression = _enemy.ShieldsSuppressed();
            RecalculateStats();
            TryEndActions();

            if (oldSuppression != _enemy.ShieldsSuppressed())
                _enemy.ForceShieldRegen();
        }

        // Once the timer passes 0, a shot fires and PerformAttack schedules the next, so at most
        // one regular shot fires per frame.
        _timeToNextAttack -= Time.deltaTime;
        if (_timeToNextAttack <= 0) PerformAttack();

        CheckHitDeadlines();

        // The display is refreshed only while a value is moving; values that are not moving were
        // pushed when they last changed.
        if (ShieldRegen != 0)
            _display.UpdateShields(Shields);
        else if (ShieldsSuppressed())
            _display.SuppressShields();

        if (_hullRegenRate != 0)
            _display.UpdateHull(Hull);
    }

    public void ExpectHit(WeaponHit hit) => _pendingHits.Add(hit);

    /// <summary>
    /// Runs on the attacking unit, called from the enemy's ProcessHit. Shields absorb first and the
    /// rest goes to hull, capped at what remains, with no reduceDamage applied. Example: 10
    /// reflected against 4 shields removes 4 shields and 6 hull.
    /// </summary>
    public void ProcessReflectedDamage(int hitId, int enemyDamage, int reflectedDamage)
    {
        int deliveredToShields = Mathf.Min(Shields, reflectedDamage);
        AddToShields(-deliveredToShields);

        int deliveredToHull = Mathf.Min(Hull, reflectedDamage - deliveredToShields);
        AddToHull(-deliveredToHull);

        _statReporter.ReportDamageDealt(reflectedDamage);
        _log.LogReflected(hitId, enemyDamage, reflectedDamage, ShieldsSuppressed());

        if (Dead)
            OnDeath();
    }

    /// <summary>
    /// Returns false when dead, when the hit is null or when it was already processed. The
    /// processed flag makes a second call for the same hit change nothing.
    /// </summary>
    public bool ProcessHit(WeaponHit hit)
    {
        if (Dead || hit == null)
            return false;

        _pendingHits.Remove(hit);

        if (hit.processed)
            return false;

        hit.processed = true;
        // The attacker's shield/hull split only labels the shot; both parts are summed and applied
        // here against current values.
        int attackerDamage = hit.hullDamage + hit.shieldDamage;

        // A zero-damage hit is marked processed and returns true, without logging or reflecting.
        if (attackerDamage == 0)
            return true;

        // Reflection is based on this full damage, before shields and reduction.
        int fullDamage = attackerDamage;

        // reflect?
        int reflectedDamage = MultiplyByPercent(attackerDamage, _stats.reflectDamage);

        // shields
        int deliveredToShields = Mathf.Min(Shields, attackerDamage);
        AddToShields(-deliveredToShields);

        // Example: 100 damage against 30 shields and 500 hull with reduceDamage 20. Shields lose
        // 30, the hull share is min(500, 70) = 70, and reduction brings it to 56; the -14
        // difference is reported below.
        int deliveredToHull = Mathf.Min(Hull, attackerDamage - deliveredToShields);
        int originalDeliveredToHull = deliveredToHull;
        deliveredToHull = MultiplyByPercent(deliveredToHull, 100 - _stats.reduceDamage);

        // Records the reduction as a negative amount on this unit's own reporter.
        if (deliveredToHull != originalDeliveredToHull)
            _statReporter.ReportDamageDealt(deliveredToHull - originalDeliveredToHull);

        AddToHull(-deliveredToHull);

        // The hit is rewritten with what actually landed, for the caller and the log.
        hit.shieldDamage = deliveredToShields;
        hit.hullDamage = deliveredToHull;

        _log.LogHit(hit.id, attackerDamage, ShieldsSuppressed(), deliveredToHull);

        if (Dead)
            OnDeath();

        // Reflection is sent after death handling, so a defender killed by this hit still
        // reflects.
        if (reflectedDamage > 0)
            _enemy.ProcessReflectedDamage(hit.id, fullDamage, reflectedDamage);

        return true;
    }

    /// <summary>
    /// True only if every bit of status is set, so a combined flag needs all of its parts.
    /// </summary>
    public bool HasStatus(UnitStatus status) => (_status & status) == status;

    public void AddStatus(UnitStatus status) => _status |= status;

    public void RemoveStatus(UnitStatus status) => _status &= ~status;

    /// <summary>
    /// Adds the bonus in condensed units, converts the sum to raw to add the spec's raw bonus for
    /// that type, then converts back to condensed.
    /// </summary>
    public int CondensedWithBonus(CondensedStatType type, int bonus)
    {
        int intermediate = _currentBaseCondensed.Get(type) + bonus;
        int asRaw = _config.CondensedToRaw(intermediate) + _spec.bonuses.Get(type);
        return _config.RawToCondensed(asRaw);
    }

    #region Death

    private void OnDeath()
    {
        if (_model != null)
            _model.Death(7f);
    }

    #endregion

    #region Actions

    private void CheckHitDeadlines()
    {
        float now = Time.time;

        // Walks backwards because ProcessHit removes the hit from _pendingHits; a forward loop
        // would skip the element after each removal.
        for (int i = _pendingHits.Count - 1; i >= 0; i--)
        {
            WeaponHit hit = _pendingHits[i];
            if (hit.deadline < now)
                ProcessHit(hit);
        }
    }

    private bool TickActions()
    {
        bool dirty = false;

        // Ticks every action without stopping at the first change, so each one advances every
        // frame.
        foreach (var action in actions)
            if (action.Tick())
                dirty = true;

        return dirty;
    }

    private void TryEndActions()
    {
        foreach (var action in actions)
            action.TryLogEnd();
    }

    public void StartAction(int index)
    {
        // Captured before anything changes, so the end of the method can detect a flip in the
        // enemy's shield suppression.
        bool oldSuppression = _enemy.ShieldsSuppressed();

        ActionState action = actions[index];
        action.StartActive(this);

        // Starting any action cancels this unit's cloak, and the action's own status is then
        // uncancelled, so an action that grants Cloak still cloaks. Swapping these two calls would
        // leave that cloak cancelled.
        CancelStatus(UnitStatus.Cloak);
        UncancelStatus(action.Action.status);

        // Stats are recomputed before the ability fires, so effects such as a direct attack use
        // the new stats and statuses.
        RecalculateStats();
        action.LogStart();

        if (action.AbilityActive)
            OnAbilityActive(action);

        if (oldSuppression != _enemy.ShieldsSuppressed())
            _enemy.ForceShieldRegen();
    }

    #endregion

    #region Stats

    /// <summary>
    /// Widens to long so large products don't overflow, and the division truncates toward zero: 7
    /// at 50% gives 3, and -7 gives -3.
    /// </summary>
    public static int MultiplyByPercent(int baseValue, int percent) => (int)((long)baseValue * percent / 100);

    private void CancelStatus(UnitStatus status)
    {
        _cancelledStatuses |= status;
    }

    private void UncancelStatus(UnitStatus status)
    {
        _cancelledStatuses &= ~status;
    }

    /// <summary>
    /// A cloak on either side stops this unit's shots.
    /// </summary>
    private bool FireSuppressed() => HasStatus(UnitStatus.Cloak) || _enemy.HasStatus(UnitStatus.Cloak);

    /// <summary>
    /// This unit's shields are suppressed by the enemy's ShieldsDisruptor status, not by its own.
    /// </summary>
    private bool ShieldsSuppressed() => _enemy.HasStatus(UnitStatus.ShieldsDisruptor);

    public bool EnemyIsCloaked() => _enemy.HasStatus(UnitStatus.Cloak);

    #endregion

    #region Attack

    private void OnAbilityActive(ActionState action)
    {
        Ability ability = action.Ability;

        // Ability types not listed here do nothing on activation.
        switch (ability.type)
        {
            case AbilityType.DirectAttack:
                PerformAttack(action.Index);
                break;
            case AbilityType.RepairHull:
                RepairHull(action.Index);
                break;
            case AbilityType.RepairShield:
                RepairShield(action.Index);
                break;
            case AbilityType.ForceCooldown:
                ForceCooldown(action.Index);
                break;
            case AbilityType.Overcharge:
                Overcharge(action.Index);
                break;
        }
    }

    /// <summary>
    /// Bakes the regen accrued so far into the stored value, then applies delta clamped to
    /// 0..maxShields and restarts the regen clock.
    /// </summary>
    private void AddToShields(int delta)
    {
        if (delta != 0)
        {
            _statReporter.ReportShieldsRecovered(delta);

            int recovered = Shields;
            int change = recovered - _baseShields;

            if (change != 0)
            {
                _statReporter.ReportShieldsRecovered(change);
                _log.LogShieldRegen(change);
            }

            _baseShields = Mathf.Clamp(recovered + delta, 0, _spec.maxShields);
            _lastShieldUpdateTime = Time.time;
            _display.UpdateShields(_baseShields);
        }
        else if (ShieldsSuppressed())
        {
            // With no delta while suppressed, only the regen clock moves; stored shields are kept
            // for when suppression ends.
            if (ShieldsIgnoringSuppression() <= 0)
                return;

            int change = ShieldsIgnoringSuppression() - _baseShields;

            if (change != 0)
                _log.LogShieldRegen(0);

            _lastShieldUpdateTime = Time.time;
        }
    }

    private void ForceShieldRegen()
    {
        // Acts only once game time has advanced past the last update, so repeated calls in one
        // frame do nothing.
        if (Time.time > _lastShieldUpdateTime)
        {
            // While suppressed, no regen is stored and the clock just restarts.
            if (ShieldsSuppressed())
            {
                _log.LogShieldRegen(0);
                _lastShieldUpdateTime = Time.time;
            }
            else
            {
                int recovered = Shields;
                int change = recovered - _baseShields;
                _statReporter.ReportShieldsRecovered(change);
                _log.LogShieldRegen(change);
                _baseShields = Mathf.Clamp(recovered, 0, _spec.maxShields);
                _lastShieldUpdateTime = Time.time;
                _display.UpdateShields(_baseShields);
            }
        }
    }

    /// <summary>
    /// Same bake-then-apply pattern as AddToShields. A zero delta does nothing and leaves the clock
    /// running.
    /// </summary>
    private void AddToHull(int delta)
    {
        if (delta != 0)
        {
            int recovered = Hull;
            int change = recovered - _baseHull;

            if (change != 0)
                OnHullRegen(change);

            _baseHull = Mathf.Clamp(recovered + delta, 0, _spec.maxHull);
            _lastHullUpdateTime = Time.time;
            _display.UpdateHull(_baseHull);
        }
    }

    /// <summary>
    /// Drain is stored as a negative regen rate, so boarding damage 5 gives -5 hull per second.
    /// Hull accrued at the old rate is baked first, so the new rate is not applied to past time.
    /// </summary>
    private void SetBoardingDamage(int boardingDamage)
    {
        int newRegenRate = -boardingDamage;

        if (_hullRegenRate != newRegenRate)
        {
            ForceHullRegen();
            _hullRegenRate = newRegenRate;
        }
    }

    private void ForceHullRegen()
    {
        if (Time.time > _lastHullUpdateTime)
        {
            int recovered = Hull;
            int change = recovered - _baseHull;
            OnHullRegen(change);
            _baseHull = Mathf.Clamp(recovered, 0, _spec.maxHull);
            _lastHullUpdateTime = Time.time;
            _display.UpdateHull(_baseHull);
        }
    }

    /// <summary>
    /// Negative regen is boarding drain, so it is credited to the enemy as damage dealt.
    /// </summary>
    private void OnHullRegen(int hullRegenerated)
    {
        _log.LogHullRegen(hullRegenerated);

        if (hullRegenerated < 0 && _enemy != null)
            _enemy._statReporter.ReportDamageDealt(-hullRegenerated);
    }

    /// <summary>
    /// Based on the spec's raw attack, not the modified stats. Example: attack 200 with
    /// boardingDamage 3 and boardingBonus 2 gives 10 per second.
    /// </summary>
    private int OutgoingBoardingDamage()
    {
        return HasStatus(UnitStatus.Boarding)
            ? MultiplyByPercent(_spec.stats.attack, _config.boardingDamage + _stats.boardingBonus)
            : 0;
    }

    /// <summary>
    /// Rebuilds _stats and _status from scratch. Penalties lower the condensed base, active actions
    /// merge their bonuses and statuses, boarding may be blocked, and raw bonuses and then
    /// penalties follow. The changes are then pushed to the display, events, model and enemy.
    /// </summary>
    private void RecalculateStats()
    {
        var newBaseStats = _baseStats;

        // Old values are captured before _status is reset, because the boarding rules below depend
        // on them.
        var oldStatuses = _status;
        var oldBlockedBoarding = HasStatus(UnitStatus.BoardingBlocked);
        var oldBoarding = HasStatus(UnitStatus.Boarding);
        var oldCloak = _enemy?.HasStatus(UnitStatus.Cloak) ?? false;
        _status = UnitStatus.None;
        var oldBase = _currentBaseCondensed;
        _currentBaseCondensed = _baseCondensed;

        // base stats affected by ability penalties
        foreach (var action in actions)
            action.ApplyPenalty(ref _currentBaseCondensed);

        var bonusCondensed = _currentBaseCondensed;

        foreach (var action in actions)
        {
            if (action.Active)
            {
                UnitAction unitAction = action.Action;
                bonusCondensed.Merge(_currentBaseCondensed.WithBonus(unitAction.bonusType,
                    action.BonusAmount()));
                _status |= unitAction.status;
            }
        }

        // Boarding block
        if (oldBlockedBoarding && HasStatus(UnitStatus.Boarding))
        {
            // Once blocked, boarding stays blocked for as long as an action keeps requesting it,
            // and clears only when the request stops.
            RemoveStatus(UnitStatus.Boarding);
            AddStatus(UnitStatus.BoardingBlocked);
        }
        else if (oldCloak && HasStatus(UnitStatus.Boarding) && !oldBoarding)
        {
            // Boarding that starts while the enemy was cloaked is blocked instead of started.
            RemoveStatus(UnitStatus.Boarding);
            AddStatus(UnitStatus.BoardingBlocked);
        }

        // Raw stats are the remainder from construction plus the bonused condensed stats, the
        // spec's raw bonuses and status bonuses such as the Position crit bonus.
        newBaseStats += bonusCondensed.ToRaw(_config);
        newBaseStats += _spec.bonuses;
        newBaseStats += StatusBonuses();

        // computed bonuses
        foreach (var action in actions)
            action.ApplyRawBonus(ref newBaseStats);

        // computed penalties
        foreach (var action in actions)
            action.ApplyRawPenalty(ref newBaseStats);

        // Shields are baked at the old regen rate before _stats changes it.
        if (newBaseStats.shieldRegen != _stats.shieldRegen)
            ForceShieldRegen();

        _stats = newBaseStats;
        var newStats = _stats.ToCondensed(_config);

        _display.UpdateStats(newStats, true);

        // Cancelled statuses are removed only after the stats above were computed.
        _status &= ~_cancelledStatuses;

        if (oldStatuses != _status)
            OnStatusChanged();

        if (oldBase != _currentBaseCondensed)
            OnBaseStatsChanged();

        if (_model != null)
            _model.SetStatusFX(_status);

        if (_enemy != null)
        {
            // Each recalculation sends this unit's boarding damage to the enemy as its hull drain
            // rate; SetBoardingDamage ignores an unchanged value.
            _enemy.SetBoardingDamage(OutgoingBoardingDamage());
            if (_enemy._model != null)
                _enemy._model.SetBoarded(HasStatus(UnitStatus.Boarding));
        }
    }

    private RawStats StatusBonuses()
    {
        var ret = new RawStats();

        if (HasStatus(UnitStatus.Position))
            ret.critRate += _config.positionBonus;

        return ret;
    }

    private void RepairHull(int index)
    {
        int amount = MultiplyByPercent(_spec.maxHull, AbilityAmountFor(index));
        AddToHull(amount);
        _log.LogHullRepair(index, amount);
        if (_model != null)
            _model.RepairHullFor(1.5f);
    }

    private void RepairShield(int index)
    {
        int amount = ShieldsSuppressed() ? 0 : MultiplyByPercent(_spec.maxShields, AbilityAmountFor(index));

        AddToShields(amount);
        _log.LogShieldRepair(index, amount);

        if (amount > 0 && _model != null)
            _model.RepairShieldsFor(1.5f);
    }

    private void OnStatusChanged()
    {
        _display.UpdateStatuses(_status);
        StatusChanged?.Invoke();
    }

    private void OnBaseStatsChanged()
    {
        BaseStatsChanged?.Invoke();
    }

    #endregion

    #region Accuracy

    private void ScheduleNextAttack()
    {
        // Example: 2 attacks per second gives 0.5 s, randomised to between 0.4 and 0.6 s. 0
        // attacks per second gives an infinite interval, so no regular shot fires.
        var attackInterval = 1f / _stats.attacksPerSecond;
        var randomFactor = 1f + Random.Range(-0.2f, 0.2f);
        _timeToNextAttack = attackInterval * randomFactor;
    }

    private float ChanceToHit()
    {
        var attackerAccuracy = _stats.accuracy;
        var defenderEvasion = _enemy._stats.evasion;

        // Zero evasion with positive accuracy always hits. Otherwise a logistic curve over
        // accuracy divided by evasion gives the chance: 0.5 when the ratio equals sigmoidMidpoint,
        // changing faster with a larger sigmoidSteepness. With both at 0, the ratio is taken as 1.
        if (defenderEvasion == 0 && attackerAccuracy > 0)
        {
            return 1;
        }

        var difficulty = defenderEvasion > 0 ? (float)attackerAccuracy / defenderEvasion : 1f;
        return 1f / (1f + Mathf.Exp(-_config.sigmoidSteepness * (difficulty - _config.sigmoidMidpoint)));
    }

    /// <summary>
    /// Hit and crit targets share the 0-10000 scale of Roll.
    /// </summary>
    private int HitTarget() => (int)(10000 * ChanceToHit());

    private int CritTarget() => _config.ComputeCritChance(_stats.critRate);

    private int Roll() => (int)_rng.GenerateUpTo(10000);

    #endregion

    #region Secondary Abilities OnTick/Start

    private int AbilityAmountFor(int index)
    {
        return actions[index].AbilityAmount;
    }

    /// <summary>
    /// Forces a cooldown on every enemy action.
    /// </summary>
    private void ForceCooldown(int index)
    {
        for (int i = 0; i < _enemy.actions.Length; i++)
            _enemy.actions[i].ForceCooldown();

        _log.LogForceCooldown(index);
    }

    private void Overcharge(int index)
    {
        int amount = AbilityAmountFor(index);

        for (int i = 0; i < actions.Length; i++)
            actions[i].AdjustCooldown(amount);

        _log.LogOvercharge(index, amount);
    }

    public bool EnemyActionsCanCooldown()
    {
        int active = 0;

        for (int i = 0; i < _enemy.actions.Length; i++)
            if (_enemy.actions[i].CanForceCooldown())
                active++;

        return active > 0;
    }

    public bool CooldownsCanSpeedUp()
    {
        int active = 0;

        for (int i = 0; i < actions.Length; i++)
            if (actions[i].CanBeSpedUp())
                active++;

        return active > 0;
    }

    #endregion

    /// <summary>
    /// -1 means a regular shot; an action index marks a direct attack, which skips rescheduling so
    /// the regular timer keeps its own pace.
    /// </summary>
    private void PerformAttack(int directAttackIndex = -1)
    {
        // Without a model nothing fires and no new delay is scheduled, so the call repeats next
        // frame.
        if (_model == null)
            return;

        var report = new FireEvent();
        // Pre-increment makes shot ids start at 1.
        var hit = new WeaponHit() { id = ++_nextShotId };
        report.shotId = hit.id;
        report.directAttackAction = directAttackIndex;

        if (!report.IsDirectAttack)
            ScheduleNextAttack();

        // We're stealthed or the enemy is stealthed
        report.suppressed = FireSuppressed();

        // A suppressed shot is only logged: there is no hit, no stat report and no weapon effect.
        if (report.suppressed)
        {
            _log.LogFire(report);
            return;
        }

        hit.useSuper = report.IsDirectAttack;

        report.hitTarget = HitTarget();
        report.hitRoll = Roll();

        if (report.IsHit)
        {
            var attack = _stats.attack;

            if (report.IsDirectAttack)
            {
                attack = MultiplyByPercent(attack, AbilityAmountFor(directAttackIndex));
            }

            report.critTarget = CritTarget();
            report.critRoll = Roll();

            if (report.IsCritical)
            {
                hit.critical = true;
                // Integer division: critDamage 5000 gives a bonus of 50, so an attack of 120
                // becomes 180.
                hit.critBonus = _stats.critDamage / 100;
                attack = MultiplyByPercent(attack, 100 + hit.critBonus);
            }

            report.damage = attack;

            // Labels the whole attack as shield or hull damage, depending on whether the enemy's
            // current shields cover all of it.
            if (_enemy.Shields >= attack)
                hit.shieldDamage = attack;
            else
                hit.hullDamage = attack;

            // If the hit has not been processed by then, the enemy applies it 2 s later through
            // CheckHitDeadlines.
            hit.deadline = Time.time + 2;
            _enemy.ExpectHit(hit);
        }

        // A miss still fires a visible shot, whose hit carries no damage and was never queued on
        // the enemy.
        var shot = new SpaceShipModel.WeaponShot() { weaponType = BattleWeaponType.Both, hit = hit };

        _log.LogFire(report);
        _statReporter.ReportAttack(report);

        if (report.IsDirectAttack)
            _model.FireSuperWeapons(_enemy._model, shot);
        else
            _model.FireWeapon(_enemy._model, shot);
    }
}
