/*
 * Animates a crew member's XP bar and level number. Level and MaxLevel rewrite their labels only
 * when the value changes. AnimateXpGain is a coroutine that runs AnimateIncrease once for the base
 * XP and, if there is any, once more for the bonus XP, wrapping the bar from full back to empty at
 * each level gained. AnimateTo and AnimateMaxLevelTo instead return DOTween sequences that the
 * caller runs. Start calls Reset, which hides the level-up and bonus overlays and stops every
 * particle effect.
 */
using System.Collections;
using TalreRia;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CrewXpSlider : MonoBehaviour {
    public Slider slider;
    public Image sliderFill;
	public TextMeshProUGUI levelTxt;
	public TextMeshProUGUI xpTxt;
	public TextMeshProUGUI maxLevelTxt;
    public ParticleSystem levelUpParticles;
    public ParticleSystem bonusParticles;
    public ParticleSystem barParticles;
    public CanvasGroup levelUpGroup;
    public CanvasGroup bonusGroup;
    public CanvasGroup sliderGroup;

    /// <summary>
    /// -1 is never a real level, so the first assignment of any level writes the label.
    /// </summary>
    private int _level = -1;
    public int Level {
        get { return _level; }
        set {
            if (_level != value) {
                _level = value;
				if (levelTxt != null) {
					levelTxt.text = _level.ToString ();
				}
            }
        }
    }

    /// <summary>
    /// Starts at -1 for the same reason as _level, so the first MaxLevel assignment always updates
    /// maxLevelTxt.
    /// </summary>
    private int _maxLevel = -1;
    public int MaxLevel {
        get { return _maxLevel; }
        set {
            if (_maxLevel != value) {
                _maxLevel = value;
                if (maxLevelTxt != null) {
                    maxLevelTxt.text = _maxLevel.ToString ();
                }
            }
        }
    }

	private void Start() {
		Reset ();
	}

	public void Reset() {
		sliderGroup.SetVisible (true);
		levelUpGroup.SetVisible (false);
        if (levelUpParticles != null) { levelUpParticles.Stop (); }

		if(bonusGroup != null) { bonusGroup.SetVisible(false); }
		if(bonusParticles != null) { bonusParticles.Stop(); }

        DoBarSparkles(false);
	}

	/// <summary>
	/// Jumps the bar straight to a value with no tween; unlike AnimateIncrease, it keeps the range
	/// the caller passes.
	/// </summary>
	public void Set(int level, float sliderValue, float min = 0.0f, float max = 1.0f) {
		slider.minValue = min;
		slider.maxValue = max;
		slider.value = sliderValue;
		Level = level;
	}

	private void DoBarSparkles(bool value = true) {
		if (barParticles != null) {
			if (value) {
				barParticles.Play ();
			} else {
				barParticles.Stop ();
			}
		}
	}

    /// <summary>
    /// Runs revolutions + 1 passes of 0.5 s each. Every pass but the last fills to 1, resets the
    /// bar to 0 and adds a level; the last pass fills to endValue. For example, start 0.3, end 0.6
    /// and revolutions 2 go 0.3→1, level+1, 0→1, level+1, then 0→0.6.
    /// </summary>
    IEnumerator AnimateIncrease(float startValue, float endValue, int startLevel, int revolutions) {
        var didLevelUp = revolutions > 0;

        int currentLevel = startLevel;
        slider.minValue = 0.0f;
        slider.maxValue = 1.0f;
        slider.value = startValue;
        Level = startLevel;
        levelUpGroup.alpha = 0; // just in case, turn off level up text

        DoBarSparkles();

        while(revolutions >= 0) {
            var revolutionEndValue = (revolutions > 0) ? 1.0f : endValue;
            slider.DOValue(revolutionEndValue, 0.5f);
            yield return Yielders.Seconds(0.5f);
            // Unity's null check is true once the object is destroyed, so the coroutine stops
            // instead of touching a dead slider.
            if (this == null) { yield break; }

            // Completing the tween makes the bar land exactly on its target before it is reset or
            // the next pass starts.
            slider.DOKill(true);
            if(revolutions > 0) {
                slider.value = 0;
                currentLevel += 1;
            }
			Level = currentLevel;
            revolutions--;
        }

        if (didLevelUp) {
			levelTxt.color = UIConfig.UIColor.Orange;

            if (levelUpParticles != null) { levelUpParticles.Play(); }
            levelUpGroup.DOFade(1.0f, 1.0f).SetEase(Ease.OutExpo);
            yield return Yielders.Seconds(1.0f);
        } else {
			levelTxt.color = Color.white;
		}
            
		DoBarSparkles (false);
    }

    public IEnumerator AnimateXpGain(Crew crew, int baseXpGained, int bonusXpGained) {
        // Zero XP gained is shown as max level: orange bar and label, with no animation.
        if(baseXpGained + bonusXpGained == 0) {
            xpTxt.text = LanguageManager.Get("MaxLevel");
            sliderFill.color = UIConfig.UIColor.Orange;
            // animate the orange!
			Level = crew.level;
			levelTxt.color = UIConfig.UIColor.Orange;
			yield break;
        }

        sliderFill.color = UIConfig.UIColor.GrayLight;
        xpTxt.text = string.Format("+{0} XP", baseXpGained);

        var startLevel = crew.previousKnownLevel;
        
        var totalXpGained = baseXpGained + bonusXpGained;
        var totalLevelsGained = crew.level-crew.previousKnownLevel;

        // Shares the levels gained in proportion to the XP split. For example, 3 levels with base
        // 200 and bonus 100 gives floor(3·100/300) = 1 bonus level and 2 base levels.
        var bonusLevelsGained = (int)System.Math.Floor((float)(totalLevelsGained*bonusXpGained)/(float)totalXpGained);
        // If the proportion rounds down to zero but the XP earned into the current level is less
        // than the bonus, then the bonus crossed a level boundary. For example, 1 level, base 90,
        // bonus 10, with 5 XP into the new level: the bonus gets the level and the base gets 0.
        if(bonusLevelsGained == 0 && (crew.xp - crew.xpForCurrentLevel) < bonusXpGained) {
            bonusLevelsGained = 1;
        }
        var baseLevelsGained = totalLevelsGained-bonusLevelsGained;

        var startValue = crew.PreviousNormalizedXp(crew.xp-(baseXpGained+bonusXpGained));
        var bonusValue = crew.NormalizedXpRelative(bonusXpGained);
        var finalValue = crew.NormalizedXp();
        // Clamped at 0 because the bonus can span more than the fill of the final level, which
        // would make this difference negative.
        var baseEndValue = System.Math.Max(0, (finalValue-bonusValue));
        if(bonusGroup != null) { bonusGroup.alpha = 0; }

        yield return StartCoroutine(AnimateIncrease(startValue, baseEndValue, startLevel, baseLevelsGained));
        // if the crew is at max xp _from the start_, there will be no magic boost
        // stop here, then continue with the "max xp" text
        if(startValue < 1.0f && bonusGroup != null && bonusValue > 0) {
            yield return Yielders.Seconds(1.0f);
            // if levels happened, turn off the level up particles
            if(baseLevelsGained > 0) {
                yield return Yielders.Seconds(1.0f);
                levelUpGroup.DOFade(0.0f, 0.5f).SetEase(Ease.InExpo);
                yield return Yielders.Seconds(0.5f);
                if(levelUpParticles != null) { levelUpParticles.Stop(); }    
            }

            // turn is blue and show magic xp 
            if(sliderFill != null) { sliderFill.color = UIConfig.UIColor.BlueHighlight; }
            if(bonusParticles != null) { bonusParticles.Play(); }
            bonusGroup.DOFade(1.0f, 1.0f).SetEase(Ease.InExpo);
            xpTxt.DOFade(0.0f, 0.5f).OnComplete(() => {
                xpTxt.text = string.Format("+{0} XP", bonusXpGained);
                xpTxt.DOFade(1.0f, 0.5f);
            });

            // Starts from Level as the base phase left it, so the bonus wraps keep counting from
            // there.
            yield return StartCoroutine(AnimateIncrease(baseEndValue, finalValue, Level, bonusLevelsGained));
        }

        // Once XP is saturated, the label is swapped to max level after a pause long enough for
        // the bonus effects to play out.
        if(startValue < 1.0f && crew.XpSaturated()) {
            yield return Yielders.Seconds(2.5f);
            xpTxt.DOFade(0.0f, 0.5f).OnComplete(() => {
                xpTxt.text = LanguageManager.Get("MaxLevel");
                if(sliderFill != null) { sliderFill.color = UIConfig.UIColor.Orange; }
                xpTxt.DOFade(1.0f, 0.5f);
            });
        }
    }

    private void ResetLevelUp() {
        levelUpGroup.alpha = 0.0f;
        if (levelUpParticles != null) { levelUpParticles.Stop(); }
    }

    /// <summary>
    /// Builds one 0.25 s tween for each level between _level and the target, plus one for the final
    /// value. The loop bounds are read when the sequence is built, so calling Level while it runs
    /// does not change the number of wraps.
    /// </summary>
    public Sequence AnimateTo(int level, float value) {
        var levels = level - _level;
        var didLevelUp = (levels != 0);
        DoBarSparkles();

        Sequence levelSequence = DOTween.Sequence();

        for (int i = level - _level; i >= 0; i--) {
            // Go to max or desired value
            var endValue = i > 0 ? 1.0f : value;
            Tweener valueTween = slider.DOValue(endValue, 0.25f);

            // Handle spinning around loop for level up
            if (i > 0) {
                valueTween.OnComplete(() => {
                    slider.value = 0;
                    // _level is read when each tween finishes, so each wrap adds one to whatever
                    // the previous wrap left.
                    Level = _level + 1;
                });
            } else {
                // Sparkles stop only after the last tween; the wrap tweens leave them running.
                valueTween.OnComplete(() => { DoBarSparkles(false); });
            }

            levelSequence.Append(valueTween);
        }
        if (didLevelUp) { levelSequence.Append(BuildLevelUpSequence()); }
		return levelSequence;
    }

    private Sequence BuildLevelUpSequence() {
        Sequence resultSequence = DOTween.Sequence();

        resultSequence.Append(levelTxt.DOColor(UIConfig.UIColor.Orange, 0.25f).SetLoops(2, LoopType.Yoyo));
        resultSequence.Join(levelTxt.transform.DOScale(2.0f, 0.25f).SetLoops(2, LoopType.Yoyo));
        // The particles start while the sequence is being built, not when playback reaches this
        // step.
        if (levelUpParticles != null) { levelUpParticles.Play(); }
        resultSequence.Append(levelUpGroup.DOFade(1.0f, 0.5f).SetEase(Ease.OutExpo));
        resultSequence.AppendInterval(1.0f);
        // The near-zero duration makes the overlay vanish almost at once after the one-second
        // hold.
        resultSequence.Append(levelUpGroup.DOFade(0.0f, 0.01f).SetEase(Ease.OutExpo));
        
        resultSequence.AppendCallback(ResetLevelUp);

        return resultSequence;
    }

    public Sequence AnimateMaxLevelTo(int level) {
        Sequence resultSequence = DOTween.Sequence();

        resultSequence.AppendCallback(() => { DoBarSparkles(); });

        // Append returns the same sequence, so neg is resultSequence. DOTween.To counts MaxLevel
        // up through the int setter over 0.5 s, which updates the label on each new value.
        var neg = resultSequence.Append(DOTween.To(() => MaxLevel, (newLevel) => { MaxLevel = newLevel; }, level, 0.5f));
        neg.Append(maxLevelTxt.DOColor(UIConfig.UIColor.Orange, 0.25f).SetLoops(2, LoopType.Yoyo));
        neg.Join(maxLevelTxt.transform.DOScale(2.0f, 0.25f).SetLoops(2, LoopType.Yoyo));

        resultSequence.AppendCallback(() => { DoBarSparkles(false); });

        return resultSequence;
    }
}
