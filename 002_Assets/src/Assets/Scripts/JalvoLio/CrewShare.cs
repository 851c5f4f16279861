/*
 * A crew share reference read from or written to data by its ID alone.
 */
using static JsonSerializable;

namespace JalvoLio
{
	public sealed class CrewShare : ISerializable
	{
		public int id;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
		}
	}
}
