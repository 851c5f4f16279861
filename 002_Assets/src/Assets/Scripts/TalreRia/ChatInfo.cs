/*
 * Chat channel description, read from and written to JSON under "channel", "chat_type" and
 * "title".
 */
using static JsonSerializable;

namespace TalreRia
{
	public class ChatInfo : ISerializable
	{
		public string channel;
		public string chatType;
		public string title;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("channel", ref channel);
			s.Serialize("chat_type", ref chatType);
			s.Serialize("title", ref title);
		}
	}
}
