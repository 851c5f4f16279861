/*
 * Turns a command's data into a new instance of the matching TutorialCommand subclass. The
 * subclass is found by reflection over the base class's assembly, and the name table is cached on
 * first use. Type names and class names are compared through one key, which drops underscores,
 * dashes and spaces, lowers the case and strips a trailing "command".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TutorialCommands
{
	private static Dictionary<string, Type> sCommandTypes;

	// a command's "type" names its class: "wait_for_panel", "WaitForPanel" and "WaitForPanelCommand" all make a WaitForPanelCommand
	public static TutorialCommand Process(IDictionary<string, object> data)
	{
		object name;
		if (data == null || !data.TryGetValue("type", out name) || name == null)
		{
			Debug.LogWarning("Tutorial command without a type");
			return null;
		}
		Type type;
		if (!CommandTypes().TryGetValue(Key(name.ToString()), out type))
		{
			Debug.LogWarning("Unknown tutorial command type: " + name);
			return null;
		}
		// This only creates the command; none of its fields are read from the data here.
		return (TutorialCommand)Activator.CreateInstance(type);
	}

	private static Dictionary<string, Type> CommandTypes()
	{
		if (sCommandTypes == null)
		{
			sCommandTypes = new Dictionary<string, Type>();
			foreach (Type type in typeof(TutorialCommand).Assembly.GetTypes())
			{
				// Only concrete subclasses with a public parameterless constructor qualify. When
				// two class names give the same key, the last one found is kept.
				if (type.IsSubclassOf(typeof(TutorialCommand)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
				{
					sCommandTypes[Key(type.Name)] = type;
				}
			}
		}
		return sCommandTypes;
	}

	private static string Key(string name)
	{
		string key = name.Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
		if (key.EndsWith("command", StringComparison.Ordinal) && key.Length > "command".Length)
		{
			key = key.Substring(0, key.Length - "command".Length);
		}
		return key;
	}
}
