/*
 * Shows one bonus applied to a challenge as a popup with its name, value and a type-specific icon.
 * The popup scales in with a particle burst, holds, then flies toward targetPosition while
 * shrinking and fading. When the tween ends, the popup animates the given slider to its new value
 * and then calls the callback. Show restores the transform that Start captured, so Start must have
 * run first. Skip jumps both the tween and the slider to their end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConflictChallengeBonus : MonoBehaviour
{
    public CanvasGroup group;
    public TextMeshProUGUI description;
    public Image icon;
    public TextMeshProUGUI value;
    public Sprite traitBonusSprite;
    public Sprite shipBonusSprite;

    [Header("Bonus Particles")]
	public ParticleSystem skillParticle;
	public ParticleSystem bonusParticle;

    public Transform targetPosition;
    public float appearDuration;
    public float delayDuration;
    public float disappearDuration;
    private Vector3 startPosition;
    private Vector3 startScale;
    private Sequence sequence;
    private AnimatedSlider slider;
    /// <summary>
    /// Set in Show and read both by the completion handler and by Skip, so both end on the same
    /// value.
    /// </summary>
    private float targetSliderValue;

    private void Start()
    {
        startPosition = base.transform.localPosition;
        startScale = base.transform.localScale;
    }

    public void Show(Conflict.Challenge challenge, Conflict.Bonus bonus, AnimatedSlider slider, float sliderValueToAdd, Action callback, AudioClip lineClip)
    {
        base.transform.localPosition = startPosition;
        base.transform.localScale = startScale;
        description.text = bonus.name;
        value.text = bonus.value.ToString();

        Sprite sprite = null;			
		
		ParticleSystem particle = null;

        // Any other bonus type leaves both values null, so the icon is hidden and no particle
        // plays.
        switch (bonus.type)
        {
            case BonusType.Skill:
                ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
                sprite = conflictPanel.FindSkillIcon(challenge.skill);
				
                particle = skillParticle;

                break;
            case BonusType.Trait:
                sprite = traitBonusSprite;
				
                particle = bonusParticle;

                break;
            case BonusType.Ship:
                sprite = shipBonusSprite;
				
                particle = bonusParticle;
				
                break;
        }
        icon.gameObject.SetActive(sprite != null);
        icon.sprite = sprite;

        sequence = DOTween.Sequence();
        group.interactable = false;
        group.blocksRaycasts = false;

        this.slider = slider;
        // Clamped to the slider's maximum. For example, a max of 100, a current value of 90 and an
        // addition of 20 gives 100.
        targetSliderValue = Mathf.Min(slider.maxValue, slider.value + sliderValueToAdd);

        // Collapsing to zero first makes the pop-in start from nothing, even if the transform was
        // left scaled.
        sequence.Append(base.transform.DOScale(Vector3.zero, 0.1f));
        sequence.Append(group.DOFade(1f, appearDuration));
        sequence.Join(base.transform.DOScale(startScale, appearDuration));
        // The particle fires on its own coroutine timer after appearDuration, outside the
        // sequence, so Skip does not affect it.
        StartCoroutine(PlayFXParticle(particle, appearDuration));
        

        sequence.AppendInterval(delayDuration);

        sequence.Append(base.transform.DOMoveY(targetPosition.position.y, disappearDuration));
        sequence.Join(base.transform.DOScale(Vector3.zero, disappearDuration));
        // The insert time ignores the leading 0.1s scale step. With appear 0.3, delay 0.5 and
        // disappear 0.4, the move runs from 0.9 to 1.3 and the fade runs from 1.0 to 1.2.
        sequence.Insert(appearDuration + delayDuration + disappearDuration/2f, group.DOFade(0f, disappearDuration / 2f));

        

        sequence.OnComplete(() => OnSequenceComplete(callback, lineClip));
    }

    private void OnSequenceComplete(Action callback, AudioClip clip = null)
    {
        sequence = null;
        slider.AnimateToValue(targetSliderValue, () => { callback(); }, clip);
    }

    public IEnumerator PlayFXParticle(ParticleSystem fx, float delay=0f)
	{
        yield return new WaitForSeconds(delay);
        if (fx != null) {
			fx.Play ();
		}
	}

    /// <summary>
    /// Complete fires OnComplete, which starts the slider animation. SkipAnimation and SetValue
    /// then end that animation at the target. If the sequence has already finished, only the slider
    /// is skipped.
    /// </summary>
    public void Skip()
    {
        if(sequence != null)
        {
            sequence.Complete();
        }
        slider.SkipAnimation();
        slider.SetValue(targetSliderValue);
    }
}
