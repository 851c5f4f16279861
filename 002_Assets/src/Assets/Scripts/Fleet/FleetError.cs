/*
 * Holds one integer error code under the key "code".
 */
using static JsonSerializable;

namespace Fleet
{
	public class FleetError : ISerializable
	{
		public int code;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("code", ref code);
		}
	}
}
