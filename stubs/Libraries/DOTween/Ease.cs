// Stands in for the DOTween library: the easing names that the game uses (curves in Core/EaseCurves.cs).
namespace DG.Tweening
{
	/// <summary>
	/// DOTween's Ease begins with Unset, so the numbers here differ.
	/// </summary>
	public enum Ease
	{
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InCubic,
		OutCubic,
		InOutCubic,
		InExpo,
		OutExpo,
		InCirc,
		OutCirc,
		InBack,
		OutBack,
		OutElastic
	}
}
