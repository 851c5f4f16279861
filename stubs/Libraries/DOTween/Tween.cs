// Stands in for the DOTween library: DG.Tweening.Tween, the timeline (delay, loops, callbacks, kill) shared by tweeners and sequences.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal const double Epsilon = 0.00001;

		internal object id;
		internal object target;
		internal bool autoKill = true;
		internal bool independentUpdate;
		internal bool speedBased;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool easeSet;
		internal Ease ease;
		internal AnimationCurve easeCurve;
		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		internal float duration;
		internal Sequence parent;
		internal bool active = true;
		internal bool playing = true;
		internal bool started;
		internal bool complete;
		internal bool delayDone;
		internal float elapsedDelay;
		internal double fullPosition;
		internal int completedLoops;
		internal int createdFrame;
		internal int version;

		internal Tween()
		{
			TweenManager.Add(this);
		}

		internal int EffectiveLoops
		{
			get { return loops < 0 && (parent != null || duration <= 0f) ? 1 : loops; }
		}

		internal double FullDurationAsChild
		{
			get { return delay + (double)duration * EffectiveLoops; }
		}

		internal abstract void Startup();

		internal abstract void Render(double localTime, bool nestedCallbacks);

		internal abstract void RenderStart();

		internal virtual float DefaultEase(float t)
		{
			return t;
		}

		internal float EaseValue(float t)
		{
			if (easeCurve != null && easeCurve.length > 0)
			{
				return easeCurve.Evaluate(t);
			}
			return easeSet ? EaseCurves.Evaluate(ease, t) : DefaultEase(t);
		}

		internal void Advance(float deltaTime)
		{
			if (!delayDone)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay - Epsilon)
				{
					return;
				}
				deltaTime = Math.Max(0f, elapsedDelay - delay);
				elapsedDelay = delay;
				delayDone = true;
			}
			Goto(fullPosition + deltaTime, true, true);
		}

		internal void ChildGoto(double local, bool callbacks)
		{
			double full = local - delay;
			if (full < -Epsilon)
			{
				if (started)
				{
					ResetToStart();
				}
				return;
			}
			Goto(full, callbacks, callbacks);
		}

		internal void Goto(double full, bool callbacks, bool nestedCallbacks)
		{
			int v = ++version;
			if (full < 0)
			{
				full = 0;
			}
			if (!started)
			{
				started = true;
				Startup();
				if (!Still(v) || callbacks && !Fire(onStart, v))
				{
					return;
				}
			}
			double dur = duration;
			int loopCount = EffectiveLoops;
			bool done;
			int loopIndex;
			double loopTime;
			if (loopCount >= 0 && (dur <= 0 || full >= dur * loopCount - Epsilon))
			{
				done = true;
				loopIndex = loopCount - 1;
				loopTime = dur;
				full = Math.Max(0, dur) * loopCount;
			}
			else
			{
				done = false;
				loopIndex = (int)Math.Floor((full + Epsilon) / dur);
				loopTime = Math.Max(0, full - loopIndex * dur);
			}
			int nowCompleted = done ? loopCount : loopIndex;
			fullPosition = full;
			if (nowCompleted > completedLoops)
			{
				for (int i = completedLoops; i < nowCompleted; i++)
				{
					completedLoops = i + 1;
					Render(LocalTime(i, dur), nestedCallbacks);
					if (!Still(v) || callbacks && !Fire(onStepComplete, v))
					{
						return;
					}
					if (loopType == LoopType.Restart && (loopCount < 0 || i + 1 < loopCount))
					{
						RenderStart();
					}
				}
			}
			else if (nowCompleted < completedLoops || !done)
			{
				completedLoops = nowCompleted;
			}
			if (!done)
			{
				Render(LocalTime(loopIndex, loopTime), nestedCallbacks);
				if (!Still(v))
				{
					return;
				}
			}
			bool justCompleted = done && !complete;
			complete = done;
			if (done)
			{
				playing = false;
			}
			if (callbacks && !Fire(onUpdate, v) || !justCompleted)
			{
				return;
			}
			if (callbacks && !Fire(onComplete, v))
			{
				return;
			}
			if (autoKill && parent == null)
			{
				KillInternal();
			}
		}

		double LocalTime(int loopIndex, double timeInLoop)
		{
			if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
			{
				return Math.Max(0, duration - timeInLoop);
			}
			return timeInLoop;
		}

		bool Still(int v)
		{
			return active && version == v;
		}

		bool Fire(TweenCallback callback, int v)
		{
			if (callback != null)
			{
				TweenManager.Invoke(callback);
			}
			return Still(v);
		}

		internal void ResetToStart()
		{
			RenderStart();
			completedLoops = 0;
			complete = false;
			fullPosition = 0;
		}

		internal void RewindInternal(bool includeDelay, bool play)
		{
			version++;
			if (started)
			{
				ResetToStart();
			}
			completedLoops = 0;
			complete = false;
			fullPosition = 0;
			delayDone = !includeDelay || delay <= 0f;
			elapsedDelay = includeDelay ? 0f : delay;
			playing = play;
		}

		internal void CompleteInternal(bool withCallbacks)
		{
			if (!active || parent != null || loops < 0 && duration > 0f)
			{
				return;
			}
			if (complete)
			{
				return;
			}
			delayDone = true;
			elapsedDelay = delay;
			Goto(double.MaxValue, true, withCallbacks);
		}

		internal void GotoInternal(double to, bool andPlay)
		{
			if (!active || parent != null)
			{
				return;
			}
			delayDone = true;
			elapsedDelay = delay;
			if (to < fullPosition && started)
			{
				ResetToStart();
			}
			Goto(to, false, false);
			if (active)
			{
				playing = andPlay && !complete;
			}
		}

		internal virtual void KillInternal()
		{
			if (!active)
			{
				return;
			}
			active = false;
			playing = false;
			version++;
			TweenManager.Remove(this);
			if (onKill != null)
			{
				TweenManager.Invoke(onKill);
			}
		}

		internal void KillRoot()
		{
			Tween root = this;
			while (root.parent != null)
			{
				root = root.parent;
			}
			root.KillInternal();
		}
	}
}
