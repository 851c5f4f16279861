/*
 * Combines overlapping modifiers on one float property. Apply starts from the rest value, keeps
 * the greatest or the least of it and every modifier, then passes the result to the setter.
 * PropertyModifierTweener owns these entries and changes modifier values while it tweens.
 */
using System;
using System.Collections.Generic;

namespace TelveVia.ExtensionMethods
{
	// One property under punches: its resting value, and the punches now fading back to it.
	public class PropertyEntry
	{
		public enum EvalMode
		{
			Greatest,
			Least
		}

		public class Modifier
		{
			public float value;
		}

		/// <summary>
		/// Captured once at construction, so a later change to the real property is not seen.
		/// </summary>
		private readonly float _restValue;
		private readonly Action<float> _setter;
		private readonly EvalMode _mode;
		private readonly List<Modifier> _modifiers = new List<Modifier>();

		public PropertyEntry(float restValue, Action<float> setter, EvalMode mode)
		{
			_restValue = restValue;
			_setter = setter;
			_mode = mode;
		}

		public float RestValue
		{
			get { return _restValue; }
		}

		public bool IsIdle
		{
			get { return _modifiers.Count == 0; }
		}

		public Modifier Add(float value)
		{
			var modifier = new Modifier { value = value };
			_modifiers.Add(modifier);
			return modifier;
		}

		public void Remove(Modifier modifier)
		{
			// Modifiers are matched by reference, so each punch removes only its own.
			_modifiers.Remove(modifier);
		}

		public void Apply()
		{
			float result = _restValue;
			for (int i = 0; i < _modifiers.Count; i++)
			{
				float v = _modifiers[i].value;
				// Example in Greatest mode: rest 1 with modifiers 3 and 2 sets 3. With no
				// modifiers the setter gets the rest value.
				result = _mode == EvalMode.Greatest ? Math.Max(result, v) : Math.Min(result, v);
			}
			_setter(result);
		}
	}
}
