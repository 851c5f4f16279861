/*
 * Keeps one PropertyEntry per target and property name, shared by all punches running on that
 * property. The entry is dropped when its last punch ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;

namespace TelveVia.ExtensionMethods
{
	// A punch sets a property to a value that fades back to its rest; overlapping punches show the greatest (or least).
	public static class PropertyModifierTweener
	{
		private static readonly Dictionary<KeyValuePair<object, string>, PropertyEntry> sEntries = new Dictionary<KeyValuePair<object, string>, PropertyEntry>();

		public static void Punch(object target, string propertyName, Func<float> getter, Action<float> setter, PropertyEntry.EvalMode mode, float amount, float duration)
		{
			var key = new KeyValuePair<object, string>(target, propertyName);
			PropertyEntry entry;
			if (!sEntries.TryGetValue(key, out entry))
			{
				// The getter is read only when no punch is running on this key, so a second punch
				// fades back to the first punch's rest, not to the value halfway through the
				// punch.
				entry = new PropertyEntry(getter(), setter, mode);
				sEntries[key] = entry;
			}

			PropertyEntry.Modifier modifier = entry.Add(amount);
			entry.Apply();

			float rest = entry.RestValue;
			// The tween moves the modifier from amount to the rest value over duration and is
			// tagged with target, so killing the target's tweens ends the punch early. OnKill then
			// drops the modifier and reapplies the property.
			DOTween.To(x =>
				{
					modifier.value = x;
					entry.Apply();
				}, amount, rest, duration)
				.SetTarget(target)
				.OnKill(() =>
				{
					entry.Remove(modifier);
					entry.Apply();
					if (entry.IsIdle)
					{
						sEntries.Remove(key);
					}
				});
		}
	}
}
