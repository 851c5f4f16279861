/*
 * What ends a life: hit points, lifespan, reaching target, or pairs.
 */
namespace Royale
{
	public enum LifeType
	{
		HitPoints,
		Lifespan,
		HitPointsOrLifespan,
		ReachTarget,
		ReachTargetOrHitPoints
	}
}
