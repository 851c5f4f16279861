// Stand-in for the SimLog room service: an event as the room hands it to its clients.
using System;

namespace SimLog
{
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
