/*
 * A FleetDetails list under "squads"; unlike the fleet search, it starts null.
 */
using System.Collections.Generic;
using static JsonSerializable;

namespace Fleet
{
	public class SearchSquadResponse : ISerializable
	{
		public List<FleetDetails> squads;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("squads", ref squads);
		}
	}
}
