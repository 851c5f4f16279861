/*
 * Fleet search response: a FleetDetails list under "fleets", starting empty.
 */
using System.Collections.Generic;
using static JsonSerializable;

namespace Fleet
{
	public class SearchFleetResponse : ISerializable
	{
		public List<FleetDetails> fleets = new List<FleetDetails>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("fleets", ref fleets);
		}
	}
}
