/*
 * Animates a layout element's minimum height between a collapsed and an expanded value when a tab
 * toggle flips, and drives a count badge and an ad badge. Start sets the height at once from the
 * toggle's current state and subscribes to changes. Each change stops any running resize coroutine
 * before starting a new one, so only one animation writes minHeight at a time.
 */
using Game.Activities;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ToggleImageTabDisplay : MonoBehaviour
{
	[Header("Dynamic Elements")]
	public float				_baseHeight = 125f;
	public float				_iconHeight = 190f;
	public LayoutElement		_toggleSize;
	public float				_toggleTime;

	[Header("Notification Badges")]
	public bool					_useAlert;
	public GameObject			_notificationBadge;
	public TMPro.TextMeshProUGUI	_notificationCountText;
	public AdNotificationIcon	_adNotificationBadge;

	public TimerDisplay			Timer;

	public Toggle				toggle;

	private Coroutine			_coroutine;


	private void Start()
	{
		toggle.onValueChanged.AddListener(ToggleUpdate);
		_toggleSize.minHeight = toggle.isOn ? _iconHeight : _baseHeight;
	}

	private void ToggleUpdate(bool isOn)
	{
		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);
			_coroutine = null;
		}

		_coroutine = StartCoroutine(UpdateToggleSize(isOn ? _iconHeight : _baseHeight));
	}

	/// <summary>
	/// Each frame lerps from the current minHeight rather than a fixed start, so the motion eases
	/// toward the target. Mathf.Lerp clamps t/_toggleTime to 1, so the last frame, whose t
	/// overshoots, lands exactly on the target.
	/// </summary>
	private IEnumerator UpdateToggleSize(float value)
	{
		float size = 0f;
		float t = 0f;
		while (t < _toggleTime)
		{
			t += Time.deltaTime;
			size = Mathf.Lerp(_toggleSize.minHeight, value, t / _toggleTime);

			_toggleSize.minHeight = size;
			yield return new WaitForEndOfFrame();
		}
	}

	public void UpdateNotification(int count)
	{
		// Does nothing when alerts are off or no badge is assigned. A count of zero or below hides
		// the badge and leaves the old count text in place.
		if (!_useAlert || _notificationBadge == null)
			return;

		if (count > 0)
		{
			_notificationBadge.SetActive(true);
			_notificationCountText.text = count.ToString();
		}
		else
		{
			_notificationBadge.SetActive(false);
		}
	}

	public void SetAdChannel(VideoAds channel)
	{
		_adNotificationBadge.Set(channel);
	}
}
