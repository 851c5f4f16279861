// Stands in for the DOTween library: DG.Tweening.DOTween, which makes generic tweens and sequences and acts on tweens by id or target.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static float timeScale = 1f;

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new ValueTweener<float>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
		}

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return new ValueTweener<int>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return new ValueTweener<Vector2>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new ValueTweener<Vector3>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new ValueTweener<Color>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
		}

		public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
		{
			return new ValueTweener<Vector3>(() => getter().eulerAngles, x => setter(Quaternion.Euler(x)), endValue, duration, Values.LerpEuler, Values.Distance);
		}

		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			var tweener = new ValueTweener<float>(() => startValue, setter, endValue, duration, Values.Lerp, Values.Distance);
			tweener.SetStart(startValue);
			return tweener;
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			var found = TweenManager.Find(targetOrId);
			foreach (var tween in found)
			{
				if (complete)
				{
					tween.CompleteInternal(true);
				}
				tween.KillInternal();
			}
			return found.Count;
		}

		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			int count = 0;
			foreach (var tween in TweenManager.Find(targetOrId))
			{
				if (tween.active && !tween.complete && (tween.loops >= 0 || tween.duration <= 0f))
				{
					tween.CompleteInternal(withCallbacks);
					count++;
				}
			}
			return count;
		}

		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			foreach (var tween in TweenManager.Find(targetOrId))
			{
				if (!alsoCheckIfIsPlaying || tween.playing && !tween.complete)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Empty here, unlike DOTween, where this clears the pooled tweens it keeps for reuse.
		/// </summary>
		public static void ClearCachedTweens()
		{
		}
	}
}
