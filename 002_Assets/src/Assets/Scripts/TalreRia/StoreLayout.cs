/*
 * One store page: its symbol and the grids it lays out, in list order. grids starts as an empty
 * list rather than null.
 */
using System.Collections.Generic;
using static JsonSerializable;

namespace TalreRia
{
	public sealed class StoreLayout : ISerializable
	{
		public string symbol;
		public List<StoreLayoutGrid> grids = new List<StoreLayoutGrid>();

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.SerializeList("grids", ref grids);
		}
	}
}
