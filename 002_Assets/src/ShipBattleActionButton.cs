/*
 * Drives one battle action button from a live ShipBattle.ActionState and the ShipBattleUnit that
 * owns it. Set binds both, after Clear has unbound any previous pair. It subscribes to unit and
 * action events and paints the icon, stat colour, frame material, use-limit pips and charge pips
 * for the action's bonus type. Update then polls the action's Mode each frame: a change runs
 * OnModeChanged once to restyle the button and switch particles, and the current mode drives
 * per-frame fills and the cooldown text. Event handlers refresh the bonus figure and ready
 * particles in between, and each scale punch goes through PrepareForPunch so tagged tweens don't
 * stack.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleActionButton : MonoBehaviour
{
    /// <summary>
    /// Per-stat visuals chosen by StatParticleType: the active-effect prefab, the colour spread
    /// across the button, and the frame material.
    /// </summary>
    [Serializable]
    public class StatParticles
    {
        public GameObject prefab;
        public Color color;
        public Material material;
    }

    public Material defaultFrameMat;
    public Image frameImg;
    public Button button;
    public BattleStat stat;
    private Image statImg;
    public WebSprite actionImg;
    public WebSprite crewImg;
    public Image chargeStageImg;
    public CanvasGroup overlayGroup;
    public Image overlayImg;
    public Image overlayImgColor;
    public BattleStat floatyStat;
    public CanvasGroup floatyCanvas;
    public CanvasGroup statCanvas;
    public CanvasGroup cooldownCanvas;
    public Image cooldownImg;
    public TextMeshProUGUI cooldownText;
    public GameObject[] limitObj;
    public CanvasGroup limitGrp;
    public TextMeshProUGUI chargeTxt;
    public StatParticles[] statParticle;
    /// <summary>
    /// Starts as the enum cast from -1; LoadActiveParticles only instantiates an effect when the
    /// requested type differs from this value.
    /// </summary>
    private ShipBattle.CondensedStatType _activeParticleType = (ShipBattle.CondensedStatType)(-1);

    public Image[] chargeImg;
    public GameObject[] chargeObj;
    public CanvasGroup chargeCanvas;
    private Vector3 _origPos;

    public ShipBattle.UnitAction Action { get { return _action.Action; } }

    public GameObject chargingParticlePrefab;
    private ParticleSystem chargingParticle;
    public GameObject readyParticlePrefab;
    private ParticleSystem readyParticle;

    /// <summary>
    /// Reset to -1 by Clear, so the next Update sees a mode change and restyles the button for the
    /// newly bound action.
    /// </summary>
    private ShipBattle.ActionMode _lastMode = (ShipBattle.ActionMode)(-1);
    private ShipBattle.ActionState _action;

    /// <summary>
    /// Caches the stat's Image for SetColor and the starting scale that PrepareForPunch restores
    /// before each punch tween.
    /// </summary>
    private void Awake()
    {
        statImg = stat.GetComponent<Image>();
        _initialScale = transform.localScale;
    }

    public void Start()
    {
        SetupParticles();
        // Listeners are removed before being added, so repeated calls to this public method don't
        // stack duplicate ShowInfo/HideInfo handlers.
        var lpTrigger = GetComponent<LongPressEventTrigger>();
        if (lpTrigger != null)
        {
            lpTrigger.onLongPress.RemoveAllListeners();
            lpTrigger.onReleased.RemoveAllListeners();

            lpTrigger.onLongPress.AddListener(ShowInfo);
            lpTrigger.onReleased.AddListener(HideInfo);
        }
    }

    public void HideInfo()
    {
        var popup = UIMgr.Instance.FindPanel<ActionPreviewPopup>();

        if (popup != null)
        {
            popup.Close();
        }
    }

    public void ShowInfo()
    {
        var popup = UIMgr.Instance.FindPanel<ActionPreviewPopup>();

        if (popup != null)
        {
            // Opens the preview for the bound action, tinted by its bonus type's colour, with no
            // engage callback and no skill; needs Set to have bound a non-null action.
            popup.Set(_action.Action, GetComponent<RectTransform>(), StatParticleType(_action.BonusType).color, null, false, Skill.none);
            popup.Open();
        }
    }

    private void SetupParticles()
    {
        // Each particle object is created once per button; the null checks make repeated Start
        // calls reuse the existing instances.
        if (chargingParticlePrefab != null && chargingParticle == null)
        {
            chargingParticle = LoadParticles(chargingParticlePrefab);
        }

        if (readyParticlePrefab != null && readyParticle == null)
        {
            readyParticle = LoadParticles(readyParticlePrefab);
        }
    }

    private ParticleSystem LoadParticles(GameObject particlePrefab)
    {
        var particleObj = GameObject.Instantiate(particlePrefab);
        // Parenting with worldPositionStays false keeps the instance's local transform relative to
        // the button, and copying the layer puts it on the button's layer.
        particleObj.transform.SetParent(transform, false);
        particleObj.transform.Reset();
        particleObj.layer = gameObject.layer;

        return particleObj.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Maps the three condensed stat types to slots 0, 1 and 2 of statParticle, so the inspector
    /// array must be filled in that order; any other type yields null.
    /// </summary>
    private StatParticles StatParticleType(ShipBattle.CondensedStatType bonusType)
    {
        switch (bonusType)
        {
            case ShipBattle.CondensedStatType.Attack:
                return statParticle[0];
            case ShipBattle.CondensedStatType.Evasion:
                return statParticle[1];
            case ShipBattle.CondensedStatType.Accuracy:
                return statParticle[2];
            default:
                return null;
        }
    }

    private void LoadActiveParticles(ShipBattle.CondensedStatType bonusType)
    {
        var particle = StatParticleType(bonusType).prefab;
        // Skips the rebuild when there is no prefab or the type equals _activeParticleType;
        // otherwise the previous effect's object, reached through its Animation component, is
        // destroyed before the new one is created.
        if (particle != null && _activeParticleType != bonusType)
        {
            if (_activeAnimation != null)
            {
                Destroy(_activeAnimation.gameObject);
            }

            var obj = Instantiate(particle);
            // The ParticleSystem may sit on a child while the Animation is read from the root; the
            // two-argument EnsureStarted/EnsureStopped drive both together.
            _activeParticle = obj.GetComponentInChildren<ParticleSystem>();
            _activeAnimation = obj.GetComponent<Animation>();

            obj.transform.SetParent(transform, false);
            obj.transform.Reset();
            obj.layer = gameObject.layer;
        }
    }


    private void UpdateChargePhaseImages()
    {
        // A zero or negative phase count hides the charge pips entirely.
        if (_action.ChargePhaseCount <= 0 )
        {
            if (chargeCanvas != null)
            {
                chargeCanvas.SetVisible(false);
            }
            return;
        }
        else if (chargeImg.Length > 0 && chargeObj.Length > 0)
        {

            if (chargeCanvas != null)
            {
                chargeCanvas.SetVisible(true);
            }

            // Pips beyond ChargePhaseCount are deactivated and completed phases show full.
            // Example: count 3, phase 1 leaves pips 0–2 active, pip 0 full and pips 1 and 2 empty;
            // Update then fills pip 1 while Charging. chargeImg is indexed with the same i, so it
            // must be at least as long as chargeObj.
            for (int i = 0; i < chargeObj.Length; i++)
            {
                chargeObj[i].SetActive(i < _action.ChargePhaseCount);
                if (_action.ChargePhase > i)
                {
                    chargeImg[i].fillAmount = 1;
                }
                else
                {
                    chargeImg[i].fillAmount = 0;
                }
                    
            }
        }
        else
        {
            if (chargeCanvas != null)
            {
                chargeCanvas.SetVisible(false);
            }            
        }       
    }


    private void UpdateLimitInfo()
    {
        if (limitObj != null && limitGrp != null)
        {
            // A negative count hides the pip group; zero or more shows it.
            var count = _action.UsesRemaining();
            var visible = count >= 0;

            if (count < 0)
            {
                limitGrp.SetVisible(visible);
                return; 
            }
            else if (visible)
            {
                limitGrp.SetVisible(visible);
                // Pips at index count and above only have their particles stopped here; their
                // active state is set in Set and Clear. Example: count 1 with three pips stops the
                // particles of pips 1 and 2 if those pips are active.
                for (int i = 0; i < limitObj.Length; i++)
                {
                    var isVisible = i < count;
                    if (!isVisible && limitObj[i].gameObject.activeSelf)
                    {
                        limitObj[i].GetComponentInChildren<ParticleSystem>().Stop();
                    }
                }
            }
        }
    }

    private Vector3 _initialScale;
    private ParticleSystem _activeParticle;
    private Animation _activeAnimation;

    /// <summary>
    /// Completes any running tween tagged with this object's name, including the stat punch from
    /// UpdateBonusText. It then kills tweens on this transform and restores the Awake scale, so an
    /// interrupted punch doesn't leave the button at a scaled size.
    /// </summary>
    private void PrepareForPunch()
    {
        if (DOTween.IsTweening(gameObject.name))
        {
            DOTween.Complete(gameObject.name);
        }

        DOTween.Kill(transform);
        transform.localScale = _initialScale;
    }

    public void AnimateEnemyAction()
    {
        PrepareForPunch();
        // Longer, softer variant of the AnimateStats punch, tagged with the object name so
        // PrepareForPunch can complete it.
        transform.DOPunchScale(new Vector3(0.8f, 0.8f, 0.8f), 0.8f, 0, 0f).SetEase(Ease.InSine).SetId(gameObject.name);
    }

    public void AnimateStats(Vector3 targetPos, Action onComplete)
    {
        // Empties every charge pip before the stat flies off.
        for (int i = 0; i < chargeImg.Length; i++)
        {
            chargeImg[i].fillAmount = 0;
        }

        // Remembers the floating stat's start position so the completion callback can send it back
        // there.
        _origPos = floatyStat.transform.position;

        var bonusType = _action.Action.bonusType;
        floatyStat.Set(bonusType, _action.BonusAmount(), true, _unit);

        PrepareForPunch();
        // Timeline from the call: button punch from 0 to 0.2s, floating stat fades in from 0.25 to
        // 0.45s, then moves to targetPos from 0.45 to 0.95s.
        transform.DOPunchScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f, 10, 1f).SetEase(Ease.InSine).SetId(gameObject.name);
        floatyCanvas.DOFade(1, 0.2f).SetDelay(0.25f).SetEase(Ease.OutSine);
        floatyStat.transform.DOMove(targetPos, 0.5f).SetDelay(0.45f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            // After arrival the stat fades out over 0.1s and slides home after a further 0.5s
            // delay; onComplete runs at arrival, not after the return move.
            floatyCanvas.DOFade(0, 0.1f).SetEase(Ease.InSine);
            floatyStat.transform.DOMove(_origPos, 0.1f).SetDelay(0.5f);

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }


    public void Set(ShipBattle.ActionState action, ShipBattleUnit unit)
    {
        // Clear runs first so handlers on the previously bound unit and action are removed while
        // their references are still held.
        Clear();

        // Overwritten with the floating stat's position at the start of AnimateStats.
        _origPos = transform.position;
        _action = action;
        _unit = unit;
        // A null action leaves the button cleared, and Update then returns early each frame.
        if (_action != null)
        {
            var bonusType = action.BonusType;
            floatyCanvas.SetVisible(false);
            // Baseline for OnStatusChanged, which only reacts when this value flips.
            _lastAbilityWillFire = _action.AbilityWillFire(_unit);
            UpdateBonusText();
            // Each subscription is undone in Clear, which relies on _unit and _action still
            // pointing at these objects.
            _unit.StatusChanged += OnStatusChanged;
            _unit.BaseStatsChanged += UpdateBonusText;
            _action.ChargePhaseChanged += OnChargePhaseChanged;

            LoadActiveParticles(bonusType);
            // Pips are only activated when at least one use remains; otherwise they stay inactive
            // from Clear.
            if (_action.UsesRemaining() > 0)
            {
                for (int i = 0; i < limitObj.Length; i++)
                {
                    var active = i < _action.UsesRemaining();
                    limitObj[i].SetActive(active);
                }
            }

            if (_action.ChargePhaseCount > 0)
            {
                // Charge text is only set for actions with charge phases; OnChargePhaseChanged
                // keeps it current afterwards.
                chargeTxt.text = _action.ChargePhase.ToString();
            }

            Color bonusColor = StatParticleType(bonusType).color;
           
            SetColor(bonusColor);
            frameImg.material = StatParticleType(bonusType).material;

            // Crew actions show their icon through crewImg and others through actionImg; only one
            // of the two is active.
            actionImg.gameObject.SetActive(!action.Action.isCrew);
            crewImg.gameObject.SetActive(action.Action.isCrew);

            if (action.Action.isCrew)
            {
                crewImg.ImageRef = action.Action.icon;
            }
            else
            {
                actionImg.ImageRef = action.Action.icon;
            }
            UpdateLimitInfo();
            UpdateChargePhaseImages();
        }
    }

    public void Clear()
    {
        if (_unit != null)
        {
            _unit.StatusChanged -= OnStatusChanged;
            _unit.BaseStatsChanged -= UpdateBonusText;
        }

        if (_action != null)
        {
            _action.ChargePhaseChanged -= OnChargePhaseChanged;
        }

        if (limitObj != null)
        {
            for (int i = 0; i < limitObj.Length; i++)
            {
                limitObj[i].SetActive(false);
            }
        }
        

        _action = null;
        _unit = null;
        // Reset so the next bound action gets a full OnModeChanged pass on its first Update.
        _lastMode = (ShipBattle.ActionMode)(- 1);
        _lastAbilityWillFire = false;
        
    }

    private void SetColor(Color bonusColor)
    {
        if (floatyStat.icon != null)
        {
            floatyStat.icon.ImageCom.color = bonusColor;
        }

        floatyStat.label.color = bonusColor;
        statImg.color = bonusColor;
        cooldownImg.color = bonusColor;

        if (chargeStageImg != null)
        {
            chargeStageImg.color = bonusColor;
        }

        for (int i = 0; i < chargeImg.Length; i++)
        {
            chargeImg[i].color = bonusColor;
        }

        for (int i = 0; i < limitObj.Length; i++)
        {
            var particle = limitObj[i].GetComponentInChildren<ParticleSystem>();
            // Dividing a Color halves all four channels, alpha included: (1, 0.6, 0.2, 1) becomes
            // (0.5, 0.3, 0.1, 0.5). Each limit pip needs a ParticleSystem among its children.
            particle.startColor = bonusColor / 2f;
        }

        // Keeps the hue but fixes alpha at 0.5 for the overlay tint.
        overlayImgColor.color = new Color(bonusColor.r, bonusColor.g, bonusColor.b, 0.5f);
    }

    /// <summary>
    /// A phase change updates the number, the pip fills and the expected bonus together.
    /// </summary>
    private void OnChargePhaseChanged()
    {
        chargeTxt.text = _action.ChargePhase.ToString();
        UpdateChargePhaseImages();
        UpdateBonusText();
    }

    private bool _lastAbilityWillFire = false;
    private ShipBattleUnit _unit;

    private void OnStatusChanged()
    {
        // Refreshes visuals only when AbilityWillFire flips, so status events that leave it
        // unchanged cost only this check.
        var willFire = _action.AbilityWillFire(_unit);
        if (willFire != _lastAbilityWillFire)
        {
            _lastAbilityWillFire = willFire;
            if (readyParticle != null)
            {
                UpdateReadyParticles();
            }
            UpdateBonusText();
        }
    }

    private void UpdateReadyParticles()
    {
        // The ready effect plays only while the action is Ready and its ability will fire; if
        // either condition fails, the effect is stopped.
        if (_action.Ready && _lastAbilityWillFire)
        {
            EnsureStarted(readyParticle);
        }
        else
        {
            EnsureStopped(readyParticle);
        }
    }

    private void UpdateBonusText()
    {
        var combinedModifiers = _action.AbilityWillFire(_unit);
        // Shows the expected bonus for the current will-fire state, then punches the stat under
        // the button's tween id.
        stat.Set(_action.BonusType, _action.ExpectedBonus(combinedModifiers), true, _unit);
        PrepareForPunch();
        stat.gameObject.transform.DOPunchScale(new Vector3(0.4f, 0.4f, 0.4f), 0.2f, 10, 1f).SetEase(Ease.OutSine).SetId(gameObject.name);
    }

    private void SetInteractable(bool interactable)
    {
        // Writes only on change, so repeated mode styling doesn't reassign the same state.
        if (button.interactable != interactable)
        {
            button.interactable = interactable;
        }
    }

    /// <summary>
    /// Stops only a playing system, so repeated calls from OnModeChanged are harmless.
    /// </summary>
    private void EnsureStopped(ParticleSystem system)
    {
        if (system != null)
        {
            if (system.isPlaying)
            {
                system.Stop();
            }
        }
    }

    private void EnsureStarted(ParticleSystem system)
    {
        if (system != null)
        {
            // A paused system is neither stopped nor playing, so it is left paused; a running
            // effect is not restarted.
            if (system.isStopped)
            {
                system.Play();
            }
        }
    }

    /// <summary>
    /// The animation is stopped only when the particle system was playing.
    /// </summary>
    private void EnsureStopped(ParticleSystem system, Animation animation)
    {
        if (system != null)
        {
            if (system.isPlaying)
            {
                system.Stop();
                if (animation != null)
                {
                    animation.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Plays the animation together with the particles, and only when the system was stopped.
    /// </summary>
    private void EnsureStarted(ParticleSystem system, Animation animation)
    {
        if (system != null)
        {
            if (system.isStopped)
            {
                system.Play();
                animation.Play();
            }
        }
    }

    private int _lastTimeRemaining = 0;
    /// <summary>
    /// Truncates to whole seconds (4.7 shows "4s") and rewrites the text only when that integer
    /// changes; because the cache starts at 0, an initial value of 0 leaves the text untouched.
    /// </summary>
    private void UpdateCooldownText()
    {
        var remaining = (int)_action.TimeRemaining;
        if (remaining != _lastTimeRemaining)
        {
            _lastTimeRemaining = remaining;
            cooldownText.text = remaining + "s";
        }
    }

    private void OnModeChanged()
    {
        // Runs once per mode change from Update. Active modes lock the button, showing the
        // cooldown text over a full overlay. Ready and Charging re-enable it with bonus colours.
        // CoolingDown and UsedUp grey it out with the default frame material, differing in overlay
        // visibility and in whether the charging effect runs.
        switch (_action.Mode)
        {
            case ShipBattle.ActionMode.Active:
            case ShipBattle.ActionMode.AbilityActive:
                crewImg.ImageCom.color = Color.white;
                actionImg.ImageCom.color = Color.white;
                SetColor(StatParticleType(_action.BonusType).color);
                frameImg.material = StatParticleType(_action.BonusType).material;
                SetInteractable(false);
                overlayGroup.SetVisible();
                // Full overlay while active; Update only changes the overlay fill in CoolingDown.
                overlayImg.fillAmount = 1;
                statCanvas.SetVisible(false);
                cooldownCanvas.SetVisible(true);
                UpdateLimitInfo();
                EnsureStopped(readyParticle);
                EnsureStopped(chargingParticle);
                EnsureStarted(_activeParticle, _activeAnimation);
                break;
            case ShipBattle.ActionMode.Ready:
                // Only the Ready transition punches the button.
                PrepareForPunch();
                transform.DOPunchScale(new Vector3(0.4f, 0.4f, 0.4f), 0.2f, 10, 1f)
                    .SetEase(Ease.OutSine)
                    .SetId(gameObject.name);
                crewImg.ImageCom.color = Color.white;
                actionImg.ImageCom.color = Color.white;
                SetColor(StatParticleType(_action.BonusType).color);
                frameImg.material = StatParticleType(_action.BonusType).material;
                SetInteractable(true);
                overlayGroup.SetVisible(false);
                statCanvas.SetVisible();
                cooldownCanvas.SetVisible(false);
                UpdateReadyParticles();
                EnsureStopped(chargingParticle);
                EnsureStopped(_activeParticle, _activeAnimation);
                break;
            case ShipBattle.ActionMode.Charging:
                crewImg.ImageCom.color = Color.white;
                actionImg.ImageCom.color = Color.white;
                SetColor(StatParticleType(_action.BonusType).color);
                frameImg.material = StatParticleType(_action.BonusType).material;
                SetInteractable(true);
                overlayGroup.SetVisible(false);
                statCanvas.SetVisible();
                cooldownCanvas.SetVisible(false);
                UpdateReadyParticles();
                // The charging effect runs only in CoolingDown; Charging shows its progress
                // through the pips instead.
                EnsureStopped(chargingParticle);
                EnsureStopped(_activeParticle, _activeAnimation);
                break;
            case ShipBattle.ActionMode.CoolingDown:
                crewImg.ImageCom.color = Color.grey;
                actionImg.ImageCom.color = Color.grey;
                SetColor(Color.grey);
                frameImg.material = defaultFrameMat;
                SetInteractable(false);
                // The overlay is shown here, and Update makes its fill track the remaining
                // cooldown.
                overlayGroup.SetVisible();
                statCanvas.SetVisible();
                cooldownCanvas.SetVisible(false);
                EnsureStopped(readyParticle);
                EnsureStarted(chargingParticle);
                EnsureStopped(_activeParticle, _activeAnimation);
                break;
            case ShipBattle.ActionMode.UsedUp:
                crewImg.ImageCom.color = Color.grey;
                actionImg.ImageCom.color = Color.grey;
                SetColor(Color.grey);
                frameImg.material = defaultFrameMat;
                SetInteractable(false);
                overlayGroup.SetVisible(false);
                statCanvas.SetVisible();
                cooldownCanvas.SetVisible(false);
                EnsureStopped(readyParticle);
                EnsureStopped(chargingParticle);
                EnsureStopped(_activeParticle, _activeAnimation);
                break;
        }
    }



    /// <summary>
    /// Mode is polled rather than evented: OnModeChanged runs before _lastMode is recorded, and the
    /// per-frame work for the current mode follows in the same frame.
    /// </summary>
    public void Update()
    {
        if (_action == null)
        {
            return;
        }
        

        if (_action.Mode != _lastMode)
        {
            OnModeChanged();
            _lastMode = _action.Mode;
        }

        switch (_action.Mode)
        {
            case ShipBattle.ActionMode.Active:
            case ShipBattle.ActionMode.AbilityActive:
                UpdateCooldownText();
                break;
            case ShipBattle.ActionMode.Ready:
                break;
            case ShipBattle.ActionMode.CoolingDown:
                    
                // Fill follows PercentTimeRemaining unless it exceeds 0.999, where it snaps to 1:
                // 0.4 gives 0.4, 0.9995 gives 1, and anything above 1 also gives 1.
                overlayImg.fillAmount = ((1 - _action.PercentTimeRemaining) >= 0.001f) ? _action.PercentTimeRemaining : 1;

                break;
            case ShipBattle.ActionMode.Charging:
                
                if (chargeImg.Length > 0)
                {                    
                    // Fills the pip for the phase in progress as time passes (0.25 remaining gives
                    // 0.75); ChargePhase must be a valid index into chargeImg.
                    chargeImg[_action.ChargePhase].fillAmount = 1 - _action.PercentTimeRemaining;
                }
                
                break;
        }
    }
}
