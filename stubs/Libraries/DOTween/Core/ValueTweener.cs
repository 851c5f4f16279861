// Stands in for the DOTween library: the tweener of one value type, read through a getter and written through a setter.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
	internal sealed class ValueTweener<T> : Tweener
	{
		readonly DOGetter<T> mGetter;
		readonly DOSetter<T> mSetter;
		readonly Evaluator<T> mEvaluate;
		readonly Func<T, T, float> mDistance;
		readonly T mEnd;
		T mStart;
		bool mHasStart;

		internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Evaluator<T> evaluate, Func<T, T, float> distance)
		{
			mGetter = getter;
			mSetter = setter;
			mEnd = end;
			mEvaluate = evaluate;
			mDistance = distance;
			this.duration = duration;
		}

		internal override void SetStart(object value)
		{
			if (!(value is T) && value is IConvertible)
			{
				value = Convert.ChangeType(value, typeof(T));
			}
			mStart = (T)value;
			mHasStart = true;
		}

		internal override void Startup()
		{
			if (!mHasStart)
			{
				try
				{
					mStart = mGetter();
				}
				catch (Exception e)
				{
					TweenManager.Failed(this, e);
					return;
				}
				mHasStart = true;
			}
			if (speedBased && parent == null)
			{
				float distance = mDistance == null ? 0f : mDistance(mStart, mEnd);
				duration = duration > 0f ? distance / duration : 0f;
			}
		}

		internal override void Apply(float easedTime)
		{
			if (!mHasStart)
			{
				return;
			}
			try
			{
				mSetter(mEvaluate(mStart, mEnd, easedTime, option));
			}
			catch (Exception e)
			{
				TweenManager.Failed(this, e);
			}
		}
	}
}
