using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// The PvP arena (area 12) as a user plays it from the HUD's arena marker through the Player against the server
	// stand-in: divisions and leaderboards, the ship setup, an opponent's battle; then the rules they rest on.
	public class PvpJobTests : JobTest
	{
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
				host.Wait(3);

				string battle = host.Screen();
				Assert.Contains("ShipBattlePanel [panel Fullscreen]", battle);
				Assert.Contains("characterName \"Captain Sato\"", battle);
				Assert.Equal(4, JsonData.Int(JsonData.Obj(Game(host).Character, "pvp_tickets"), "current"));

				// the battle runs to its end: the winner below takes the beaten player's rank
				host.Wait(200);
				string rewards = host.Screen();
				Assert.Contains("successTxt \"Victory\"", rewards);
				Assert.Contains("pvpRankTxt \"3\"", rewards);
				Assert.Equal(3, JsonData.Int(Game(host).Store.Get("pvp_division", 1), "player_rank"));
				Assert.Equal(5, JsonData.Int(JsonData.Obj(JsonData.Obj(host.Server.World.Get("public_player", 2002), "pvp"), "1"), "rank"));
			}
		}

		// The server's rules, called as the client calls them.
		[Fact]
		public void TheServerKeepsASetupToTheDivisionsLimitsAndAnOpponentToItsPlayers()
		{
			using (var server = new StandIn())
			{
				// a ship of rarity 4 cannot fight in the rarity-5 division; an unknown crew is refused
				Assert.Equal(400, server.Post("pvp/set_ship_setup", "division_id", "2", "ship_id", "1", "roster_ids", "1").Item1);
				Assert.Equal(400, server.Post("pvp/set_ship_setup", "division_id", "1", "ship_id", "1", "roster_ids", "1, 999").Item1);
				Assert.Equal(200, server.Post("pvp/set_ship_setup", "division_id", "1", "ship_id", "1", "roster_ids", "3, 1").Item1);
				var slots = JsonData.Arr(JsonData.Obj(server.Store.Get("pvp_division", 1), "setup"), "slots");
				Assert.Equal("[3,1]", slots.ToJsonString());

				// the opponents come ranked just above the player first; one not in the division cannot be fought
				var opponents = server.Get("pvp/opponents", "division_id", "1").Item2;
				Assert.True(opponents.IndexOf("Captain Sato") < opponents.IndexOf("Admiral Kell"));
				Assert.Equal(400, server.Post("ship_battle/create_for_id", "opponent_id", "2005", "division_id", "1").Item1);
				Assert.Equal(404, server.Get("pvp/rankings", "division_id", "9").Item1);

				// without tickets there is no battle
				JsonData.Obj(server.Player.Character, "pvp_tickets")["current"] = 0;
				Assert.Equal(400, server.Post("ship_battle/create_for_id", "opponent_id", "2002", "division_id", "1").Item1);
			}
		}
	}
}
