// Stands in for the DOTween library: DG.Tweening.Tweener, a tween that moves one value from its start (read when it starts) to its end.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public abstract class Tweener : Tween
	{
		internal bool option;

		internal Tweener()
		{
		}

		public Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
		{
			if (!active)
			{
				return this;
			}
			// DOTween rewinds the tween here; this stub keeps its position.
			SetStart(newStartValue);
			if (newDuration > 0f)
			{
				duration = newDuration;
			}
			return this;
		}

		internal abstract void SetStart(object value);

		internal abstract void Apply(float easedTime);

		internal override float DefaultEase(float t)
		{
			return EaseCurves.OutQuad(t);
		}

		internal override void Render(double localTime, bool nestedCallbacks)
		{
			float t = duration > 0f ? (float)Math.Min(1.0, Math.Max(0.0, localTime / duration)) : 1f;
			Apply(EaseValue(t));
		}

		internal override void RenderStart()
		{
			if (started)
			{
				Apply(EaseValue(0f));
			}
		}
	}
}
