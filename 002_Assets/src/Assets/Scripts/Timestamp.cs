/*
 * A moment on Unity's real-time clock since startup, set as an offset from now, or left undefined
 * as the struct's default value. It reports the seconds remaining, clamped at zero, and whether
 * the moment has passed. It orders timestamps with undefined ones last. It formats remaining
 * seconds as countdown text in the invariant culture, with either two units or one.
 */
using System;
using System.Globalization;

public struct Timestamp
{
	private readonly double _at;
	/// <summary>
	/// False only in the default value, since the one constructor sets it.
	/// </summary>
	private readonly bool _defined;

	private Timestamp(double at)
	{
		_at = at;
		_defined = true;
	}

	private static double Now
	{
		get { return UnityEngine.Time.realtimeSinceStartup; }
	}

	public static Timestamp FromOffset(double secondsFromNow)
	{
		return new Timestamp(Now + secondsFromNow);
	}

	public bool IsDefined
	{
		get { return _defined; }
	}

	public float SecondsFromNow
	{
		get
		{
			if (!_defined)
			{
				return 0f;
			}
			// Both times come from the same clock, which Time.timeScale does not affect, so
			// slowing game time does not stretch the countdown.
			double seconds = _at - Now;
			return seconds > 0 ? (float)seconds : 0f;
		}
	}

	public bool IsComplete
	{
		// An undefined timestamp is neither complete nor incomplete.
		get { return _defined && SecondsFromNow <= 0f; }
	}

	public bool IsIncomplete
	{
		get { return _defined && SecondsFromNow > 0f; }
	}

	public int CompareTo(Timestamp other)
	{
		// a time never set lies after every time that is
		if (_defined != other._defined)
		{
			return _defined ? -1 : 1;
		}
		return _at.CompareTo(other._at);
	}

	public static bool operator <(Timestamp a, Timestamp b)
	{
		return a.CompareTo(b) < 0;
	}

	public static bool operator >(Timestamp a, Timestamp b)
	{
		return a.CompareTo(b) > 0;
	}

	public static bool operator <=(Timestamp a, Timestamp b)
	{
		return a.CompareTo(b) <= 0;
	}

	public static bool operator >=(Timestamp a, Timestamp b)
	{
		return a.CompareTo(b) >= 0;
	}

	public string FormatSecondsFromNow()
	{
		return FormatSecondsFromNow(SecondsFromNow);
	}

	public string FormatSecondsFromNowShort()
	{
		return FormatSecondsFromNowShort(SecondsFromNow);
	}

	public static string FormatSecondsFromNow(double seconds)
	{
		// For 90061 seconds this gives 1 day, 1 hour, 1 minute and 1 second, shown as "1d 1h"; the
		// lower units are dropped.
		long total = WholeSeconds(seconds);
		long days = total / 86400;
		long hours = total / 3600 % 24;
		long minutes = total / 60 % 60;
		long secs = total % 60;
		if (days > 0)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}d {1}h", days, hours);
		}
		if (hours > 0)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}h {1}m", hours, minutes);
		}
		if (minutes > 0)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}m {1}s", minutes, secs);
		}
		return string.Format(CultureInfo.InvariantCulture, "{0}s", secs);
	}

	public static string FormatSecondsFromNowShort(double seconds)
	{
		long total = WholeSeconds(seconds);
		// Shows only the largest whole unit, rounded down: 7199 seconds gives "1h".
		if (total >= 86400)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}d", total / 86400);
		}
		if (total >= 3600)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}h", total / 3600);
		}
		if (total >= 60)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}m", total / 60);
		}
		return string.Format(CultureInfo.InvariantCulture, "{0}s", total);
	}

	// a timer shows a second that has begun as still to come
	private static long WholeSeconds(double seconds)
	{
		if (double.IsNaN(seconds) || seconds <= 0)
		{
			return 0;
		}
		// Rounds up, so 0.2 seconds left shows as 1s. Values too large for a long are capped at
		// long.MaxValue.
		return seconds >= long.MaxValue ? long.MaxValue : (long)Math.Ceiling(seconds);
	}
}
