using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Fleets, squadrons and the starbase (area 15) as a user manages them from the HUD's fleet button through the Player
	// against the server stand-in (the player leads the Starfleet Irregulars); then the rules they rest on.
	public class FleetJobTests : JobTest
	{
		static Host InTheFleetHub()
		{
			var host = Started();
			Assert.Null(host.Click("btnFleet"));
			Assert.Contains("fleetName \"Starfleet Irregulars\"", host.Screen());
			return host;
		}

		[Fact]
		public void DisbandingTheFleetThenAcceptingAnInvitationJoinsTheInvitingFleet()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("leaveFleetBtn"));
				Assert.Null(host.Click("confirmBtn"));
				Assert.Null(host.Click("confirmBtn"));
				Assert.Contains("fleetNameTxt \"BORG HUNTERS\"", host.Screen());
				Assert.Null(host.Server.World.Get("fleet", 77));

				Assert.Null(host.Click("listRoot/fleetListBoxPrefab(Clone)/fleetJoinButton"));
				Assert.Null(host.Click("confirmBtn"));

				string screen = host.Screen();
				Assert.Contains("fleetName \"Borg Hunters\"", screen);
				Assert.Contains("memberNameTxt \"Lieutenant Mora\"", screen);
				Assert.Equal(78, JsonData.Long(JsonData.Obj(Game(host).Player, "fleet"), "id"));
			}
		}

		[Fact]
		public void TheLeaderInspectsAnOfficerAndDemotesThem()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("prefab(Clone)[Captain Sato]/avatar/button"));
				string inspector = host.Screen();
				Assert.Contains("captainName \"Captain Sato\"", inspector);
				Assert.Contains("currentRankTxt \"Fleet title officer\"", inspector);

				Assert.Null(host.Click("demoteBtn"));

				Assert.Contains("currentRankTxt \"Fleet title member\"", host.Screen());
				Assert.Equal("MEMBER", JsonData.Str(host.Server.World.Get("public_player", 2002), "fleet_rank"));
			}
		}

		[Fact]
		public void JoiningAnOpenSquadronPutsThePlayerInIt()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("prefab(Clone)[Squad join]/joinSquadronBtn"));
				Assert.Null(host.Click("confirmBtn"));

				Assert.Equal(5, JsonData.Long(JsonData.Obj(Game(host).Player, "squad"), "id"));
				Assert.Equal(2, host.Screen().Split("squadNameTxt \"Alpha Squadron\"").Length);
			}
		}

		[Fact]
		public void TheFleetLeaderboardPagesBackToAnEarlierEvent()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Contains("eventName \"The Borg Incursion\"", host.Screen());
				Assert.Null(host.Click("fleetLeaderboardModule/prevEventButton"));
				string screen = host.Screen();
				Assert.Contains("eventName \"Ferengi Trade Summit\"", screen);
				Assert.Contains("fleetRank \"21\"", screen);
			}
		}

		[Fact]
		public void ClaimingAllFleetActivitiesHandsOutTheReachedMilestonesAndTheContributionsListTheMembers()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Contains("missionTitle \"Away Missions\"", host.Screen());
				Assert.Null(host.Click("claimAllBtn"));

				string screen = host.Screen();
				Assert.Contains("SpecialRewardPopup [panel Confirmations]", screen);
				Assert.Contains("creditsTxt \"25500\"", screen);
				var milestone = (JsonObject)JsonData.Arr(Game(host).Store.Get("fleet_activity", 1), "milestones")[0];
				Assert.True(JsonData.Bool(milestone, "claimed"));

				Assert.Null(host.Click("leaderboardTab"));
				Assert.Contains("pointsTxt \"40\"", host.Screen());
			}
		}

		[Fact]
		public void DonatingToAStarbaseRoomFillsItsNextUpgrade()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("starbaseBtn"));
				Assert.Contains("donationLimitTxt \"0/20\"", host.Screen());
				Assert.Null(host.Click("prefab(Clone)[Operations]/donateBtn"));
				Assert.Null(host.Click("starbaseDonationItemPrefab(Clone)[Tricorder]/selectBtn"));
				Assert.Null(host.Click("DontateBtn"));

				var room = Game(host).Store.Get("starbase_room", 1);
				var costs = JsonData.Arr((JsonObject)JsonData.Arr(room, "upgrades")[1], "cost");
				Assert.Equal(1, JsonData.Int((JsonObject)costs[1], "points"));
				Assert.Equal(2, JsonData.Int(Game(host).Store.Find("item", i => JsonData.Long(i, "archetype_id") == 201), "quantity"));
				Assert.Contains("donationLimitTxt \"1/20\"", host.Screen());
			}
		}

		[Fact]
		public void ARoomsUpgradeIsSpedUpByWhatItsButtonOffersForItsPrice()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("starbaseBtn"));
				Assert.Null(host.Click("prefab(Clone)[Science Lab]/upgradeBtn"));
				string room = host.Screen();
				Assert.Contains("upgradeTimerTxt \"2h 0m\"", room);
				Assert.Contains("actionTxt \"Speed up the build by 3600\"", room);
				Assert.Contains("costTxt \"10 Dilithium\"", room);

				Assert.Null(host.Click("prefab(Clone)[Science Lab]/speedUpBtn/button"));
				Assert.Null(host.Click("PurchasePopupPanel/confirmBtn/button"));
				host.Wait(1);
				string screen = host.Screen();
				Assert.Contains("dilithiumTxt \"110\"", screen);
				Assert.Contains("upgradeTimerTxt \"59m", screen);
			}
		}

		// The server's rules, called as the client calls them.
		[Fact]
		public void TheServerKeepsFleetRanksAndStarbaseDonationsToWhatTheyAllow()
		{
			using (var server = new StandIn())
			{
				var donated = server.Post("starbase/donate", "room_id", "1", "item_id", "201", "quantity", "1");
				Assert.Equal(200, donated.Item1);
				Assert.Equal(400, server.Post("starbase/donate", "room_id", "1", "item_id", "201", "quantity", "5").Item1);
				Assert.Equal(400, server.Post("starbase/start_upgrade", "room_type_id", "1").Item1);

				// the science lab's donations are in: the leader starts it, speeds it up for dilithium and completes it
				Assert.Equal(200, server.Post("starbase/start_upgrade", "room_type_id", "2").Item1);
				Assert.Equal(400, server.Post("starbase/complete_upgrade", "room_type_id", "2").Item1);
				long dilithium = JsonData.Long(server.Player.Player, "premium_purchasable");
				Assert.Equal(200, server.Post("starbase/purchase_speed_up", "room_id", "2", "room_name", "Science Lab").Item1);
				Assert.Equal(400, server.Post("starbase/complete_upgrade", "room_type_id", "2").Item1);
				Assert.Equal(200, server.Post("starbase/purchase_speed_up", "room_id", "2", "room_name", "Science Lab").Item1);
				Assert.Equal(dilithium - 20, JsonData.Long(server.Player.Player, "premium_purchasable"));
				Assert.Equal(200, server.Post("starbase/complete_upgrade", "room_type_id", "2").Item1);
				Assert.Equal(2, JsonData.Int(server.Store.Get("starbase_room", 2), "level"));

				// only the leader promotes; a restricted fleet takes a request, a closed name is taken
				Assert.Equal(200, server.Post("fleet/promote_officer", "guild_id", "77", "dbid", "2003").Item1);
				Assert.Equal("OFFICER", JsonData.Str(server.Server.World.Get("public_player", 2003), "fleet_rank"));
				Assert.Equal(400, server.Get("fleet/check_name", "name", "borg hunters").Item1);
				Assert.Equal(200, server.Get("fleet/check_name", "name", "Maquis").Item1);
				Assert.Equal(400, server.Post("fleet/join", "fleet_id", "78").Item1);
				Assert.Equal(200, server.Post("fleet/kick_or_leave", "guild_id", "77", "dbid", "1001").Item1);
				Assert.Equal(0, JsonData.Long(JsonData.Obj(server.Player.Player, "fleet"), "id"));
				Assert.Equal(403, server.Post("fleet/set_motd", "guild_id", "77", "motd", "Hello").Item1);
				var restricted = server.Post("fleet/join", "fleet_id", "79");
				Assert.Equal(400, restricted.Item1);
				Assert.Contains("\"code\":205", restricted.Item2);
				Assert.Equal(200, server.Post("fleet/create", "name", "Maquis", "description", "Free", "icon", "0", "enrollment", "OPEN", "min_level", "0").Item1);
				Assert.Equal("LEADER", JsonData.Str(JsonData.Obj(server.Player.Player, "fleet"), "rank"));
				long maquis = JsonData.Long(JsonData.Obj(server.Player.Player, "fleet"), "id");
				Assert.Equal(200, server.Post("fleet/create_squad", "fleet_id", maquis.ToString(), "name", "Red Squadron", "description", "", "icon", "0", "enrollment", "OPEN").Item1);
				Assert.Equal("LEADER", JsonData.Str(JsonData.Obj(server.Player.Player, "squad"), "rank"));
				Assert.Equal(400, server.Post("fleet/create_squad", "fleet_id", maquis.ToString(), "name", "alpha squadron").Item1);

				// an activity with nothing to claim is refused
				Assert.Equal(400, server.Post("fleet/claim_activity", "activity_id", "2").Item1);
				Assert.Equal(404, server.Post("fleet/claim_activity", "activity_id", "9").Item1);
			}
		}
	}
}
