/*
 * Builds a TutorialCondition subclass from an enter condition's data. The class is found by
 * reflection over the base class's assembly, and the name table is cached on first use. Names are
 * matched through a key that drops underscores, dashes and spaces, lowers the case and strips a
 * trailing "condition".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TutorialConditions
{
	private static Dictionary<string, Type> sConditionTypes;

	// an enter condition's "event" names the poller's class: {"event": "CrewObtained", "symbol": ...} is read into a CrewObtainedCondition
	public static TutorialCondition Process(IDictionary<string, object> enterCondition)
	{
		object name;
		if (enterCondition == null || !enterCondition.TryGetValue("event", out name) || name == null)
		{
			// Missing data, a missing event or an unknown name return null silently, unlike
			// unknown command types, which log a warning.
			return null;
		}
		Type type;
		if (!ConditionTypes().TryGetValue(Key(name.ToString()), out type))
		{
			return null;
		}
		var condition = (TutorialCondition)Activator.CreateInstance(type);
		// The same dictionary that named the class fills its fields.
		JsonSerializable.Deserialize(condition, enterCondition);
		return condition;
	}

	private static Dictionary<string, Type> ConditionTypes()
	{
		if (sConditionTypes == null)
		{
			sConditionTypes = new Dictionary<string, Type>();
			foreach (Type type in typeof(TutorialCondition).Assembly.GetTypes())
			{
				if (type.IsSubclassOf(typeof(TutorialCondition)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
				{
					// Only concrete subclasses with a public parameterless constructor qualify;
					// when two names give the same key, the last one found is kept.
					sConditionTypes[Key(type.Name)] = type;
				}
			}
		}
		return sConditionTypes;
	}

	private static string Key(string name)
	{
		string key = name.Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
		if (key.EndsWith("condition", StringComparison.Ordinal) && key.Length > "condition".Length)
		{
			key = key.Substring(0, key.Length - "condition".Length);
		}
		return key;
	}
}
