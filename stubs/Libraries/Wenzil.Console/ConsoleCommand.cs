// Stands in for the Wenzil Console library: Wenzil.Console.ConsoleCommand, one registered command with its help texts and callback.
namespace Wenzil.Console
{
	public delegate string ConsoleCommandCallback(params string[] args);

	public struct ConsoleCommand
	{
		public string name { get; private set; }
		public string description { get; private set; }
		public string usage { get; private set; }
		public ConsoleCommandCallback callback { get; private set; }

		public ConsoleCommand(string name, string description, string usage, ConsoleCommandCallback callback)
			: this()
		{
			this.name = name;
			this.description = string.IsNullOrEmpty(description) ? "No description provided" : description;
			this.usage = string.IsNullOrEmpty(usage) ? "No usage information provided" : usage;
			this.callback = callback;
		}
	}
}
