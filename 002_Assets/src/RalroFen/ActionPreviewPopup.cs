/*
 * Fills and shows a popup that previews one ship battle action. Set is the entry point: it stores
 * the action and optional skill in fields, and the private SetAdvanced, SetChargeInfo and
 * SetLimitedInfo read those fields to build the crew bonus text, per-phase charge lines and
 * limited-use markers. After that, Set applies the shared texts, colors, buttons and tooltip
 * position. ClosePreview clears the stored action and the confirm listeners; Start wires the close
 * and overlay buttons to it once.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ActionPreviewPopup : UIPanel
{
    [Header("UI")]
    public RectTransform rect;
    public TMPro.TextMeshProUGUI nameTxt;
    public TMPro.TextMeshProUGUI descTxt;
    public BattleStat statDisplay;
    public TMPro.TextMeshProUGUI cooldownTxt;
    public TMPro.TextMeshProUGUI advancedTxt;
    public GameObject buttonContainer;
    public Button engageBtn;
    public Button closeBtn;
    public Button overlayBtn;
    public Button confirmBtn;
    public ShipBattleActionDisplay actionIcon;
    public UnityEngine.UI.Image[] tintableObjects;
    public UITooltip tooltip;

    [Header("Limited Use UI")]
    public GameObject limitedContainer;
    public LimitedUseObjects[] limitedUseObjects;

    [Header("Ability UI")]
    public GameObject abilityObj;
    public ShipBattleAbilityItem abilityItemPrefab;
    public UnityEngine.UI.Image abilityCondBg;
    public WebSprite abilityCondIcon;
    public TMPro.TextMeshProUGUI abilityCondTxt;
    public TMPro.TextMeshProUGUI abilityTriggerTxt;

    [Header("Charging Phases UI")]
    public GameObject phasesObj;
    public ChargingPhaseObjects[] phases;

    [Serializable]
    public class LimitedUseObjects {
        public GameObject obj;
        public ParticleSystem part;
    }

    [Serializable]
    public class ChargingPhaseObjects {
        public GameObject obj;
        public TMPro.TextMeshProUGUI txt;
    }

    public override UIMgr.LayerNames Layer {
        get { return UIMgr.LayerNames.PopupInner; }
    }

    /// <summary>
    /// Set assigns the previewed action; Start and ClosePreview reset it to null. The private fill
    /// methods dereference it, so they may only run after Set has assigned it.
    /// </summary>
    public ShipBattle.UnitAction currentAction { get; private set; }
    public bool isOpen { get; private set; }

    /// <summary>
    /// Skill the crew must have for the action to count as active. Skill.none means there is no
    /// requirement and skips the active check in SetAdvanced.
    /// </summary>
    private Skill _skill;

    void Start() {
        this.currentAction = null;
        this.closeBtn.onClick.AddListener(this.ClosePreview);
        this.overlayBtn.onClick.AddListener(this.ClosePreview);
    }

    /// <summary>
    /// Every image in tintableObjects and the description text get the same color; the other texts
    /// keep their own colors.
    /// </summary>
    public void SetColors(Color color) {
        for (int i = 0; i < this.tintableObjects.Length; i++) {
            this.tintableObjects[i].color = color;
        }
        this.descTxt.color = color;
    }

    /// <summary>
    /// Drops the stored action and every confirm handler before closing, so no confirm handler from
    /// this preview carries over to the next Set.
    /// </summary>
    public void ClosePreview() {
        this.currentAction = null;
        this.confirmBtn.onClick.RemoveAllListeners();
        this.Close();
    }

    public void EnableClose(bool enableClose) {
        this.closeBtn.gameObject.SetActive(enableClose);
        this.overlayBtn.gameObject.SetActive(enableClose);
    }

    /// <summary>
    /// Assigns currentAction and _skill first because SetAdvanced, SetChargeInfo and SetLimitedInfo
    /// read them. onEngage decides whether the engage row is shown, enableClose toggles both
    /// dismiss buttons, and pRect is handed to the tooltip along with this panel's rect for
    /// placement.
    /// </summary>
    public void Set(ShipBattle.UnitAction action, RectTransform pRect, Color color, Action onEngage = null, bool enableClose = true, Skill skill = Skill.none) {
        this.currentAction = action;
        this._skill = skill;

        this.abilityItemPrefab.SetAbility(this.currentAction, statDisplay.ImageRefForType(currentAction.bonusType));

        // The equipment bonus text is only filled outside battle; while ShipBattlePanel is open it
        // is hidden instead.
        if (this.advancedTxt != null) {
            if (!UIMgr.Instance.IsPanelOpen<ShipBattlePanel>()) {
                this.SetAdvanced();
            } else {
                this.advancedTxt.gameObject.SetActive(false);
            }
        }
        this.SetChargeInfo();
        this.SetLimitedInfo();
        this.SetColors(color);
        if (this.actionIcon != null) this.actionIcon.Set(action, false);
        if (this.nameTxt != null) this.nameTxt.text = action.name;
        if (this.descTxt != null) this.descTxt.text = action.BuildDescription();
        if (this.cooldownTxt != null) this.cooldownTxt.text = LanguageManager.Get("sbActionCooldown", action.initialCooldown, action.cooldown) + " " + LanguageManager.Get("sbActionDuration", action.duration
        );
        if (this.statDisplay != null) this.statDisplay.Set(action.bonusType, action.bonusAmount, false, null);
        // Confirm listeners are dropped on every Set and none are added here, so the confirm
        // button does nothing unless a listener is attached after this call.
        this.confirmBtn.onClick.RemoveAllListeners();

        this.EnableClose(enableClose);

        if (this.buttonContainer != null) {
            // Old engage handlers are removed first so that reopening does not stack callbacks.
            // The row shows only when a callback is given. Its handler runs onEngage and then
            // Close rather than ClosePreview, so currentAction keeps its value.
            this.engageBtn.onClick.RemoveAllListeners();
            this.buttonContainer.SetActive(onEngage != null);
            if (onEngage != null) this.engageBtn.onClick.AddListener( () => {
                onEngage();
                this.Close();
            });
        }
        this.tooltip.SetPosition(pRect, this.rect);

    }

    /// <summary>
    /// Builds the crew bonus text on top of the localized header. For a crew action it looks up the
    /// crew by crewId. If the required skill value is zero or below, it adds a not-active notice
    /// and turns the text grey. It then lists each positive ship bonus, or an equip hint when all
    /// four bonuses are zero.
    /// </summary>
    void SetAdvanced() {
        if (this.advancedTxt != null) {
            string s = LanguageManager.Get("sbEquipmentBonus");
            if (this.currentAction.isCrew) {
                Crew shipCrew = Account.Instance.character.FindCrew(this.currentAction.crewId);
                if (this._skill != Skill.none) {
                    if (shipCrew.GetSkillValue(this._skill) <= 0f) {
                        s += LanguageManager.Get("sbNotActive");
                        s += LanguageManager.Get("sbRequiresCrew", SkillUtil.ToLocalizedName(this._skill));
                        this.advancedTxt.color = UIConfig.UIColor.DisabledGrey;
                    } else {
                        this.advancedTxt.color = UIConfig.UIColor.LightGray;
                    }
                } else {
                    this.advancedTxt.color = UIConfig.UIColor.LightGray;
                }
                s += "\n";
                if (shipCrew.shipBonus.accuracy > 0) {
                    s = s + "<b>" + LanguageManager.Get("sbAccuracy") + ":</b> +" + shipCrew.shipBonus.accuracy + "  ";
                }
                if (shipCrew.shipBonus.critBonus > 0) {
                    s = s + "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> +" + shipCrew.shipBonus.critBonus + "  ";
                }
                if (shipCrew.shipBonus.critChance > 0) {
                    s = s + "<b>" + LanguageManager.Get("sbCritChance") + ":</b> +" + shipCrew.shipBonus.critChance + "  ";
                }
                if (shipCrew.shipBonus.evasion > 0) {
                    s = s + "<b>" + LanguageManager.Get("sbEvasion") + ":</b> +" + shipCrew.shipBonus.evasion + "  ";
                }
                if (shipCrew.shipBonus.evasion == 0 && shipCrew.shipBonus.critChance == 0 && shipCrew.shipBonus.critBonus == 0 && shipCrew.shipBonus.accuracy == 0) {
                    s += LanguageManager.Get("sbEquipItems");
                }
            }
            this.advancedTxt.text = s;
            // A crew action always gets at least a newline after the header, so its text is shown.
            // Non-crew actions keep only the header and stay hidden.
            this.advancedTxt.gameObject.SetActive(this.currentAction.isCrew && s != LanguageManager.Get("sbEquipmentBonus"));
        }
    }

    /// <summary>
    /// phase is 1-based. The time shown is the sum of chargeTime over indices phase-1 down to 0, so
    /// it is cumulative and includes this phase: with charge times 2 and 3, phase 2 reads 5s. The
    /// time part is skipped when this phase's own chargeTime is 0.
    /// </summary>
    string SetChargeText(ShipBattle.ChargePhase chargePhase, int phase) {
        StringBuilder builder = new StringBuilder();

        if (chargePhase.chargeTime != 0) {
            builder.Append( LanguageManager.Get("PvpPreviewAfter") );

            int chargeTime = 0;
            for (int i = phase-1; i > -1; i--) {
                chargeTime += this.currentAction.chargePhases[i].chargeTime;
            }
            builder.Append( chargeTime.ToString() );
            builder.Append("s");
        }
        // Optional fields are shown as the signed difference from the action's base value. A phase
        // bonus of 15 against a base of 10 appends a comma, +5 and the bonus type. A zero
        // difference appends the bare number with no comma or sign.
        if (chargePhase.bonusAmount.HasValue) {
            int amount = chargePhase.bonusAmount.GetOr(0);
            amount -= this.currentAction.bonusAmount;

            if (amount > 0) {
                builder.Append(", +");
            } else if (amount < 0) {
                builder.Append(", -");
            }
            builder.Append( Mathf.Abs(amount).ToString() );
            builder.Append(" ");
            builder.Append( this.currentAction.bonusType.ToString() );
        }
        // The ability amount is not compared with a base value;
        // ShipBattleAbilityItem.GetAbilityText turns it into text.
        if (chargePhase.abilityAmount.HasValue) {
            int amount = chargePhase.abilityAmount.GetOr(0);
            builder.Append(", ");

            string abilityName = ShipBattleAbilityItem.GetAbilityText(this.currentAction, amount);
            builder.Append( abilityName );
        }
        if (chargePhase.cooldown.HasValue) {
            float amount = chargePhase.cooldown.GetOr(0f);
            amount -= this.currentAction.cooldown;

            if (amount > 0) {
                builder.Append(", +");
            } else if (amount < 0) {
                builder.Append(", -");
            }
            builder.Append( Mathf.Abs(amount).ToString() );
            builder.Append( "s" );
            builder.Append( LanguageManager.Get("PvpPreviewCooldown") );
        }

        if (chargePhase.duration.HasValue) {
            float amount = chargePhase.duration.GetOr(0f);
            amount -= this.currentAction.duration;

            if (amount > 0) {
                builder.Append(", +");
            } else if (amount < 0) {
                builder.Append(", -");
            }
            builder.Append( Mathf.Abs(amount).ToString() );
            builder.Append( "s" );
            builder.Append( LanguageManager.Get("PvpPreviewDuration") );
        }

        // The penalty difference is measured against penalty.amount and labelled with the penalty
        // type.
        if (chargePhase.penaltyAmount.HasValue) {
            int amount = chargePhase.penaltyAmount.GetOr(0);
            amount -= this.currentAction.penalty.amount;

            if (amount > 0) {
                builder.Append(", +");
            } else if (amount < 0) {
                builder.Append(", -");
            }
            builder.Append( Mathf.Abs(amount).ToString() );
            builder.Append( " " );
            builder.Append( this.currentAction.penalty.type.ToString() );
        }

        return builder.ToString();
    }

    /// <summary>
    /// Shows one slot per charge phase. Slots beyond the action's phase count are hidden, and
    /// phases beyond the number of slots are not displayed. With no phases, the whole phase block
    /// is hidden.
    /// </summary>
    void SetChargeInfo() {
        if (this.currentAction.chargePhases.Length > 0) {
            if (this.phasesObj != null) this.phasesObj.SetActive(true);
            for (int i = 0; i < this.phases.Length; i++) {
                if (i < this.currentAction.chargePhases.Length) {
                    this.phases[i].obj.SetActive(true);
                    int phase = i+1;
                    this.phases[i].txt.text = SetChargeText(this.currentAction.chargePhases[i], phase);
                } else {
                    this.phases[i].obj.SetActive(false);
                }
            }
        } else {
            if (this.phasesObj != null) this.phasesObj.SetActive(false);
        }
    }

    /// <summary>
    /// When the action has a limit, the first limit markers are shown and the rest hidden. With
    /// limit 2 and four markers, markers 0 and 1 are active and 2 and 3 are hidden.
    /// </summary>
    void SetLimitedInfo() {
        if (this.currentAction.HasLimit) {
            if (this.limitedContainer != null) this.limitedContainer.SetActive(true);
            for (int i = 0; i < this.limitedUseObjects.Length; i++) {
                if (i < this.currentAction.limit) {
                    this.limitedUseObjects[i].obj.SetActive(true);
                } else {
                    this.limitedUseObjects[i].obj.SetActive(false);
                }
            }
        } else {
            if (this.limitedContainer != null) this.limitedContainer.SetActive(false);
        }
    }
}
