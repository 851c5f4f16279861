/*
 * Shows a glow pulsing endlessly between alpha 1 and 0.3, and hides it at alpha 0. Show is ignored
 * while a pulse runs or when no glow is set, and destroying the component kills the tween.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialHighlight : MonoBehaviour
{
	public CanvasGroup glow;
	public float pulseTime = 0.6f;

	private Tween _pulse;

	public void Show()
	{
		if (_pulse != null || glow == null)
		{
			return;
		}
		glow.gameObject.SetActive(true);
		glow.alpha = 1f;
		_pulse = glow.DOFade(0.3f, pulseTime).SetLoops(-1, LoopType.Yoyo);
	}

	public void Hide()
	{
		if (_pulse != null)
		{
			_pulse.Kill();
			_pulse = null;
		}
		if (glow != null)
		{
			glow.alpha = 0f;
			glow.gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (_pulse != null)
		{
			_pulse.Kill();
		}
	}
}
