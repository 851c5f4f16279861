// Stands in for the DOTween library: DG.Tweening.Sequence, a timeline of nested tweens and callbacks that it owns and drives.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			public double start;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		readonly List<Item> mItems = new List<Item>();
		double mLastTime = -1;
		internal float lastInsertTime;

		internal Sequence()
		{
		}

		internal void Add(double at, Tween tween, TweenCallback callback)
		{
			if (tween != null)
			{
				tween.parent = this;
				tween.playing = false;
				TweenManager.Remove(tween);
				duration = Math.Max(duration, (float)(at + tween.FullDurationAsChild));
			}
			else
			{
				duration = Math.Max(duration, (float)at);
			}
			int index = mItems.Count;
			while (index > 0 && mItems[index - 1].start > at)
			{
				index--;
			}
			mItems.Insert(index, new Item { start = at, tween = tween, callback = callback });
		}

		internal void Prepend(float interval)
		{
			foreach (var item in mItems)
			{
				item.start += interval;
			}
			duration += interval;
			lastInsertTime = 0f;
		}

		internal override void Startup()
		{
		}

		internal override void Render(double localTime, bool nestedCallbacks)
		{
			double time = duration > 0f ? EaseValue((float)(localTime / duration)) * (double)duration : localTime;
			double previous = mLastTime;
			mLastTime = time;
			if (time >= previous)
			{
				for (int i = 0; i < mItems.Count; i++)
				{
					var item = mItems[i];
					if (time < item.start - Epsilon)
					{
						continue;
					}
					if (item.callback != null)
					{
						if (!item.fired)
						{
							item.fired = true;
							if (nestedCallbacks)
							{
								TweenManager.Invoke(item.callback);
							}
						}
					}
					else
					{
						var child = item.tween;
						double length = child.FullDurationAsChild;
						double local = Math.Min(time - item.start, length);
						if (child.started && child.complete && local >= length - Epsilon)
						{
							continue;
						}
						child.ChildGoto(Math.Max(0, local), nestedCallbacks);
					}
					if (!active || mLastTime != time)
					{
						return;
					}
				}
				return;
			}
			for (int i = mItems.Count - 1; i >= 0; i--)
			{
				var item = mItems[i];
				if (item.callback != null)
				{
					if (time < item.start)
					{
						item.fired = false;
					}
					continue;
				}
				var child = item.tween;
				if (!child.started || previous < item.start)
				{
					continue;
				}
				double local = time - item.start;
				if (local <= 0)
				{
					child.ResetToStart();
				}
				else if (local < child.FullDurationAsChild)
				{
					child.ChildGoto(local, false);
				}
				if (!active || mLastTime != time)
				{
					return;
				}
			}
		}

		internal override void RenderStart()
		{
			for (int i = mItems.Count - 1; i >= 0; i--)
			{
				var item = mItems[i];
				item.fired = false;
				if (item.tween != null && item.tween.started)
				{
					item.tween.ResetToStart();
				}
			}
			mLastTime = -1;
		}

		internal override void KillInternal()
		{
			if (!active)
			{
				return;
			}
			base.KillInternal();
			foreach (var item in mItems)
			{
				if (item.tween != null)
				{
					item.tween.KillInternal();
				}
			}
		}
	}
}
