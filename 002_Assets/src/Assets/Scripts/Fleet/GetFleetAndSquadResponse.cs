/*
 * Response holding two FleetDetails, one under "fleet" and one under "squad".
 */
using static JsonSerializable;

namespace Fleet
{
	public class GetFleetAndSquadResponse : ISerializable
	{
		public FleetDetails fleetInfo;
		public FleetDetails squadInfo;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("fleet", ref fleetInfo);
			s.Serialize("squad", ref squadInfo);
		}
	}
}
