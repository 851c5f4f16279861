/*
 * Fills a preview card for one ship battle action. Set stores the action and an optional skill,
 * then fills the ability icon, crew bonus text, charge phase rows, limited-use pips, tint, name,
 * description, cooldown line and stat. Every helper reads CurrentAction and Skill, so they only
 * work after Set has assigned both. The crew bonus text is built only while ShipBattlePanel is
 * closed. Charge phase rows show the time elapsed up to each phase and how each phase differs from
 * the base action.
 */
using System;
using System.Text;
using Session;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShipActionPreviewPrefab : MonoBehaviour
{
    [SerializeField]
    [Header("UI")]
    private RectTransform _rect;
    [SerializeField]
    private TextMeshProUGUI _nameText;
    [SerializeField]
    private TextMeshProUGUI _descriptionText;
    [SerializeField]
    private BattleStat _statDisplay;
    [SerializeField]
    private TextMeshProUGUI _cooldownText;
    [SerializeField]
    private TextMeshProUGUI _advancedText;
    [SerializeField]
    private Image[] _tintableObjects;

    [SerializeField]
    [Header("Limited Use UI")]
    private GameObject _limitedContainer;
    [SerializeField]
    private LimitedUseObjects[] _limitedUseObjects;

    [SerializeField]
    [Header("Ability UI")]
    private GameObject _abilityObject;
    [SerializeField]
    private ShipBattleAbilityItem _abilityItemPrefab;
        
    [SerializeField]
    [Header("Charging Phases UI")]
    private GameObject _phasesObject;
    [SerializeField]
    private ChargingPhaseObjects[] _phases;

    /// <summary>
    /// Assigned by Set and dereferenced by every helper, so it must be set before they run.
    /// </summary>
    private ShipBattle.UnitAction CurrentAction { get; set; }
    private Skill Skill { get; set; }

    public void Start()
    {
        CurrentAction = null;
    }

    /// <summary>
    /// Only the images in _tintableObjects and the description take the tint; the name, cooldown
    /// and advanced texts keep their own colours.
    /// </summary>
    void SetColors(Color color)
    {
        for (int i = 0; i < _tintableObjects.Length; i++)
        {
            _tintableObjects[i].color = color;
        }
        _descriptionText.color = color;
    }

    public void Set(ShipBattle.UnitAction action, Color color, Skill skill = Skill.none)
    {
        CurrentAction = action;
        Skill = skill;

        // The ability item is given the same icon the stat display uses for this action's bonus
        // type, so the two match.
        _abilityItemPrefab.SetAbility(CurrentAction, _statDisplay.ImageRefForType(CurrentAction.bonusType));

        // Inside the ship battle panel the crew bonus text is hidden rather than rebuilt.
        if (!UIMgr.Instance.IsPanelOpen<ShipBattlePanel>())
        {
            SetAdvanced();
        }
        else
        {
            _advancedText.gameObject.SetActive(false);
        }

        SetChargeInfo();

        SetLimitedInfo();

        SetColors(color);

        _nameText.text = action.name;
        
        _descriptionText.text = action.BuildDescription();

        // Joins two localized strings with a space: one filled with the initial and repeat
        // cooldown, one filled with the duration.
        _cooldownText.text = LanguageManager.Get("sbActionCooldown", action.initialCooldown, action.cooldown) + " " + LanguageManager.Get("sbActionDuration", action.duration);

        _statDisplay.Set(action.bonusType, action.bonusAmount, false);
    }

    /// <summary>
    /// Starts from the sbEquipmentBonus header and adds text only for crew actions. For those it
    /// always appends at least a newline, so the visibility test at the end holds for every crew
    /// action and fails for every other action.
    /// </summary>
    private void SetAdvanced()
    {
        string advanced = LanguageManager.Get("sbEquipmentBonus");

        if (CurrentAction.isCrew)
        {
            Crew crew = Account.Instance.character.FindCrew(CurrentAction.crewId);

            // Skill.none means no skill requirement. With a required skill the crew must have a
            // value above zero, or the text is marked not active and greyed out.
            if (Skill != Skill.none)
            {
                if (crew.GetSkillValue(Skill) <= 0)
                {
                    advanced += LanguageManager.Get("sbNotActive");
                    advanced += LanguageManager.Get("sbRequiresCrew", Skill.ToLocalizedName());
                    _advancedText.color = UIConfig.UIColor.DisabledGrey;
                }
                else
                {
                    _advancedText.color = UIConfig.UIColor.LightGray;
                }
            }
            else
            {
                _advancedText.color = UIConfig.UIColor.LightGray;
            }

            advanced += "\n";

            // Each positive ship bonus adds a bold label and value followed by two spaces. For
            // example, accuracy 5 and evasion 3 add "Accuracy: +5  Evasion: +3  ".
            if (crew.shipBonus.accuracy > 0)
            {
                advanced += "<b>" + LanguageManager.Get("sbAccuracy") + ":</b> +" + crew.shipBonus.accuracy + "  ";
            }

            if (crew.shipBonus.critBonus > 0)
            {
                advanced += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> +" + crew.shipBonus.critBonus + "  ";
            }

            if (crew.shipBonus.critChance > 0)
            {
                advanced += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> +" + crew.shipBonus.critChance + "  ";
            }

            if (crew.shipBonus.evasion > 0)
            {
                advanced += "<b>" + LanguageManager.Get("sbEvasion") + ":</b> +" + crew.shipBonus.evasion + "  ";
            }
            
            // The prompt to equip items appears only when all four bonuses are exactly zero; a
            // negative bonus is neither listed nor counts as zero.
            if (crew.shipBonus.evasion == 0 &&
                crew.shipBonus.critChance == 0 &&
                crew.shipBonus.critBonus == 0 &&
                crew.shipBonus.accuracy == 0
                )
            {
                advanced += LanguageManager.Get("sbEquipItems");
            }
        }

        _advancedText.text = advanced;
        _advancedText.gameObject.SetActive(CurrentAction.isCrew && advanced != LanguageManager.Get("sbEquipmentBonus"));
    }

    /// <summary>
    /// phase is 1-based. The elapsed time sums chargeTime over phases 0 to phase-1, which includes
    /// this phase. For example, with charge times 2, 3 and 5, phase 2 reads "after 5s".
    /// </summary>
    private string SetChargeText(ShipBattle.ChargePhase chargePhase, int phase)
    {
        StringBuilder sb = new StringBuilder();
        if (chargePhase.chargeTime != 0)
        {
            sb.Append(LanguageManager.Get("PvpPreviewAfter"));
            int chargeTime = 0;
            for (int j = phase - 1; j > -1; j--)
            {
                chargeTime += CurrentAction.chargePhases[j].chargeTime;
            }
            sb.Append(chargeTime.ToString());
            sb.Append("s");
        }

        // Optional values are shown as differences from the base action. For example, a phase
        // bonus of 30 against a base of 20 appends ", +10 " followed by the bonus type name.
        if (chargePhase.bonusAmount.HasValue)
        {
            int bonusAmount = chargePhase.bonusAmount.GetOr(0);
            bonusAmount -= CurrentAction.bonusAmount;
            if (bonusAmount > 0)
            {
                sb.Append(", +");
            }
            else if (bonusAmount < 0)
            {
                sb.Append(", -");
            }
            sb.Append(bonusAmount.ToString());
            sb.Append(" ");
            sb.Append(CurrentAction.bonusType.ToString());
        }

        // The ability amount is passed as an absolute value, not a difference, and its wording
        // comes from ShipBattleAbilityItem.
        if (chargePhase.abilityAmount.HasValue)
        {
            int abilityAmount = chargePhase.abilityAmount.GetOr(0);

            sb.Append(", ");
            string abilityText = ShipBattleAbilityItem.GetAbilityText(CurrentAction, abilityAmount);
            sb.Append(abilityText);
        }

        // Cooldown and duration are float differences in seconds. For example, a phase duration of
        // 6 against a base of 4 appends ", +2s" and the duration label.
        if (chargePhase.cooldown.HasValue)
        {
            float cooldown = chargePhase.cooldown.GetOr((float)0.0);
            cooldown -= CurrentAction.cooldown;
            if (cooldown > 0)
            {
                sb.Append(", +");
            }
            else if (cooldown < 0)
            {
                sb.Append(", -");
            }
            sb.Append(cooldown.ToString());
            sb.Append("s");
            sb.Append(LanguageManager.Get("PvpPreviewCooldown"));
        }

        if (chargePhase.duration.HasValue)
        {
            float duration = chargePhase.duration.GetOr((float)0.0);
            duration -= CurrentAction.duration;
            if (duration > 0)
            {
                sb.Append(", +");
            }
            else if (duration < 0)
            {
                sb.Append(", -");
            }
            sb.Append(duration.ToString());
            sb.Append("s");
            sb.Append(LanguageManager.Get("PvpPreviewDuration"));
        }

        // The penalty is compared with the action's own penalty amount and labelled with its
        // penalty type.
        if (chargePhase.penaltyAmount.HasValue)
        {
            int penaltyAmount = chargePhase.penaltyAmount.GetOr(0);

            penaltyAmount -= CurrentAction.penalty.amount;
            if (penaltyAmount > 0)
            {
                sb.Append(", +");
            }
            else if (penaltyAmount < 0)
            {
                sb.Append(", -");
            }
            sb.Append(penaltyAmount.ToString());
            sb.Append(" ");
            sb.Append(CurrentAction.penalty.type.ToString());
        }

        return sb.ToString();
    }

    /// <summary>
    /// Shows one row per charge phase, capped at the number of rows in _phases. Rows without a
    /// phase are hidden. The parent container is optional and only toggled when assigned.
    /// </summary>
    private void SetChargeInfo()
    {
        if (CurrentAction.chargePhases.Length > 0)
        {
            if (_phasesObject != null)
            {
                _phasesObject.SetActive(true);
            }

            for (int i = 0; i < _phases.Length; i++)
            {
                if (i < CurrentAction.chargePhases.Length)
                {
                    _phases[i].Object.SetActive(true);
                    int phaseNum = i + 1;
                    // Passes i + 1 because SetChargeText expects a 1-based phase number.
                    _phases[i].Text.text = SetChargeText(CurrentAction.chargePhases[i], phaseNum);
                }
                else
                {
                    _phases[i].Object.SetActive(false);
                }
            }
        }
        else
        {
            if (_phasesObject != null)
            {
                _phasesObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Lights the first `limit` pips and hides the rest. For example, with limit 2 and three pips,
    /// pips 0 and 1 show and pip 2 is hidden. Actions without a limit hide the whole container when
    /// it is assigned.
    /// </summary>
    private void SetLimitedInfo()
    {
        if (CurrentAction.HasLimit)
        {
            if (_limitedContainer != null)
            {
                _limitedContainer.SetActive(true);
            }

            for (int i = 0; i < _limitedUseObjects.Length; i++)
            {
                if (i < CurrentAction.limit)
                {
                    _limitedUseObjects[i].Object.SetActive(true);
                }
                else
                {
                    _limitedUseObjects[i].Object.SetActive(false);
                }
            }
        }
        else
        {
            if (_limitedContainer != null)
            {
                _limitedContainer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Pairs a pip object with its particle system, both assigned in the inspector and exposed
    /// read-only.
    /// </summary>
    [Serializable]
    private struct LimitedUseObjects
    {
        [SerializeField]
        private GameObject _object;
        [SerializeField]
        private ParticleSystem _particle;

        public GameObject Object { get { return _object; } }
        public ParticleSystem Particle { get { return _particle; } }
    }

    /// <summary>
    /// Pairs a charge phase row with the text that SetChargeText fills.
    /// </summary>
    [Serializable]
    private struct ChargingPhaseObjects
    {
        [SerializeField]
        private GameObject _object;
        [SerializeField]
        private TextMeshProUGUI _text;

        public GameObject Object { get { return _object; } }
        public TextMeshProUGUI Text { get { return _text; } }
    }
}
