/*
 * Reroll data holding a symbol, a rarity and the number of crew required.
 */
using static JsonSerializable;

namespace JalvoLio
{
	public sealed class Reroll : ISerializable
	{
		public string symbol;
		public int rarity;
		public int crewRequired;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.Serialize("rarity", ref rarity);
			s.Serialize("crew_required", ref crewRequired);
		}
	}
}
