// Stands in for the DOTween library: how a tweener turns its start, its end and the eased time into a value; option is the tween's snapping or shortest-route flag.
namespace DG.Tweening.Core
{
	internal delegate T Evaluator<T>(T start, T end, float t, bool option);
}
