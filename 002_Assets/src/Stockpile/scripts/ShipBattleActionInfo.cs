/*
 * Fills a detail view for one ship battle action: name, description, cooldown and duration, stat
 * bonus, crew ship bonuses, charge phases and limited-use markers. Set is the entry point. It
 * stores the action and skill first, because SetAdvanced, SetChargeInfo and SetLimitedInfo all
 * read those fields, and it applies the tint afterwards. Clear swaps to the empty group instead.
 * Several widget references are optional and null-checked, so one component can serve layouts that
 * omit some of them.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using TMPro;

using ShipBattle;

public class BattleActionInfo : MonoBehaviour
{
  [Header("UI")]
  public TextMeshProUGUI nameTxt;
  public TextMeshProUGUI descTxt;

  public BattleStat        statDisplay;
  public TextMeshProUGUI cooldownTxt;
  
  public TextMeshProUGUI   advancedTxt;

  public ShipBattleActionDisplay actionIcon;

  public Image[] tintableObjects;

  public CanvasGroup actionGroup;
  public CanvasGroup emptyGroup;
  
  [Header("Limited Use UI")]
  public GameObject limitedContainer;
  public LimitedUseObjects[] limitedUseObjects;

  [Header("Ability UI")]
  public GameObject abilityObj;
  public ShipBattleAbilityItem abilityItemPrefab;
  public Image abilityCondBg;
  public WebSprite abilityCondIcon;
  public TextMeshProUGUI abilityCondTxt;
  public TextMeshProUGUI abilityTriggerTxt;

  [Header("Charging Phases UI")]
  public GameObject phasesObj;
  public ChargingPhaseObjects[] phases;

  public UnitAction currentAction { get; private set; }
  private Skill _skill;

  /// <summary>
  /// Tints every image in tintableObjects plus the description text with the same color.
  /// </summary>
  public void SetColors(Color color)
  {
    for (int i = 0; i < tintableObjects.Length; i++)
    {
      tintableObjects[i].color = color;
    }
    descTxt.color = color;
  }

  public void Clear()
  {
    if(emptyGroup != null)
    {
      emptyGroup.SetVisible(true);
    }

    actionGroup.SetVisible(false);
    if(limitedContainer!= null)
    {
      limitedContainer.SetActive(false);
    }
  }

  public void Set(UnitAction action, Color color, Skill skill = Skill.none)
  {
    if(emptyGroup != null)
    {
      emptyGroup.SetVisible(false);
    }

    actionGroup.SetVisible(true);
    currentAction = action;
    _skill = skill;
    // The bound ability item receives the action together with the stat icon for the action's
    // bonus type.
    abilityItemPrefab.SetAbility(currentAction, statDisplay.ImageRefForType(currentAction.bonusType));

    if (advancedTxt != null)
    {
      // The crew-bonus text is suppressed while the ship battle panel is open.
      if (!UIMgr.Instance.IsPanelOpen<ShipBattlePanel>())
      {
        SetAdvanced();
      }
      else
      {
        advancedTxt.gameObject.SetActive(false);
      }
    }

    SetChargeInfo();
    SetLimitedInfo();

    SetColors(color);
    if (actionIcon != null)
    {
      actionIcon.Set(action, false, null);
    }

    if (nameTxt != null)
    {
      nameTxt.text = action.name;
    }

    if (descTxt != null)
    {
      descTxt.text = action.BuildDescription();
    }

    if (cooldownTxt != null)
    {
      // Joins two localized phrases: initial cooldown with cooldown, then duration.
      cooldownTxt.text = LanguageManager.Get("sbActionCooldown", action.initialCooldown, action.cooldown) + " " + 
                         LanguageManager.Get("sbActionDuration", action.duration); 
    }

    if (statDisplay != null)
    {
        statDisplay.Set(action.bonusType, action.bonusAmount, false);
    }
  }

  /// <summary>
  /// Begins with the equipment-bonus header. For a crew action, the label turns grey and gets a
  /// "requires" note when the crew's value for the required skill is 0 or less. It turns orange
  /// when the crew has a ship bonus, and light gray otherwise. Then each positive ship bonus stat
  /// is listed, or an equip prompt is added when all four are zero.
  /// </summary>
  private void SetAdvanced()
  {
    if (advancedTxt != null)
    {
      string text = LanguageManager.Get("sbEquipmentBonus");

      if (currentAction.isCrew)
      {
        Crew crew = Account.Instance.character.FindCrew(currentAction.crewId);

        if (_skill != Skill.none)
        {
          if (crew.GetSkillValue(_skill) <= 0)
          {
            text += LanguageManager.Get("sbNotActive");
            text += LanguageManager.Get("sbRequiresCrew", SkillUtil.ToLocalizedName(_skill));
            advancedTxt.color = UIConfig.UIColor.DisabledGrey;
          }
          else if (crew.HasShipBonus())
          {
            advancedTxt.color = UIConfig.UIColor.Orange;
          }
          else
          {
            advancedTxt.color = UIConfig.UIColor.LightGray;
          }
        }
        else
        {
          advancedTxt.color = UIConfig.UIColor.LightGray;
        }

        text += "\n";
        if(crew.shipBonus.accuracy > 0)
        {
          text += "<b>" + LanguageManager.Get("sbAccuracy") + ":</b> +" + crew.shipBonus.accuracy + "  ";
        }
        if(crew.shipBonus.critBonus > 0)
        {
          text += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> +" + crew.shipBonus.critBonus + "  ";
        }
        if (crew.shipBonus.critChance > 0)
        {
          text += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> +" + crew.shipBonus.critChance + "  ";
        }
        if (crew.shipBonus.evasion > 0)
        {
          text += "<b>" + LanguageManager.Get("sbEvasion") + ":</b> +" + crew.shipBonus.evasion + "  ";
        }

        if (crew.shipBonus.evasion == 0 && crew.shipBonus.critChance == 0 && crew.shipBonus.critBonus == 0 && crew.shipBonus.accuracy == 0)
        {
          text += LanguageManager.Get("sbEquipItems");
        }
      }

      advancedTxt.text = text;
      // A crew action always has a newline appended, so its text differs from the header and is
      // shown. A non-crew action keeps only the header and is hidden.
      advancedTxt.gameObject.SetActive(currentAction.isCrew && text != LanguageManager.Get("sbEquipmentBonus"));
    }
  }

  /// <summary>
  /// phase is 1-based, and the time shown is cumulative across phases 0 to phase-1. For example,
  /// charge times 2, 3 and 4 at phase 3 give 9s. Each other optional value is shown as the change
  /// from the action's base. For example, a phase bonus of 15 on a base of 10 appends ", +5", and 7
  /// appends ", -3" with the sign taken from ToString.
  /// </summary>
  private string SetChargeText(ChargePhase chargePhase, int phase)
  {
    var sb = new StringBuilder();

    if (chargePhase.chargeTime != 0)
    {
      sb.Append(LanguageManager.Get("PvpPreviewAfter"));
      var totalTime = 0;

      // Sums the charge time of this phase and every earlier one.
      for (int i = phase - 1; i > -1 ; i--)
      {
        totalTime += currentAction.chargePhases[i].chargeTime;
      }

      sb.Append(totalTime.ToString());
      sb.Append("s");
    }

    //for the potential, it needs to be the difference so that it makes sense when showing how much more or less the action 'would' be affected
    if (chargePhase.bonusAmount.HasValue)
    {
      var fullValue = chargePhase.bonusAmount.GetOr(0);
      fullValue -= currentAction.bonusAmount;

      if (fullValue>0)
      {
        sb.Append(", +");
      }
      else if (fullValue<0)
      {
        sb.Append(", ");
      }
      sb.Append(fullValue.ToString());
      sb.Append(" ");
      sb.Append(currentAction.bonusType.ToString());
    }

    if (chargePhase.abilityAmount.HasValue)
    {
      var chargePhaseAbilityValue = chargePhase.abilityAmount.GetOr(0);
      sb.Append(", ");
      string abilityText = ShipBattleAbilityItem.GetAbilityText(currentAction, chargePhaseAbilityValue);
      sb.Append(abilityText);
    }

    if (chargePhase.cooldown.HasValue)
    {
      var fullValue = chargePhase.cooldown.GetOr(0f);
      fullValue -= currentAction.cooldown;
      
      if (fullValue>0)
      {
        sb.Append(", +");
      }
      else if (fullValue<0)
      {
        sb.Append(", ");
      }
      sb.Append(fullValue.ToString());
      sb.Append("s");
      sb.Append(LanguageManager.Get("PvpPreviewCooldown"));
    }

    if (chargePhase.duration.HasValue)
    {
      var fullValue = chargePhase.duration.GetOr(0f);
      fullValue -= currentAction.duration;
      
      if (fullValue>0)
      {
        sb.Append(", +");
      }
      else if (fullValue<0)
      {
        sb.Append(", ");
      }
      sb.Append(fullValue.ToString());
      sb.Append("s");
      sb.Append(LanguageManager.Get("PvpPreviewDuration"));
    }

    if (chargePhase.penaltyAmount.HasValue)
    {
      var fullValue = chargePhase.penaltyAmount.GetOr(0);
      fullValue -= currentAction.penalty.amount;

      if (fullValue>0)
      {
        sb.Append(", +");
      }
      else if (fullValue<0)
      {
        sb.Append(", ");
      }
      sb.Append(fullValue.ToString());
      sb.Append(" ");
      sb.Append(currentAction.penalty.type.ToString());
    }

    return sb.ToString();
  }

  /// <summary>
  /// Shows one row per charge phase, up to the number of rows, and hides the remaining rows. If the
  /// action has more phases than rows, the extra phases are not displayed.
  /// </summary>
  private void SetChargeInfo()
  {
    if(currentAction.chargePhases.Length > 0)
    {
      if(phasesObj != null)
      {
        phasesObj.SetActive(true);
      }

      for (int i = 0; i < phases.Length; i++)
      {
        if(i < currentAction.chargePhases.Length)
        {
          phases[i].obj.SetActive(true);
          var phase = i+1;
          phases[i].txt.text = SetChargeText(currentAction.chargePhases[i], phase);
        }
        else
        {
          phases[i].obj.SetActive(false);
        }
      }
    }
    else if (phasesObj != null)
    {
      phasesObj.SetActive(false);
    }
  }

  /// <summary>
  /// Shows the first limit markers and hides the rest. For example, a limit of 2 with 4 markers
  /// turns on markers 0 and 1 and turns off 2 and 3.
  /// </summary>
  private void SetLimitedInfo()
  {
      if (currentAction.HasLimit)
      {
          if(limitedContainer != null)
          {
              limitedContainer.SetActive(true);
          }

          for (int i = 0; i < limitedUseObjects.Length; i++)
          {
              if(i < currentAction.limit)
              {
                  limitedUseObjects[i].obj.SetActive(true);
              }
              else
              {
                  limitedUseObjects[i].obj.SetActive(false);
              }
          }
      }
      else if(limitedContainer != null)
      {
          limitedContainer.SetActive(false);
      }
  }

  [System.Serializable]
  public class LimitedUseObjects
  {
    public GameObject       obj;
    public ParticleSystem        part;
  }

  [System.Serializable]
  public class ChargingPhaseObjects
  {
    public GameObject       obj;
    public TextMeshProUGUI  txt;
  }
}
