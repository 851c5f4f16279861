/*
 * A serializable pair of a long cid and a string pid, each stored under a key of the same name.
 */
using static JsonSerializable;

namespace TalreRia
{
	public sealed class Realm : ISerializable
	{
		public long cid;
		public string pid;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("cid", ref cid);
			s.Serialize("pid", ref pid);
		}
	}
}
