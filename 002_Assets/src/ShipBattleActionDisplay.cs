/*
 * Shows one ShipBattle.UnitAction as a static slot: icon, bonus stat, stat colour and frame
 * material, or an empty state when the action is null. It keeps no subscriptions or per-frame
 * state. Callers push data through Set, SetSkill and SetSelection, fire the selection pulse with
 * TriggerSelect, and hand the action on to the preview popup or a BattleActionInfo panel.
 * UpdateVisibility swaps between the action group and the skill group depending on whether an
 * action is held.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleActionDisplay : MonoBehaviour
{
    /// <summary>
    /// Per-stat colour and frame material; slots 0–2 follow StatDisplayType's order, and slot 3,
    /// when present, is the empty-slot frame.
    /// </summary>
    [Serializable]
    public class StatDisplay
    {
        public Color color;
        public Material material;
    }

    public Image frameImg;
    public Button button;
    public Image statImg;
    public BattleStat stat;
    public WebSprite actionImg;
    public WebSprite crewImg;
    public CanvasGroup outlineGroup;
    public CanvasGroup emptyGroup;
    public CanvasGroup selectedGroup;
    public CanvasGroup actionGroup;
    public CanvasGroup skillGroup;
    public SkillDisplay skillDisplayActive;
    public StatDisplay[] statDisplay;

    private Tweener selectionPunchAnimation;

    public ShipBattle.UnitAction Action { get { return _action; } }

    /// <summary>
    /// Reads the colour for the current action's bonus type, so an action must be set.
    /// </summary>
    public Color Color
    {
        get { return StatDisplayType(_action.bonusType).color; }
    }


    private ShipBattle.UnitAction _action;

    public void Set(ShipBattle.UnitAction action, bool showCombinedStat = false, ShipBattle.IStatBase statBase = null)
    {
        _action = action;
        if (_action != null)
        {
            var bonusType = action.bonusType;

            stat.gameObject.SetActive(true);
            stat.Set(_action.bonusType, _action.bonusAmount, showCombinedStat, statBase);

            actionImg.gameObject.SetActive(!_action.isCrew);
            crewImg.gameObject.SetActive(_action.isCrew);
            statImg.color = StatDisplayType(bonusType).color;
            frameImg.material = StatDisplayType(bonusType).material;
            if (_action.isCrew)
            {
                crewImg.ImageRef = _action.icon;
            }
            else
            {
                actionImg.ImageRef = _action.icon;
            }

            if (emptyGroup != null)
            {
                emptyGroup.gameObject.SetActive(false);
            }
        }
        else
        {
            stat.gameObject.SetActive(false);
            crewImg.gameObject.SetActive(false);
            actionImg.gameObject.SetActive(false);
            actionImg.ImageRef = null;
            crewImg.ImageRef = null;

            // Slot 3 is only used when the array has at least four entries; otherwise the frame
            // keeps its previous material.
            if (statDisplay.Length >= 4)
            {
                frameImg.material = statDisplay[3].material;
            }



            if (emptyGroup != null)
            {
                emptyGroup.gameObject.SetActive(true);
            }
        }
        // Runs in both branches so the action and skill groups match the new action.
        UpdateVisibility();
    }

    private StatDisplay StatDisplayType(ShipBattle.CondensedStatType bonusType)
    {
        switch (bonusType)
        {
            case ShipBattle.CondensedStatType.Attack:
                return statDisplay[0];
            case ShipBattle.CondensedStatType.Evasion:
                return statDisplay[1];
            case ShipBattle.CondensedStatType.Accuracy:
                return statDisplay[2];
            default:
                return null;
        }
    }

    public void SetSkill(Skill skill)
    {
        if (skill != Skill.none)
        {
            skillDisplayActive.gameObject.SetActive(true);
            skillDisplayActive.Set(skill);
        }
        else
        {
            skillDisplayActive.gameObject.SetActive(false);
        }
    }

    public void SetEmpty()
    {
        // Only drops the action and swaps groups; icons and stat keep their last values.
        _action = null;
        UpdateVisibility();
    }

    public void SetSelection(bool isSelected)
    {
        if (selectedGroup != null)
        {
            selectedGroup.SetVisible(isSelected);
        }
    }

    public void RegisterPopupOnLongPress()
    {
        var lpTrigger = GetComponent<LongPressEventTrigger>();
        if (lpTrigger != null)
        {
            // Clearing first keeps repeated registration from stacking handlers.
            lpTrigger.onLongPress.RemoveAllListeners();
            lpTrigger.onReleased.RemoveAllListeners();

            lpTrigger.onLongPress.AddListener(ShowInfo);
            lpTrigger.onReleased.AddListener(HideInfo);
        }
    }

    public void ShowInfo()
    {
        ShowInfo(null);
    }

    /// <summary>
    /// onEngage and skill are passed straight to the popup; the colour lookup needs a set action.
    /// </summary>
    public void ShowInfo(Action onEngage, Skill skill = Skill.none)
    {
        var popup = UIMgr.Instance.FindPanel<ActionPreviewPopup>();
        if (popup != null)
        {
            popup.Set(_action, GetComponent<RectTransform>(), StatDisplayType(_action.bonusType).color, onEngage, false, skill);
            popup.Open();
        }
    }

    public void TriggerSelect()
    {
        // Outline pulse: shown at scale 1, grows to 1.75 over 1s while fading out over 0.8s after
        // a 0.2s delay, then hidden.
        outlineGroup.SetVisible();
        outlineGroup.transform.localScale = Vector3.one;
        outlineGroup.transform.DOScale(1.75f, 1f);
        outlineGroup.DOFade(0f, 0.8f).OnComplete(() =>
        {
            outlineGroup.SetVisible(false);
        }).SetDelay(0.2f);

        // A running punch is completed with Kill(true) and the scale reset to one before the new
        // punch, so rapid selections don't compound.
        if (selectionPunchAnimation != null && selectionPunchAnimation.IsPlaying())
        {
            selectionPunchAnimation.Kill(true);
            selectionPunchAnimation = null;
        }

        transform.localScale = Vector3.one;
        selectionPunchAnimation = transform.DOPunchScale(new Vector3(0.15f, 0.15f), 0.33f, 10, 1f);
    }

    public void HideInfo()
    {
        UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
    }

    public void DisplayInfo(BattleActionInfo info, Skill skill = Skill.none)
    {
        if (_action != null)
        {
            info.Set(_action, StatDisplayType(_action.bonusType).color, skill);
        }
        else
        {
            info.Clear();
        }
    }

    public void UpdateVisibility()
    {
        if (actionGroup != null)
        {
            // When both groups exist, a held action shows actionGroup and an empty slot shows
            // skillGroup.
            actionGroup.SetVisible(Action != null);
        }

        if (skillGroup != null)
        {
            skillGroup.SetVisible(Action == null);
        }
    }
}
