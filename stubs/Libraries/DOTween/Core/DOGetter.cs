// Stands in for the DOTween library: the getter that DOTween.To reads the start value with.
namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
}
