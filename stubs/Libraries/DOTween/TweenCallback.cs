// Stands in for the DOTween library: the callback type of OnComplete, OnKill, AppendCallback and the like.
namespace DG.Tweening
{
	public delegate void TweenCallback();
}
