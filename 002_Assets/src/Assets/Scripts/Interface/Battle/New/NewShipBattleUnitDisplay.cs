/*
 * Shows one unit in a ship battle: shield and hull bars, attack, evasion and accuracy readouts, an
 * optional name, and a row of status icons. Set fills these from a UnitSpec without animation, and
 * later Update calls animate the changes. Stat changes are found by comparing against the previous
 * CondensedStats, and statuses by diffing flag sets. A changed stat plays a particle burst and a
 * scale punch, and a frozen stat is not redrawn until ThawStat.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ShipBattle;

public class NewShipBattleUnitDisplay : MonoBehaviour {
    const float ANIMATE_TIME = 0.75f;

    public ShipBattleBar shieldBar;
    public ShipBattleBar hullBar;

    public BattleStat attackStat;
    public BattleStat evasionStat;
    public BattleStat accuracyStat;

    public Transform atkFxHolder;
    public Transform evsFxHolder;
    public Transform accFxHolder;

    public GameObject statParticlePrefab;

    public RectTransform statusRoot;
    public ShipBattleStatusIcon statusIconPrefab;

    public TextMeshProUGUI characterName;

    /// <summary>
    /// Starting at -1 makes the first UpdateStats call redraw every readout, unless a stat is
    /// itself -1.
    /// </summary>
    CondensedStats _stats = new CondensedStats() { attack = -1, accuracy = -1, evasion = -1 };
    CondensedStats _oldStats;
    ShipBattle.UnitStatus _previousStatuses;

    /// <summary>
    /// Both arrays are indexed by casting CondensedStatType to int, so their three slots follow
    /// that enum's numeric values.
    /// </summary>
    bool[] _frozenStats = new bool[3];

    ParticleSystem[] _statParticles = new ParticleSystem[3];

    readonly List<ShipBattleStatusIcon> _statusIcons = new List<ShipBattleStatusIcon>();

    public void Start() {
        SetupParticles();
    }

    void SetupParticles() {
        _statParticles[0] = LoadParticles(atkFxHolder, statParticlePrefab);
        _statParticles[1] = LoadParticles(evsFxHolder, statParticlePrefab);
        _statParticles[2] = LoadParticles(accFxHolder, statParticlePrefab);
    }

    /// <summary>
    /// Each bar gets its max before its value. The stats shown are base plus bonuses, condensed
    /// with the config and drawn without animation.
    /// </summary>
    public void Set(UnitSpec spec, BattleConfig config) {
        shieldBar.SetMax(spec.maxShields);
        hullBar.SetMax(spec.maxHull);

        shieldBar.value = spec.shields;
        hullBar.value = spec.hull;

        UpdateStats((spec.stats + spec.bonuses).ToCondensed(config), false);
    }

    /// <summary>
    /// Each stat gets its own particle instance, parented without keeping its world position and
    /// placed on this object's layer.
    /// </summary>
    ParticleSystem LoadParticles(Transform t, GameObject prefab) {
		var go = Instantiate(prefab);
        go.transform.SetParent(t, false);
        go.transform.Reset();
        go.layer = gameObject.layer;
        return go.GetComponent<ParticleSystem>();
    }

    #region Update Ship Stats

    /// <summary>
    /// Resetting _previousStatuses to None means the next UpdateStatuses call adds an icon for
    /// every status set at that time.
    /// </summary>
    public void Clear() {
        SetName(null);
        statusRoot.ClearChildren();
        _statusIcons.Clear();
        _previousStatuses = UnitStatus.None;
    }

    public void SetName(string name) {
        if (characterName != null) {
            characterName.text = name;
        }
    }


    /// <summary>
    /// Skips the animation when the bar already reads zero.
    /// </summary>
    public void SuppressShields() {
        if (shieldBar.value != 0) {
            shieldBar.AnimateTo(0);
        }
    }

    public void UpdateShields(int shields) {
        shieldBar.AnimateTo(shields);
    }

    public void UpdateHull(int hull) {
        hullBar.AnimateTo(hull);
    }

    public void FreezeStat(CondensedStatType stat) {
        _frozenStats[(int)stat] = true;
    }

    /// <summary>
    /// Redraws with animation from _stats, which UpdateStats keeps current even while the stat is
    /// frozen.
    /// </summary>
    public void ThawStat(CondensedStatType stat) {
        _frozenStats[(int)stat] = false;
        UpdateStat(stat, true);
    }

    /// <summary>
    /// _stats is replaced even for frozen stats, so a later ThawStat shows the newest value; only
    /// stats that differ from the previous set are redrawn.
    /// </summary>
    public void UpdateStats(CondensedStats stats, bool animate=true) {
        _oldStats = _stats;
        _stats = stats;
        // Update Stats
        if (_oldStats.attack != _stats.attack) {
            UpdateStat(CondensedStatType.Attack, animate);
        }
        if (_oldStats.accuracy != _stats.accuracy) {
            UpdateStat(CondensedStatType.Accuracy, animate);
        }
        if (_oldStats.evasion != _stats.evasion) {
            UpdateStat(CondensedStatType.Evasion, animate);
        }
    }

    public void UpdateStatuses(ShipBattle.UnitStatus statuses) {
        var allStatuses = ShipBattle.UnitStatusUtil.AllStatusesArray;
        // For example, previous A|B and new B|C give added C and removed A, so one icon is
        // created, one is destroyed, and B's icon stays.
        var added = statuses & ~_previousStatuses;
        foreach (var effect in allStatuses) {
            if ((added & effect) == effect) {
                AddStatus(effect);
            }
        }
        var removed = _previousStatuses & ~statuses;
        foreach (var effect in allStatuses) {
            if ((removed & effect) == effect) {
                RemoveStatus(effect);
            }
        }
        _previousStatuses = statuses;
    }

    bool IsFrozen(CondensedStatType stat) {
        return _frozenStats[(int)stat];
    }

    /// <summary>
    /// Any other value returns null, which UpdateStat treats as nothing to draw.
    /// </summary>
    public BattleStat DisplayForStat(CondensedStatType stat) {
        switch (stat) {
            case CondensedStatType.Accuracy:
                return accuracyStat;
            case CondensedStatType.Attack:
                return attackStat;
            case CondensedStatType.Evasion:
                return evasionStat;
        }
        return null;
    }


    void AnimateStatUpdate(BattleStat display, CondensedStatType stat) {
        var particles = _statParticles[(int)stat];
        particles.Play();

        // Killing running tweens and resetting the scale to one before punching keeps repeated
        // updates from compounding the scale.
        display.transform
            .DOKill(false);

        display.transform
            .localScale = Vector3.one;
        display.transform
            .DOPunchScale(new Vector3(1.5f, 1.5f, 1), 0.5f, 0, 1f)
            .SetEase(Ease.OutSine);
    }

    void UpdateStat(CondensedStatType stat, bool animate) {
        if (IsFrozen(stat)) {
            return;
        }
        var display = DisplayForStat(stat);
        if (display == null) {
            return;
        }
        display.Set(stat, _stats.Get(stat), showCombined: true);
        if (animate) {
            AnimateStatUpdate(display, stat);
        }
    }

    void AddStatus(UnitStatus status) {
        var instance = Instantiate(statusIconPrefab);
        instance.transform.SetParent(statusRoot, false);
        instance.Set(status);
        _statusIcons.Add(instance);
    }

    /// <summary>
    /// Removes icons whose Status matches from the list and destroys their GameObjects.
    /// </summary>
    void RemoveStatus(UnitStatus status) {
        for (int i = 0; i < _statusIcons.Count; i++) {
            var instance = _statusIcons[i];
            if (instance.Status == status) {
                _statusIcons.RemoveAt(i);
                Destroy(instance.gameObject);
            }
        }
    }

    #endregion
}
