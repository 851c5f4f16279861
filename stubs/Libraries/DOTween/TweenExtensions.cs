// Stands in for the DOTween library: the controls of a running tween (Kill, Complete, Pause, Play, Restart, Rewind, Goto) and its state.
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.parent != null)
			{
				return;
			}
			if (complete)
			{
				t.CompleteInternal(true);
			}
			t.KillInternal();
		}

		public static void Complete(this Tween t)
		{
			Complete(t, false);
		}

		public static void Complete(this Tween t, bool withCallbacks)
		{
			if (t != null)
			{
				t.CompleteInternal(withCallbacks);
			}
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.active && t.parent == null)
			{
				t.playing = false;
			}
			return t;
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && t.parent == null && !t.complete)
			{
				t.playing = true;
			}
			return t;
		}

		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
		{
			if (t == null || !t.active || t.parent != null)
			{
				return;
			}
			if (changeDelayTo >= 0f)
			{
				t.delay = changeDelayTo;
			}
			t.RewindInternal(includeDelay, true);
		}

		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			if (t == null || !t.active || t.parent != null)
			{
				return;
			}
			t.RewindInternal(includeDelay, false);
		}

		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (t != null)
			{
				t.GotoInternal(to, andPlay);
			}
		}

		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active && t.playing && !t.complete;
		}

		public static bool IsComplete(this Tween t)
		{
			return t != null && t.active && t.complete;
		}

		public static float Duration(this Tween t, bool includeLoops = true)
		{
			if (t == null || !t.active)
			{
				return 0f;
			}
			if (!includeLoops)
			{
				return t.duration;
			}
			return t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
		}

		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			if (t == null || !t.active)
			{
				return 0f;
			}
			if (includeLoops || t.duration <= 0f)
			{
				return (float)t.fullPosition;
			}
			return t.complete ? t.duration : (float)(t.fullPosition % t.duration);
		}
	}
}
