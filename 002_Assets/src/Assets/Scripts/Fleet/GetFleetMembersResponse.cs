/*
 * Response wrapping a single object under the key "fleet".
 */
using static JsonSerializable;

namespace Fleet
{
	public class GetFleetMembersResponse : ISerializable
	{
		public GetFleetAllMembersAllSquadsResponse fleet;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("fleet", ref fleet);
		}
	}
}
