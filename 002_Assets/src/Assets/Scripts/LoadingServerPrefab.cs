/*
 * Shows a fading overlay with a spinner and an optional message while the client waits on the
 * server. Play can be called again while already playing, and Stop does nothing unless Play ran
 * since the last Stop.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LoadingServerPrefab : MonoBehaviour
{
	public GameObject contents;
	public CanvasGroup group;
	public Spinner spinner;
	public TextMeshProUGUI messageTxt;
	public Vector3 spinRate = new Vector3(0f, 0f, -360f);
	public float fadeTime = 0.25f;

	bool _playing;

	// Without a message the prefab's own text stays.
	public void Play(bool fadeIn, bool showMessage = false, string message = null)
	{
		_playing = true;
		contents.SetActive(true);
		// Stops a running fade without completing it, so an earlier tween cannot override the
		// alpha set below.
		group.DOKill(false);
		if (fadeIn)
		{
			group.alpha = 0f;
			group.DOFade(1f, fadeTime);
		}
		else
		{
			group.alpha = 1f;
		}
		messageTxt.gameObject.SetActive(showMessage);
		if (message != null)
		{
			messageTxt.text = message;
		}
		// The spin ramps up over the same time as the fade, or starts at full rate when there is
		// no fade.
		spinner.StartSpin(spinRate, fadeIn ? fadeTime : 0f);
	}

	public void Stop()
	{
		if (!_playing)
		{
			return;
		}
		_playing = false;
		group.DOKill(false);
		group.alpha = 0f;
		spinner.StopSpin(0f);
		contents.SetActive(false);
	}
}
