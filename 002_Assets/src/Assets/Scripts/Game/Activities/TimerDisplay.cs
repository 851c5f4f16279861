/*
 * Counts down to a Timestamp in a text field. Set stores the end time, the callbacks and the
 * format, then draws at once. Update redraws while the timer is running, and Clear stops it and
 * empties the text without calling onComplete.
 */
using System;
using TMPro;
using UnityEngine;

namespace Game.Activities
{
	public class TimerDisplay : MonoBehaviour
	{
		[SerializeField]
		TextMeshProUGUI _valueTxt;

		Timestamp _end;
		Action _onComplete;
		Action _onTick;
		string _format;
		bool _running;
		long _shownSeconds = -1;

		public TextMeshProUGUI ValueTxt
		{
			get { return _valueTxt; }
		}

		// The format places the time left at {0}; onTick runs each time the shown time changes.
		public void Set(Timestamp end, Action onComplete = null, Action onTick = null, string format = null)
		{
			_end = end;
			_onComplete = onComplete;
			_onTick = onTick;
			_format = string.IsNullOrEmpty(format) ? "{0}" : format;
			_running = true;
			_shownSeconds = -1;
			Refresh();
		}

		public void Clear()
		{
			_running = false;
			_onComplete = null;
			_onTick = null;
			_valueTxt.text = string.Empty;
		}

		void Update()
		{
			if (_running)
			{
				Refresh();
			}
		}

		void Refresh()
		{
			float left = Mathf.Max(0f, _end.SecondsFromNow);
			// The text is rebuilt only when the rounded-up second count changes. With 4.2 or 4.9
			// seconds left the count is 5 in both cases, so nothing is redrawn between them.
			long seconds = (long)Math.Ceiling(left);
			if (seconds != _shownSeconds)
			{
				_shownSeconds = seconds;
				_valueTxt.text = string.Format(_format, Timestamp.FormatSecondsFromNow(left));
				if (_onTick != null)
				{
					_onTick();
				}
			}
			// onComplete is taken and cleared before it runs, so it fires once. Because Set calls
			// Refresh, an end time that has already passed fires it inside Set.
			if (_end.IsComplete)
			{
				_running = false;
				Action onComplete = _onComplete;
				_onComplete = null;
				if (onComplete != null)
				{
					onComplete();
				}
			}
		}
	}
}
