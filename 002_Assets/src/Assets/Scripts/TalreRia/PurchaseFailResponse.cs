/*
 * Reads or writes a purchase failure's error code under the key ecode.
 */
using static JsonSerializable;

namespace TalreRia
{
	public sealed class PurchaseFailResponse : ISerializable
	{
		public int ecode;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("ecode", ref ecode);
		}
	}
}
