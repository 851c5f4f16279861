/*
 * The title and text of a server launch message, which ServerLaunchMessageStatus fills from the
 * server's JSON reply.
 */
using static JsonSerializable;

namespace TalreRia
{
	public sealed class ServerLaunchMessage : ISerializable
	{
		public string title;
		public string text;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("title", ref title);
			s.Serialize("text", ref text);
		}
	}
}
