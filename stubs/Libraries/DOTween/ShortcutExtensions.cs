// Stands in for the DOTween library: the shortcut tweens on Transform and RectTransform, and DOKill on components.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration, snapping);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.position.y, y =>
			{
				var p = target.position;
				p.y = y;
				target.position = p;
			}, endValue, duration, snapping);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.localPosition.x, x =>
			{
				var p = target.localPosition;
				p.x = x;
				target.localPosition = p;
			}, endValue, duration, snapping);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.localPosition.y, y =>
			{
				var p = target.localPosition;
				p.y = y;
				target.localPosition = p;
			}, endValue, duration, snapping);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration, false);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return FloatTween(target, () => target.localScale.y, y =>
			{
				var s = target.localScale;
				s.y = y;
				target.localScale = s;
			}, endValue, duration, false);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			Tweener tweener;
			if (mode == RotateMode.FastBeyond360)
			{
				tweener = new ValueTweener<Vector3>(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration, Values.LerpEuler, Values.Distance);
			}
			else if (mode == RotateMode.LocalAxisAdd)
			{
				tweener = new ValueTweener<Quaternion>(() => target.rotation, x => target.rotation = x, Quaternion.Euler(endValue), duration,
					(start, end, t, option) => start * Quaternion.Euler(endValue * t), (start, end) => endValue.magnitude);
			}
			else
			{
				tweener = new ValueTweener<Quaternion>(() => target.rotation, x => target.rotation = x, Quaternion.Euler(endValue), duration, Values.Lerp, Values.Distance);
			}
			return tweener.SetTarget(target);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Punch(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity, false);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			var offsets = ShakeOffsets(new Vector3(strength, strength, 0f), duration, vibrato, randomness, fadeOut);
			Evaluator<Vector3> evaluate = (start, end, t, option) =>
			{
				var value = start + SampleOffsets(offsets, t);
				return snapping ? Values.Snap(value) : value;
			};
			var tweener = new ValueTweener<Vector3>(() => target.localPosition, x => target.localPosition = x, Vector3.zero, duration, evaluate, null);
			return tweener.SetTarget(target);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			var tweener = new ValueTweener<Vector2>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, Values.Lerp, Values.Distance);
			tweener.option = snapping;
			return tweener.SetTarget(target);
		}

		public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return Punch(target, () => (Vector3)target.anchoredPosition, x => target.anchoredPosition = x, punch, duration, vibrato, elasticity, snapping);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		internal static Tweener FloatTween(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping)
		{
			var tweener = new ValueTweener<float>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
			tweener.option = snapping;
			return tweener.SetTarget(target);
		}

		internal static Tweener ColorTween(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new ValueTweener<Color>(getter, setter, endValue, duration, Values.Lerp, Values.Distance).SetTarget(target);
		}

		internal static Tweener AlphaTween(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return FloatTween(target, () => getter().a, a =>
			{
				var c = getter();
				c.a = a;
				setter(c);
			}, endValue, duration, false);
		}

		static Tweener Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
		{
			var tweener = new ValueTweener<Vector3>(getter, setter, endValue, duration, Values.Lerp, Values.Distance);
			tweener.option = snapping;
			return tweener.SetTarget(target);
		}

		/// <summary>
		/// DOTween builds a punch as a run of waypoint segments. This stub uses a sine wave that
		/// fades linearly to zero instead, so the shape of the motion differs, though it still ends
		/// on the start value.
		/// </summary>
		static Tweener Punch(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity, bool snapping)
		{
			int swings = Math.Max(1, (int)Math.Round(vibrato * duration));
			Evaluator<Vector3> evaluate = (start, amount, t, option) =>
			{
				t = Reflect(t);
				if (t >= 1f)
				{
					return start;
				}
				float wave = (float)Math.Sin(Math.PI * swings * t);
				if (wave < 0f)
				{
					wave *= Mathf.Clamp01(elasticity);
				}
				var value = start + amount * (wave * (1f - t));
				return snapping ? Values.Snap(value) : value;
			};
			var tweener = new ValueTweener<Vector3>(getter, setter, punch, duration, evaluate, null);
			return tweener.SetTarget(target);
		}

		static float Reflect(float t)
		{
			if (t > 1f)
			{
				t = 2f - t;
			}
			return Mathf.Clamp01(t);
		}

		static Vector3[] ShakeOffsets(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut)
		{
			int count = Math.Max(2, (int)Math.Round(vibrato * duration));
			var offsets = new Vector3[count + 1];
			float angle = (float)(TweenManager.random.NextDouble() * 360.0);
			for (int i = 0; i < count; i++)
			{
				float scale = fadeOut ? 1f - (float)i / count : 1f;
				float radians = angle * Mathf.Deg2Rad;
				offsets[i] = new Vector3(strength.x * Mathf.Cos(radians), strength.y * Mathf.Sin(radians), 0f) * scale;
				angle += 180f + (float)((TweenManager.random.NextDouble() * 2.0 - 1.0) * randomness);
			}
			offsets[count] = Vector3.zero;
			return offsets;
		}

		static Vector3 SampleOffsets(Vector3[] offsets, float t)
		{
			t = Reflect(t);
			if (t >= 1f)
			{
				return Vector3.zero;
			}
			float position = t * (offsets.Length - 1);
			int index = (int)position;
			return Vector3.LerpUnclamped(offsets[index], offsets[index + 1], position - index);
		}
	}
}
