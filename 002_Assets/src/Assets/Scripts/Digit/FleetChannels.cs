/*
 * Two channel name strings, mapped to the serializer keys "channel" and "officer_channel".
 */
using static JsonSerializable;

namespace Digit
{
	public class FleetChannels : ISerializable
	{
		public string channel;
		public string officerChannel;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("channel", ref channel);
			s.Serialize("officer_channel", ref officerChannel);
		}
	}
}
