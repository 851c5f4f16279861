/*
 * Single-value promise. Callbacks added with Then run once when it resolves, or at once if it
 * already has. Map returns a new promise resolved with the transformed value. A second Resolve is
 * ignored, and there is no failure path.
 */
using System;
using System.Collections.Generic;

namespace Core.Platform.SDK
{
	public class Promise<T>
	{
		private readonly List<Action<T>> _callbacks = new List<Action<T>>();
		private bool _resolved;
		private T _value;

		public void Resolve(T value)
		{
			if (_resolved)
			{
				return;
			}
			_resolved = true;
			_value = value;
			foreach (var callback in _callbacks)
			{
				callback(value);
			}
			// Callbacks are dropped after running, because later Then calls use the stored value
			// directly.
			_callbacks.Clear();
		}

		public Promise<T> Then(Action<T> callback)
		{
			if (_resolved)
			{
				callback(_value);
			}
			else
			{
				_callbacks.Add(callback);
			}
			return this;
		}

		public Promise<U> Map<U>(Func<T, U> map)
		{
			var mapped = new Promise<U>();
			Then(value => mapped.Resolve(map(value)));
			return mapped;
		}
	}
}
