using System;
using System.Collections.Generic;

namespace SimLog
{
	// A recorded game: the room's seed and its whole event log up to the tick taken, enough to play it again.
	[Serializable]
	public class Snapshot
	{
		public string clientId;
		public string seed;
		public int ticksPerSecond;
		public long tick;
		public List<SimEvent> events = new List<SimEvent>();
	}
}
