/*
 * Counts as leader only with a positive fleetID and rank "LEADER".
 */
namespace Fleet
{
	public class GuildLeaderResponse : BasicFleetInfo
	{
		public bool IsLeader()
		{
			return fleetID > 0 && rank == "LEADER";
		}
	}
}
