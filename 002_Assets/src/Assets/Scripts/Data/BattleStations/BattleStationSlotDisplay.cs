/*
 * Shows one battle-station slot as exactly one of three views: the assigned crew action, a lock,
 * or the skill the slot calls for. SetSlot binds the station's skill and Set binds the action.
 * Each then calls UpdateVisibility, which chooses the view from the action and the lock flag.
 * Cleanup empties the action and clears the lock state so the widget can be bound again.
 */
using System;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleStationSlotDisplay : MonoBehaviour {
    public Button button;
    public ShipBattleActionDisplay actionDisplay;
    public CanvasGroup actionGroup;
    public CanvasGroup lockGroup;
    public CanvasGroup skillGroup;
    public TextMeshProUGUI lockLvlTxt;
    public SkillDisplay skillDisplay;
    public GameObject bonusEffects;

    /// <summary>
    /// Lock flag read by UpdateVisibility. Cleanup resets it to false.
    /// </summary>
    bool _locked;

    public ShipBattle.UnitAction Action {
        get {
            return actionDisplay.Action;
        }
    }
    
    /// <summary>
    /// A null action falls through to the lock or skill view. displayBonus switches the bonus
    /// effects object on or off each time, so it is hidden unless asked for.
    /// </summary>
    public void Set(ShipBattle.UnitAction action, Ship ship, bool displayBonus=false) {
        actionDisplay.Set(action, true, ship);
        bonusEffects.gameObject.SetActive(displayBonus);
        UpdateVisibility();
    }

    public void Cleanup() {
        actionDisplay.SetEmpty();
        _locked = false;
        lockLvlTxt.text = null;
    }

    /// <summary>
    /// Passes the skill shown in this slot to the action info, then selects the action display.
    /// </summary>
    public void ShowInfo(System.Action onEngage = null) {
        actionDisplay.ShowInfo(onEngage, skillDisplay.skill);
        actionDisplay.TriggerSelect();
    }

    public void SetSlot(BattleStations.Slot slot) {
        if(skillGroup != null) {
            skillGroup.SetVisible(true);
        }
        if(skillDisplay != null) {
            skillDisplay.Set(slot.skill);
        }
        UpdateVisibility();
    }

    /// <summary>
    /// An assigned action takes priority over the lock. For example, with no action and _locked
    /// false, only the skill group is shown.
    /// </summary>
    void UpdateVisibility() {
        if(Action != null) {
            actionGroup.SetVisible(true);
            lockGroup.SetVisible(false);
            skillGroup.SetVisible(false);
        } else {
            if(_locked) {
                actionGroup.SetVisible(false);
                lockGroup.SetVisible(true);
                skillGroup.SetVisible(false);
            } else {
                actionGroup.SetVisible(false);
                lockGroup.SetVisible(false);
                skillGroup.SetVisible(true);
            }
        }
    }

    public void SetSelection(bool isSelected) {
        actionDisplay.SetSelection(isSelected);
    }
}
