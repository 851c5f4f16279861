/*
 * Forwards player data and events to SwrveCore. Initialize sets the user id to the account dbid
 * and sends the captain and VIP levels, and the level-change methods update the same properties
 * and send a named event. HandleCustomAction turns a campaign action into either a panel change or
 * a console command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Wenzil.Console;

public static class Swrve
{
	private const string GotoAction = "goto";

	public static void Initialize()
	{
		// Numbers use the invariant culture, so the values don't change with the device's locale.
		SwrveCore.Init(Account.Instance.dbid.ToString(CultureInfo.InvariantCulture));
		SwrveCore.UserUpdate(new Dictionary<string, string>
		{
			{ "captain_level", Account.Instance.character.level.ToString(CultureInfo.InvariantCulture) },
			{ "vip_level", Account.Instance.vipLevel.ToString(CultureInfo.InvariantCulture) }
		});
	}

	public static void SendCaptainLevelChangedEvent()
	{
		string level = Account.Instance.character.level.ToString(CultureInfo.InvariantCulture);
		SwrveCore.UserUpdate(new Dictionary<string, string> { { "captain_level", level } });
		SwrveCore.NamedEvent("captain_level_changed", new Dictionary<string, string> { { "level", level } });
	}

	public static void SendVipLevelChangedEvent()
	{
		string level = Account.Instance.vipLevel.ToString(CultureInfo.InvariantCulture);
		SwrveCore.UserUpdate(new Dictionary<string, string> { { "vip_level", level } });
		SwrveCore.NamedEvent("vip_level_changed", new Dictionary<string, string> { { "level", level } });
	}

	public static void UpdateTestUserProperty()
	{
		SwrveCore.UserUpdate(new Dictionary<string, string> { { "test_user", "true" } });
	}

	// A campaign's custom action is "goto <Panel>", or else a console command with its arguments.
	public static void HandleCustomAction(string action)
	{
		if (string.IsNullOrEmpty(action))
		{
			return;
		}
		// Splitting on spaces and dropping empty entries turns "goto  StoreFront" into ["goto",
		// "StoreFront"], and args holds every word after the first.
		string[] words = action.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}
		string[] args = new string[words.Length - 1];
		Array.Copy(words, 1, args, 0, args.Length);
		// Only the action word is matched case-insensitively; the panel name must match the type
		// name exactly.
		if (words[0].ToLowerInvariant() == GotoAction)
		{
			Type panel = args.Length > 0 ? FindPanelType(args[0]) : null;
			if (panel == null)
			{
				Debug.LogWarning("Swrve custom action names no panel: " + action);
				return;
			}
			UIMgr.Instance.GotoPanel(panel);
			return;
		}
		ConsoleCommandsDatabase.ExecuteCommand(words[0], args);
	}

	private static Type FindPanelType(string name)
	{
		// Only the short type name is compared, so the first matching concrete UIPanel in the
		// assembly wins, whatever its namespace.
		foreach (Type type in typeof(Swrve).Assembly.GetTypes())
		{
			if (type.Name == name && typeof(UIPanel).IsAssignableFrom(type) && !type.IsAbstract)
			{
				return type;
			}
		}
		return null;
	}
}
