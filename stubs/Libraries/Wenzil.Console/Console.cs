// Stands in for the Wenzil Console library: Wenzil.Console.Console, the console's log, which the console's view shows line by line.
namespace Wenzil.Console
{
	public delegate void OnConsoleLog(string line);

	public static class Console
	{
		public static event OnConsoleLog OnConsoleLog;

		public static void Log(string line)
		{
			if (OnConsoleLog != null)
			{
				OnConsoleLog(line);
			}
		}
	}
}
