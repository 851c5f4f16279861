namespace SimLog
{
	// The networked room of the given id, shared by every client that joins it.
	public class SimNetworkEventStream : SimNetwork
	{
		public SimNetworkEventStream(string roomId)
		{
			room = SimRoom.Open(roomId);
		}
	}
}
