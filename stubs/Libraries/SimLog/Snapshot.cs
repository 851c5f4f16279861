// Stand-in for the SimLog room service: a room's state (its seed, tick and events) as a client restores it.
using System;
using System.Collections.Generic;

namespace SimLog
{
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
