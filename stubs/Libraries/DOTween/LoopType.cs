// Stands in for the DOTween library: how a looping tween starts its next loop.
namespace DG.Tweening
{
	public enum LoopType
	{
		Restart,
		Yoyo
	}
}
