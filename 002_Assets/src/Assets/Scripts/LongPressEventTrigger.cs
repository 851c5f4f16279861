/*
 * Tells long presses from short ones on a UI element through the pointer events. Pressing starts a
 * timer; Update fires onLongPress once when the timer passes the threshold, a click that was not a
 * long press fires onShortPress, and letting go or leaving the element after a long press fires
 * onReleased.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class LongPressEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
{
	public float durationThreshold = 0.5f;

	public UnityEvent onLongPress = new UnityEvent();
	public UnityEvent onShortPress = new UnityEvent();
	public UnityEvent onReleased = new UnityEvent();

	private bool _isPointerDown;
	private bool _longPressTriggered;
	private float _timePressStarted;

	private void Update()
	{
		// Unscaled time keeps the threshold working while the game's time scale is zero or slowed.
		if (_isPointerDown && !_longPressTriggered && Time.unscaledTime - _timePressStarted >= durationThreshold)
		{
			_longPressTriggered = true;
			onLongPress.Invoke();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		_timePressStarted = Time.unscaledTime;
		_isPointerDown = true;
		_longPressTriggered = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		Release();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Leaving the element ends the press, so Update can no longer fire a long press for it.
		Release();
	}

	// a click that did not last long enough to be a long press is a short press
	public void OnPointerClick(PointerEventData eventData)
	{
		if (!_longPressTriggered)
		{
			onShortPress.Invoke();
		}
		// Reset here so that the next click starts fresh.
		_longPressTriggered = false;
	}

	private void Release()
	{
		if (!_isPointerDown)
		{
			return;
		}
		// _longPressTriggered is left set so the click that follows the release skips the short
		// press.
		_isPointerDown = false;
		if (_longPressTriggered)
		{
			onReleased.Invoke();
		}
	}
}
