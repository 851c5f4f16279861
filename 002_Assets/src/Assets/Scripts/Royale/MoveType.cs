/*
 * Ways to move: still, straight, hunting, random, or curving to a point.
 */
namespace Royale
{
	public enum MoveType
	{
		None,
		Straight,
		Hunt,
		RandomX,
		RandomXY,
		CurveToPoint
	}
}
