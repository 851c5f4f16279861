// Stands in for the DOTween library: the chained settings of a tween (SetX, OnX) and the building of sequences.
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetAutoKill<T>(this T t) where T : Tween
		{
			return SetAutoKill(t, true);
		}

		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
		{
			if (t != null && t.active)
			{
				t.autoKill = autoKillOnCompletion;
			}
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			if (t != null && t.active)
			{
				t.id = id;
			}
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (t != null && t.active)
			{
				t.target = target;
			}
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (t != null && t.active)
			{
				t.loops = loops == 0 ? 1 : loops;
			}
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t != null && t.active)
			{
				t.loops = loops == 0 ? 1 : loops;
				t.loopType = loopType;
			}
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeSet = true;
				t.ease = ease;
				t.easeCurve = null;
			}
			return t;
		}

		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeCurve = animCurve;
			}
			return t;
		}

		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (t != null && t.active)
			{
				t.independentUpdate = isIndependentUpdate;
			}
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t != null && t.active && !t.started)
			{
				t.delay = delay;
				t.delayDone = delay <= 0f;
				t.elapsedDelay = 0f;
			}
			return t;
		}

		public static T SetSpeedBased<T>(this T t) where T : Tween
		{
			return SetSpeedBased(t, true);
		}

		public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
		{
			if (t != null && t.active && !(t is Sequence))
			{
				t.speedBased = isSpeedBased;
			}
			return t;
		}

		/// <summary>
		/// Only loops and ease carry over in this stub. DOTween's SetAs also applies the other
		/// settings a TweenParams can hold, such as id, delay, auto-kill and callbacks.
		/// </summary>
		public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
		{
			if (t != null && t.active && tweenParams != null)
			{
				if (tweenParams.loopsSet)
				{
					t.loops = tweenParams.loops;
					t.loopType = tweenParams.loopType;
				}
				if (tweenParams.easeSet)
				{
					SetEase(t, tweenParams.ease);
				}
			}
			return t;
		}

		public static Tweener SetOptions(this Tweener t, bool option)
		{
			if (t != null && t.active)
			{
				t.option = option;
			}
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onStart = action;
			}
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onUpdate = action;
			}
			return t;
		}

		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onStepComplete = action;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onComplete = action;
			}
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onKill = action;
			}
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			if (CanNest(s, t))
			{
				s.lastInsertTime = s.duration;
				s.Add(s.duration, t, null);
			}
			return s;
		}

		public static Sequence Join(this Sequence s, Tween t)
		{
			if (CanNest(s, t))
			{
				s.Add(s.lastInsertTime, t, null);
			}
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (CanNest(s, t))
			{
				s.lastInsertTime = atPosition;
				s.Add(atPosition, t, null);
			}
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (s != null && s.active && !s.started)
			{
				s.lastInsertTime = s.duration;
				s.duration += interval;
			}
			return s;
		}

		public static Sequence PrependInterval(this Sequence s, float interval)
		{
			if (s != null && s.active && !s.started)
			{
				s.Prepend(interval);
			}
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			if (s != null && s.active && !s.started && callback != null)
			{
				s.Add(s.duration, null, callback);
			}
			return s;
		}

		static bool CanNest(Sequence s, Tween t)
		{
			return s != null && s.active && !s.started && t != null && t.active && t.parent == null && t != s && !t.started;
		}
	}
}
