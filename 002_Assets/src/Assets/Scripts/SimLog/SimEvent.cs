using System;

namespace SimLog
{
	// One entry of a room's event log: what a client sent (or that it came or went), and the tick it acts on.
	[Serializable]
	public class SimEvent
	{
		public const string Connect = "$connect";
		public const string Disconnect = "$disconnect";

		public long tick;
		public string clientId;
		public string type;
		public string json;
	}
}
