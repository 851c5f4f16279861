/*
 * Registers developer console commands once per run: help, giving an item or crew, giving three
 * currencies, and every cheat class found in the assembly. The give commands send a request
 * through AdminMessages and return a message at once; AsynchCommandInProcess stays true until the
 * success or failure callback logs the outcome.
 */
using System;
using System.Text;
using UnityEngine;
using Utility.Cheats;
using Wenzil.Console;
using Console = Wenzil.Console.Console;

namespace Utility
{
	public class AlvaTraCommands : MonoBehaviour
	{
		private static bool sRegistered;

		// a cheat that waits on the server sets it until its answer comes
		public static bool AsynchCommandInProcess { get; set; }

		private void Awake()
		{
			Init();
		}

		public static void Init()
		{
			// Each instance's Awake calls Init, so the static flag keeps commands from being
			// registered twice.
			if (sRegistered)
			{
				return;
			}
			sRegistered = true;

			ConsoleCommandsDatabase.RegisterCommand("HELP", "Lists the commands, or describes one", "help [command]", Help);
			ConsoleCommandsDatabase.RegisterCommand("GIVE", "Gives an item or crew by its archetype symbol", "give <archetype> [quantity]", Give);
			ConsoleCommandsDatabase.RegisterCommand(new[] { "NONPREMIUM", "NP" }, "Gives non-premium currency", "np <amount>", args => GiveCurrency("np", "nonpremium", args));
			ConsoleCommandsDatabase.RegisterCommand(new[] { "PREMIUM", "PP" }, "Gives purchasable premium currency", "pp <amount>", args => GiveCurrency("pp", "premium_purchasable", args));
			ConsoleCommandsDatabase.RegisterCommand("HONOR", "Gives honor", "honor <amount>", args => GiveCurrency("honor", "honor", args));

			RegisterCheats();
		}

		private static void RegisterCheats()
		{
			foreach (Type type in typeof(AlvaTraCommands).Assembly.GetTypes())
			{
				Type registrar = type.BaseType;
				// A type qualifies only when its direct base is CheatRegistrar of itself: X :
				// CheatRegistrar<X> is found, while a subclass of X or a class deriving from
				// CheatRegistrar<Y> is not.
				if (type.IsAbstract || registrar == null || !registrar.IsGenericType || registrar.GetGenericTypeDefinition() != typeof(CheatRegistrar<>) || registrar.GetGenericArguments()[0] != type)
				{
					continue;
				}
				// Init is static on the closed generic base, so it is invoked with no target.
				registrar.GetMethod("Init").Invoke(null, null);
			}
		}

		private static string Help(params string[] args)
		{
			if (args.Length == 0)
			{
				var helpText = new StringBuilder();
				helpText.AppendLine("Listing commands:");
				foreach (ConsoleCommand command in ConsoleCommandsDatabase.AllCommands())
				{
					helpText.AppendFormat("{0} - {1}\n", command.usage, command.description);
				}
				return helpText.ToString();
			}
			ConsoleCommand found;
			if (ConsoleCommandsDatabase.TryGetCommand(args[0], out found))
			{
				return string.Format("Help information about {0}\n\tDescription: {1}\n\tUsage: {2}", args[0].ToUpper(), found.description, found.usage);
			}
			return string.Format("Cannot find help information about {0}. Are you sure it is a valid command?", args[0].ToUpper());
		}

		private static string Give(params string[] args)
		{
			if (args.Length < 1 || string.IsNullOrEmpty(args[0]))
			{
				return Help("GIVE");
			}
			int quantity = 1;
			// Quantity defaults to 1; a second argument that is not a whole number of at least 1,
			// such as "give x 0", shows the usage instead.
			if (args.Length > 1 && (!int.TryParse(args[1], out quantity) || quantity < 1))
			{
				return Help("GIVE");
			}
			AsynchCommandInProcess = true;
			AdminMessages.GiveItem(args[0], quantity, OnSuccess, OnFailure);
			return string.Format("Giving {0} x{1}...", args[0], quantity);
		}

		private static string GiveCurrency(string command, string currency, string[] args)
		{
			int amount;
			if (args.Length < 1 || !int.TryParse(args[0], out amount))
			{
				// Usage is looked up under the short name, such as "np".
				return Help(command);
			}
			AsynchCommandInProcess = true;
			AdminMessages.GiveMoney(currency, amount, OnSuccess, OnFailure);
			return string.Format("Giving {0} {1}...", amount, currency);
		}

		private static void OnSuccess(NetMsg.Response response)
		{
			Console.Log("Request succeeded");
			AsynchCommandInProcess = false;
		}

		private static void OnFailure(NetMsg.Response response)
		{
			Console.Log("Request failed:");
			// The failure response may lack a raw request, in which case only the header line is
			// logged.
			if (response != null && response.rawRequest != null)
			{
				Console.Log(response.rawRequest.error);
			}
			AsynchCommandInProcess = false;
		}
	}
}
