/*
 * A voyage summary's flavor amount and its list of summaries, read and written under fixed JSON
 * keys.
 */
using System.Collections.Generic;
using static JsonSerializable;

namespace JalvoLio
{
	public sealed class VoyageSummaryFlavor : ISerializable
	{
		public int FlavorAmount;
		public List<Summary> Summaries = new List<Summary>();

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("flavor_amount", ref FlavorAmount);
			s.SerializeList("summaries", ref Summaries);
		}
	}
}
