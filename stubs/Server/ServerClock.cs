// Stand-in for the game server: its clock. Timers (shuttles, voyages, resets) run on it; the host may drive it.
using System;

namespace Stubs.Server
{
	public sealed class ServerClock
	{
		static readonly DateTime sEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		readonly Func<DateTime> _source;
		TimeSpan _offset;

		public ServerClock() : this(() => DateTime.UtcNow)
		{
		}

		public ServerClock(Func<DateTime> source)
		{
			_source = source;
		}

		public DateTime Now
		{
			get { return _source() + _offset; }
		}

		// Unix seconds, as stored timers keep them.
		public double Seconds
		{
			get { return (Now - sEpoch).TotalSeconds; }
		}

		public double SecondsUntil(double at)
		{
			return at - Seconds;
		}

		// Moves the server's time on, as a cheat or a test would.
		public void Advance(TimeSpan delta)
		{
			_offset += delta;
		}
	}
}
