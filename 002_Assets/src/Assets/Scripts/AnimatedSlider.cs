/*
 * Wraps a UI Slider so that value changes animate through DOTween instead of jumping, optionally
 * playing a pitched looping sound during the fill. Calls made before Start, while the slider is
 * not yet fetched, are stored in flags and fields. Start then replays them: a SetValue snaps the
 * slider, and an AnimateToValue animates it up from zero. AnimateTo kills any running tween first,
 * so only one tween drives the slider at a time.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class AnimatedSlider : MonoBehaviour
{
	public float secondsToFill = 2f;

	private UnityEngine.UI.Slider slider;
	private Tween currentTween;
	private float targetValue;
	private bool initSliderFromTarget;

	private bool initSliderFromAnimate;

	private Action _callback;
	private AudioClip _audioClip;
	private float _duration;

	/// <summary>
	/// The getter returns the target rather than the displayed value, and the setter animates
	/// instead of snapping.
	/// </summary>
	public float value
	{
		get { return targetValue; }
		set { AnimateToValue(value); }
	}

	public float maxValue
	{
		get { return slider.maxValue; }
	}

	void Start()
	{
		slider = this.gameObject.GetComponent<UnityEngine.UI.Slider>();
		if(initSliderFromTarget)
		{
			slider.value = targetValue;
		}
		else if(initSliderFromAnimate)
		{
			slider.value = 0;
			// The value getter returns the stored target, so this clamps it against the maxValue
			// that only became known once the slider was fetched.
			targetValue = Mathf.Clamp(value, 0, maxValue);
			AnimateTo(_callback, _audioClip, _duration);
		}
		else
		{
			targetValue = slider.value;
		}
	}

	public void SetValue(float value)
	{
		if(slider != null)
		{
			slider.value = value;
		}
		else
		{
			initSliderFromTarget = true;
		}
		targetValue = value;
	}

	public void AnimateToValue(float value)
	{
		AnimateToValue(value, null, null);
	}

	public void AnimateToValue(float value, Action callback, AudioClip audioClip = null, float duration = 0f)
	{
		if(slider != null)
		{
			targetValue = Mathf.Clamp(value, 0, maxValue);
			AnimateTo(callback, audioClip, duration);
		}
		else
		{
			initSliderFromAnimate = true;
			targetValue = value;
			_callback = callback;
			_audioClip = audioClip;
			_duration = duration;
		}
	}

	void AnimateTo(Action callback, AudioClip audioClip = null, float duration = 0f)
	{
		// Killing the old tween fires its OnKill handler, which runs the previous callback before
		// the new one is stored.
		SkipAnimation();
		this.callback = callback;
		if (duration == 0) {
			// For example, with secondsToFill 2, a slider at 0, a target of 50 and maxValue 100,
			// the duration is 2 * 50 / 100 = 1 second.
			duration = secondsToFill * (Mathf.Abs(targetValue - slider.value) / slider.maxValue);
		}
		currentTween = DOTween.To(() => { return slider.value; }, x => slider.value = x, targetValue, duration);
		currentTween.OnComplete(OnTweenComplete);
		currentTween.OnKill(OnTweenComplete);
		if (audioClip != null) {
			UISoundMgr.PlayClipPitchedLooped(audioClip, slider.value * 2.5f, targetValue * 2.5f, duration);	
		}
	}

	Action callback;

	void OnTweenComplete()
	{
		if (callback != null)
		{
			// OnComplete and OnKill can both fire for one tween, so the callback is cleared before
			// it is invoked to make it run only once.
			var tempCallback = callback;
			callback = null;
			tempCallback();
		}
		UISoundMgr.StopPitchedLoop();
		currentTween = null;
	}

	public void SkipAnimation()
	{
		if (currentTween != null)
		{
			currentTween.Kill();
			currentTween = null;
		}
	}
}
