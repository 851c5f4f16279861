// Stand-in for Unity's player: the program. It starts the game against the server stand-in, then reads lines from
// standard input (typed, or a file given with <): click <path>, type <path> <text>, screen, wait <seconds>,
// background <seconds>, quit; any other line goes to the game's console. A path with spaces goes in double quotes.
// GAME_SERVER_PORT sets the server stand-in's port (0 or unset: a free one); TUTORIAL_RUNNER=1 turns on the game's
// tutorial auto-runner (TutorialRunner), which presses the buttons the game state calls for.
using System;
using System.Globalization;

namespace Stubs.Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out port);
			bool echo = Console.IsInputRedirected;
			using (var host = new Host())
			{
				Wenzil.Console.Console.OnConsoleLog += text => Console.WriteLine("[console] " + text);
				if (Environment.GetEnvironmentVariable("TUTORIAL_RUNNER") == "1")
				{
					TutorialRunner.Enable(true);
				}
				host.Start(port);
				Console.WriteLine("(game started; server stand-in at " + host.Server.GameUrl + ")");
				string line;
				while (!host.QuitRequested && (line = Console.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
					{
						continue;
					}
					if (echo)
					{
						Console.WriteLine("> " + line);
					}
					if (!Run(host, line))
					{
						break;
					}
				}
			}
			return 0;
		}

		// Returns false on quit.
		static bool Run(Host host, string line)
		{
			int space = line.IndexOf(' ');
			var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			string result = null;
			switch (verb)
			{
				case "quit":
					host.Quit();
					return false;
				case "screen":
					Console.Write(host.Screen());
					return true;
				case "click":
					result = host.Click(Unquote(rest));
					break;
				case "type":
					string text;
					var path = FirstWord(rest, out text);
					result = host.Type(path, text);
					break;
				case "wait":
				case "background":
					float seconds;
					if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					{
						result = verb + " <seconds>";
						break;
					}
					if (verb == "wait")
					{
						host.Wait(seconds);
					}
					else
					{
						host.Background(seconds);
					}
					break;
				default:
					result = host.Command(line);
					break;
			}
			if (!string.IsNullOrEmpty(result))
			{
				Console.WriteLine("(" + result.TrimEnd() + ")");
			}
			return true;
		}

		// A path with spaces in it is written in double quotes.
		static string FirstWord(string line, out string rest)
		{
			int end = line.StartsWith("\"", StringComparison.Ordinal) ? line.IndexOf('"', 1) : line.IndexOf(' ');
			if (end < 0)
			{
				rest = "";
				return Unquote(line);
			}
			rest = line.Substring(end + 1).TrimStart();
			return Unquote(line.Substring(0, end + (line[0] == '"' ? 1 : 0)));
		}

		static string Unquote(string text)
		{
			text = text.Trim();
			return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
		}
	}
}
