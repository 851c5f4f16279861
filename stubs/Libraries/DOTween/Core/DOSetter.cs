// Stands in for the DOTween library: the setter that DOTween.To writes each new value with.
namespace DG.Tweening.Core
{
	public delegate void DOSetter<in T>(T pNewValue);
}
