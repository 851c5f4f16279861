/*
 * Plays the PvP arena through the Player host. Each test starts a host, opens the arena from the
 * HUD marker and clicks through named UI paths. It then checks the rendered screen text together
 * with the game's store, the character data or the server's world records. Every Click is wrapped
 * in Assert.Null, so each step must return null for the test to go on.
 */
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// The PvP arena (area 12) as a user plays it from the HUD's arena marker through the Player against the server
	// stand-in: divisions and leaderboards, the ship setup, an opponent's battle.
	public class PvpJobTests : JobTest
	{
		/// <summary>
		/// Starts a host and opens the arena. The caller owns the returned host and must dispose of
		/// it, as each test does with using.
		/// </summary>
		static Host InTheArena()
		{
			var host = Started();
			Assert.Null(host.Click("pvpMarker/button"));
			return host;
		}

		[Fact]
		public void TheDivisionsShowTheirRanksAndTheLeaderboardListsTheDivisionsPlayers()
		{
			using (var host = InTheArena())
			{
				string divisions = host.Screen();
				Assert.Contains("nameText \"Ensign Division\"", divisions);
				Assert.Contains("rankText \"PVP rankings #5\"", divisions);
				Assert.Contains("rankText \"Unranked\"", divisions);

				Assert.Null(host.Click("divisionItems0/leaderboardButton"));
				string board = host.Screen();
				Assert.Contains("nameTxt \"Captain Sato\"", board);
				Assert.Contains("rankedSubTitle \"Ranks 5 - 9\"", board);
			}
		}

		[Fact]
		public void ChoosingAnotherShipAtTheBattleStationsSavesTheDivisionsSetup()
		{
			using (var host = InTheArena())
			{
				Assert.Null(host.Click("divisionItems0/opponentsButton"));
				Assert.Null(host.Click("battleStationsBtn"));
				Assert.Contains("shipName \"U.S.S. Enterprise-D\"", host.Screen());

				Assert.Null(host.Click("nextShipBtn"));
				Assert.Null(host.Click("engageBtn"));

				Assert.Contains("PVPMatchPanel [panel Fullscreen]", host.Screen());
				Assert.Contains("shipName \"U.S.S. Enterprise\"", host.Screen());
				// After moving one ship on from the default and engaging, the setup saved for
				// division 1 in the game's store must hold ship_id 2.
				Assert.Equal(2, JsonData.Long(JsonData.Obj(Game(host).Store.Get("pvp_division", 1), "setup"), "ship_id"));
			}
		}

		[Fact]
		public void FightingAnOpponentTakesATicketAndWinningTakesTheirRank()
		{
			using (var host = InTheArena())
			{
				Assert.Null(host.Click("divisionItems0/opponentsButton"));
				Assert.Contains("playerName \"Captain Sato\"", host.Screen());

				Assert.Null(host.Click("fightBtns0/button"));
				Assert.Null(host.Click("confirmBtn"));
				// Gives the battle screen time to open after the fight is confirmed.
				host.Wait(3);

				string battle = host.Screen();
				Assert.Contains("ShipBattlePanel [panel Fullscreen]", battle);
				Assert.Contains("characterName \"Captain Sato\"", battle);
				// Starting the fight takes one ticket, which leaves current at 4.
				Assert.Equal(4, JsonData.Int(JsonData.Obj(Game(host).Character, "pvp_tickets"), "current"));

				// the battle runs to its end: the winner below takes the beaten player's rank
				host.Wait(200);
				string rewards = host.Screen();
				Assert.Contains("successTxt \"Victory\"", rewards);
				Assert.Contains("pvpRankTxt \"3\"", rewards);
				// The player started at rank 5, as the divisions screen showed. After the win the
				// player is at 3 in division 1, and the server's record for public player 2002 now
				// ranks 5, so the two ranks have been swapped.
				Assert.Equal(3, JsonData.Int(Game(host).Store.Get("pvp_division", 1), "player_rank"));
				Assert.Equal(5, JsonData.Int(JsonData.Obj(JsonData.Obj(host.Server.World.Get("public_player", 2002), "pvp"), "1"), "rank"));
			}
		}
	}
}
