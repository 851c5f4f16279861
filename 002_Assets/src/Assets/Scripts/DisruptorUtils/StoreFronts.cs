/*
 * A name and symbol pair, mapped to the keys "name" and "symbol".
 */
using static JsonSerializable;

namespace DisruptorUtils
{
	public sealed class StoreFronts : ISerializable
	{
		public string name;
		public string symbol;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("name", ref name);
			s.Serialize("symbol", ref symbol);
		}
	}
}
