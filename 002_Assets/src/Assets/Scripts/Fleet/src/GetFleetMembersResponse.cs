/*
 * Carries a fleet's full member list together with all its squads, each squad read as
 * FleetDetails, through two list keys.
 */
using static JsonSerializable;
using System.Collections.Generic;


namespace Fleet
{
	public sealed class GetFleetAllMembersAllSquadsResponse : ISerializable
	{
		public List<FleetMember> members;
		public List<FleetDetails> squads;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList<List<FleetMember>>("members", ref members);
			s.SerializeList<List<FleetDetails>>("squads", ref squads);
		}
	}
}
