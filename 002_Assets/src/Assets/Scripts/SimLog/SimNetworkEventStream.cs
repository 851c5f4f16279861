/*
 * A SimNetwork whose room comes from SimRoom.Open for the given room id.
 */
namespace SimLog
{
	public class SimNetworkEventStream : SimNetwork
	{
		public SimNetworkEventStream(string roomId)
		{
			room = SimRoom.Open(roomId);
		}
	}
}
