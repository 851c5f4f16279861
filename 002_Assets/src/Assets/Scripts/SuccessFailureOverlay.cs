/*
 * Plays a DOTween sequence that fades a group in over fadeTime, holds it for holdTime and fades it
 * out, then hides it and sets the matching flag back to true. With the defaults a banner lasts
 * 0.25 + 1 + 0.25 = 1.5 seconds.
 */
using UnityEngine;
using DG.Tweening;

// Flashes a success or a failure banner over a popup; the flags tell the popup when the banner has gone.
public class SuccessFailureOverlay : MonoBehaviour
{
	public CanvasGroup successGroup;
	public CanvasGroup failureGroup;
	public float fadeTime = 0.25f;
	public float holdTime = 1f;

	public bool _successAnimComplete = true;
	public bool _failAnimComplete = true;

	Sequence _sequence;

	void Awake()
	{
		successGroup.SetVisible(false);
		failureGroup.SetVisible(false);
	}

	public void PlaySuccess()
	{
		_successAnimComplete = false;
		Play(successGroup, () => _successAnimComplete = true);
	}

	public void PlayFailure()
	{
		_failAnimComplete = false;
		Play(failureGroup, () => _failAnimComplete = true);
	}

	void Play(CanvasGroup group, TweenCallback onComplete)
	{
		if (_sequence != null)
		{
			// Completing with callbacks finishes the previous banner at once, hiding it and
			// setting its flag, before the new one starts.
			_sequence.Complete(true);
		}
		group.alpha = 0f;
		group.gameObject.SetActive(true);
		_sequence = DOTween.Sequence();
		_sequence.Append(group.DOFade(1f, fadeTime));
		_sequence.AppendInterval(holdTime);
		_sequence.Append(group.DOFade(0f, fadeTime));
		_sequence.OnComplete(() =>
		{
			_sequence = null;
			group.SetVisible(false);
			onComplete();
		});
	}

	void OnDisable()
	{
		// Finishing the sequence here keeps a flag from staying false while the object is
		// disabled.
		if (_sequence != null)
		{
			_sequence.Complete(true);
		}
	}
}
