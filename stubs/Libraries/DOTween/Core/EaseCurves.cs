// Stands in for the DOTween library: the easing curves, from the usual textbook formulas; a tween with no ease set eases out (quadratic), as DOTween does by default.
using System;

namespace DG.Tweening.Core
{
	internal static class EaseCurves
	{
		const float BackOvershoot = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InSine:
					return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine:
					return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine:
					return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
				case Ease.InCubic:
					return t * t * t;
				case Ease.OutCubic:
					return 1f - (1f - t) * (1f - t) * (1f - t);
				case Ease.InOutCubic:
					if (t < 0.5f)
					{
						return 4f * t * t * t;
					}
					float u = 2f - 2f * t;
					return 1f - u * u * u / 2f;
				case Ease.InExpo:
					return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
				case Ease.OutExpo:
					return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				case Ease.InCirc:
					return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case Ease.OutCirc:
					return (float)Math.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
				case Ease.InBack:
					return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
				case Ease.OutBack:
					float b = t - 1f;
					return 1f + (BackOvershoot + 1f) * b * b * b + BackOvershoot * b * b;
				case Ease.OutElastic:
					if (t <= 0f || t >= 1f)
					{
						return t <= 0f ? 0f : 1f;
					}
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
				// Any other ease comes out linear in this stub, while DOTween has its own curve
				// for eases such as InQuad, InOutExpo or OutBounce.
				default:
					return t;
			}
		}

		internal static float OutQuad(float t)
		{
			return 1f - (1f - t) * (1f - t);
		}
	}
}
