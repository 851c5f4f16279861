/*
 * Registers the swrve console command, which simulates push-notification handling in-game. Its
 * subcommands run a custom action string, the resumed-from-background check, a canned deeplink, or
 * a test user property update. Subcommands are lower-cased first, and an empty or unknown one
 * returns help.
 */
using UnityEngine;

using Wenzil.Console;

namespace Utility.Cheats
{
	public class SwrveCheats : CheatRegistrar<SwrveCheats>
    {
		protected sealed override void RegisterCommands()
		{
			ConsoleCommandsDatabase.RegisterCommand("swrve",
				"mimic swrve push notification"
			   , "swrve [ customaction action ]"
			   , HandleCheat);
		}

		private string HandleCheat(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SWRVE");
			}

			switch (args[0].ToLower())
			{
				case "customaction":
					return HandleCustomAction(args);
				case "resumed":
					return AlvaTraSwrvePushNotificationListener.ResumedFromBackground().ToString();
				case "testdeeplink":
					return TestDeeplink();
				case "testprop":
					Swrve.UpdateTestUserProperty();
					return "Success";
				default:
					return Help("SWRVE");
			}
		}

		public string HandleCustomAction(string[] args)
		{
			if (args.Length < 2)
			{
				return Help("SWRVE");
			}
			// args[0] is 'customaction', so the action is the second argument.
			string action = args[1];
			Swrve.HandleCustomAction(action);
			return "Custom action handled";
		}

		public string TestDeeplink()
		{
			var setupData = new System.Collections.Generic.Dictionary<string,string>();
			setupData.Add("customAction", "goto FleetHubPanel");
			// The dictionary passed on is the one Clean returns, not the original.
			setupData = AlvaTraSwrvePushNotificationListener.Clean(setupData);
			AlvaTraSwrvePushNotificationListener.DeeplinkWhenSafe(setupData);
			return "Success";
		}
	}
}
