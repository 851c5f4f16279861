// Stands in for the Wenzil Console library: Wenzil.Console.ConsoleCommandsDatabase, the commands by name (any case) and their execution.
using System;
using System.Collections.Generic;

namespace Wenzil.Console
{
	/// <summary>
	/// Stores commands in a case-insensitive dictionary, where registering a name again replaces
	/// the old entry. ExecuteCommand answers an unknown or empty name with a not-found message
	/// instead of throwing, and passes null arguments on as an empty array.
	/// </summary>
	public static class ConsoleCommandsDatabase
	{
		private static readonly Dictionary<string, ConsoleCommand> database = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

		public static void RegisterCommand(string command, string description, string usage, ConsoleCommandCallback callback)
		{
			if (string.IsNullOrEmpty(command))
			{
				throw new ArgumentException("A console command needs a name", "command");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			database[command] = new ConsoleCommand(command, description, usage, callback);
		}

		public static void RegisterCommand(string[] commands, string description, string usage, ConsoleCommandCallback callback)
		{
			for (int i = 0; i < commands.Length; ++i)
			{
				RegisterCommand(commands[i], description, usage, callback);
				// the other names are aliases of the first: one command, listed once under its first name
				database[commands[i]] = database[commands[0]];
			}
		}

		public static string ExecuteCommand(string command, params string[] args)
		{
			ConsoleCommand retrieved;
			if (!TryGetCommand(command, out retrieved))
			{
				return string.Format("Command {0} not found.", command);
			}
			return retrieved.callback(args ?? new string[0]);
		}

		public static bool TryGetCommand(string command, out ConsoleCommand result)
		{
			if (string.IsNullOrEmpty(command))
			{
				result = default(ConsoleCommand);
				return false;
			}
			return database.TryGetValue(command, out result);
		}

		public static IEnumerable<ConsoleCommand> AllCommands()
		{
			var names = new List<string>(database.Keys);
			names.Sort(StringComparer.OrdinalIgnoreCase);
			var result = new List<ConsoleCommand>(names.Count);
			foreach (string name in names)
			{
				if (string.Equals(name, database[name].name, StringComparison.OrdinalIgnoreCase))
				{
					result.Add(database[name]);
				}
			}
			return result;
		}
	}
}
