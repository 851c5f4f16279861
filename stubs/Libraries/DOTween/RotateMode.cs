// Stands in for the DOTween library: how DORotate reaches its end rotation.
namespace DG.Tweening
{
	public enum RotateMode
	{
		Fast,
		FastBeyond360,
		LocalAxisAdd
	}
}
