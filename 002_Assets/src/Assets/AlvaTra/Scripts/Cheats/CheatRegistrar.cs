/*
 * Base for cheat command groups. A subclass overrides RegisterCommands, and calling the static
 * Init on it constructs a fresh instance of that subclass and runs its registrations. It also
 * supplies a Help helper for usage replies and shared response callbacks, which log the outcome
 * and clear AlvaTraCommands.AsynchCommandInProcess.
 */
using System.Text;
using static NetMsg;
using UnityEngine;
using Wenzil.Console;

namespace Utility.Cheats
{
    public class CheatRegistrar<T> where T : CheatRegistrar<T>, new()
    {
        public static void Init()
        {
            T instance = new T();
            instance.RegisterCommands();
        }

        protected virtual void RegisterCommands() {}

        protected void StandardSuccess(Response response)
        {
            Console.Log("Request succeeded");
            AlvaTraCommands.AsynchCommandInProcess = false;
        }

        protected void StandardFailure(Response response)
        {
            Console.Log("Request failed:");
            Console.Log(response.rawRequest.text);
            AlvaTraCommands.AsynchCommandInProcess = false;
        }

		/// <summary>
		/// With no arguments it lists every registered command, logging each line to the Unity log
		/// as well. Otherwise only args[0] is used, upper-cased before lookup, so Help("shuttle")
		/// looks up SHUTTLE.
		/// </summary>
		protected string Help(params string[] args)
		{
			if (args.Length == 0)
			{
				StringBuilder helpText = new StringBuilder();
				helpText.AppendLine("Listing commands:");
				foreach (ConsoleCommand command in ConsoleCommandsDatabase.AllCommands())
				{
					string s = string.Format("{0} - {1}\n", command.usage, command.description);
					Debug.Log(s);
					helpText.Append(s);
				}
				return helpText.ToString();
			}
			
			string commandString = args[0].ToUpper();
			ConsoleCommand command2;
			if (ConsoleCommandsDatabase.TryGetCommand(commandString, out command2))
			{
				return string.Format("Help information about {0}\n\tDescription: {1}\n\tUsage: {2}", 
					commandString, command2.description, command2.usage);
			}

			return string.Format("Cannot find help information about {0}. Are you sure it is a valid command?", 
				commandString);
		}
    }
}
