/*
 * What spawning costs: nothing, or hit points.
 */
namespace Royale
{
	public enum SpawnCost
	{
		None,
		HitPoints
	}
}
