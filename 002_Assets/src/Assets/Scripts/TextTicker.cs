/*
 * Writes a long number into a TextMeshPro text through a format string, either at once or counted
 * toward a new value by a tween from 0 to 1. Each start kills the previous tween, so a count
 * begins from the number last shown. Disabling the component also stops the count.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class TextTicker : MonoBehaviour
{
	public TextMeshProUGUI text;
	public string format = "{0:n0}";

	private long _shown;
	private Tween _tween;

	public void Initialize(long value)
	{
		StopTicking();
		Show(value);
	}

	// counts the shown number up (or down) to the value over the given seconds
	public void AnimateTo(long value, float duration)
	{
		StopTicking();
		long from = _shown;
		if (duration <= 0f || from == value)
		{
			Show(value);
			return;
		}
		// From 100 to 300 at t = 0.5, this shows 100 + round(200 × 0.5) = 200.
		_tween = DOTween.To(t => Show(from + (long)Math.Round((value - from) * (double)t)), 0f, 1f, duration);
		// On completion the exact target is shown, whatever the last rounded step was.
		_tween.OnComplete(() =>
		{
			_tween = null;
			Show(value);
		});
	}

	private void OnDisable()
	{
		StopTicking();
	}

	private void StopTicking()
	{
		if (_tween != null)
		{
			Tween tween = _tween;
			_tween = null;
			tween.Kill();
		}
	}

	private void Show(long value)
	{
		_shown = value;
		if (text == null)
		{
			text = GetComponent<TextMeshProUGUI>();
		}
		if (text != null)
		{
			text.text = string.Format(format, value);
		}
	}
}
