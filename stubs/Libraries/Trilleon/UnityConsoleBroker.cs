// Stands in for the Trilleon automation framework: TrilleonAutomation.UnityConsoleBroker, which hands a test's command to the
// game's console (the Wenzil console's command database), as if typed there.
using UnityEngine;
using Wenzil.Console;

namespace TrilleonAutomation
{
	public static class UnityConsoleBroker
	{
		public static string SendCommand(string command, string arguments)
		{
			ConsoleCommand known;
			if (!ConsoleCommandsDatabase.TryGetCommand(command, out known))
			{
				AutomationMaster.RecordWarning("The console has no command " + command);
			}
			var args = string.IsNullOrEmpty(arguments) ? new string[0] : arguments.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			string result = ConsoleCommandsDatabase.ExecuteCommand(command, args);
			Debug.Log(string.Format("Automation console: {0} {1} -> {2}", command, arguments, result));
			return result;
		}
	}
}
