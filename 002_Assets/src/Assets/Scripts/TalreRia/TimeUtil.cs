/*
 * Turns server timestamps into elapsed seconds and a short "ago" label. Both elapsed methods clamp
 * at zero, so a timestamp ahead of the device clock gives 0 rather than a negative age.
 */
using System;

namespace TalreRia
{
	public static class TimeUtil
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long TimeSinceEpoch(long epochSeconds)
		{
			long now = (long)(DateTime.UtcNow - Epoch).TotalSeconds;
			return Math.Max(0L, now - epochSeconds);
		}

		// a heartbeat is stamped in milliseconds since the epoch
		public static long TimeSinceHeartbeat(long heartbeatMilliseconds)
		{
			long now = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
			// Example: a heartbeat 90500 ms old yields 90 seconds, because the division truncates.
			return Math.Max(0L, now - heartbeatMilliseconds) / 1000L;
		}

		public static string FormatTimeAgo(long seconds)
		{
			// Under a minute reads as "just now": 59 gives "just now", while 60 goes to the
			// formatter.
			if (seconds < 60)
			{
				return "just now";
			}
			return Timestamp.FormatSecondsFromNowShort(seconds) + " ago";
		}
	}
}
