/*
 * A single test hooks a list onto the console's static log event, types currency, item and
 * anti-macro cheats through the host, and checks the log lines, the server's stored player,
 * character and items, the rendered screen and the client's account. The handler is removed in the
 * finally block even when an assertion throws, so no later test writes into this list.
 */
using System.Collections.Generic;
using Stubs.Player;
using Stubs.Server;
using Xunit;
using Console = Wenzil.Console.Console;

namespace Game.Tests
{
	// The cheat console (area 3) and the admin paths it calls (area 2), typed into the game's console as a
	// developer does through the Player against the server stand-in.
	public class CheatJobTests : JobTest
	{
		[Fact]
		public void CheatsTypedInTheConsoleChangeTheGameOnTheServerAndOnScreen()
		{
			var log = new List<string>();
			Console.OnConsoleLog += log.Add;
			try
			{
				using (var host = Started())
				{
					var game = Game(host);

					Assert.Equal("Giving 100 nonpremium...", host.Command("np 100"));
					Assert.Equal("Giving mega_production_training x2...", host.Command("give mega_production_training 2"));

					// Each cheat's request logs one success line, so the two commands leave
					// exactly two entries, in order.
					Assert.Equal(new[] { "Request succeeded", "Request succeeded" }, log);
					Assert.Equal(25100, JsonData.Long(game.Player, "money"));
					Assert.Contains("creditsTxt \"25100\"", host.Screen());
					Assert.Equal(2, JsonData.Long(game.Store.Find("item", i => JsonData.Str(i, "symbol") == "mega_production_training"), "quantity"));
					Assert.Contains(Account.Instance.character.items, i => i.symbol == "mega_production_training" && i.Quantity == 2);

					Assert.Equal("fetching antimacro question...", host.Command("antimacro question"));
					string screen = host.Screen();
					Assert.Contains("AntiMacroPopup [panel Confirmations]", screen);
					Assert.Contains("questionText \"Which of these officers is an android?\"", screen);

					log.Clear();
					host.Command("antimacro answer 1");
					// The second answer comes after the first one cleared the question, so the
					// server refuses it and the log ends with the failure line and its body.
					host.Command("antimacro answer 1");

					Assert.Equal(new[] { "Request succeeded", "Request failed:", "{\"system\":{\"message\":\"There is no anti-macro question to answer.\"}}" }, log);
					Assert.False(game.Character.ContainsKey("anti_macro_question"));
				}
			}
			finally
			{
				Console.OnConsoleLog -= log.Add;
			}
		}
	}
}
