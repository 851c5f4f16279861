/*
 * Holds a title and a message text, read and written under the keys "title" and "message".
 */
using static JsonSerializable;

namespace TalreRia.Net
{
	public sealed class SystemStatusMessage : ISerializable
	{
		public string title;
		public string message;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("title", ref title);
			s.Serialize("message", ref message);
		}
	}
}
