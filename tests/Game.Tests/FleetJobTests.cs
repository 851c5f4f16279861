/*
 * Drives the fleet screens end to end. Each test starts the game signed in and opens the fleet hub
 * through InTheFleetHub. It then clicks and types through named UI paths, and every step must
 * return null. Finally it checks two things: the quoted texts in Host.Screen, and the server's
 * records, read through JsonData from the world or from the signed-in player's store. Tests that
 * need other starting data edit a ServerDataCopy before Started and dispose of it after the host.
 */
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Fleets, squadrons and the starbase (area 15) as a user manages them from the HUD's fleet button through the Player
	// against the server stand-in (the player leads the Starfleet Irregulars).
	public class FleetJobTests : JobTest
	{
		/// <summary>
		/// Starts the game and opens the fleet hub. The fleet-name check makes every test that uses
		/// it stop early if the player is not in their starting fleet.
		/// </summary>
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
				// Leaving as leader is confirmed twice. Both confirm clicks come before the fleet
				// is gone.
				Assert.Null(host.Click("confirmBtn"));
				Assert.Null(host.Click("confirmBtn"));
				string left = host.Screen();
				// Once out of a fleet, the hub lists other fleets with their names in capitals.
				// The fleet view below shows the same fleet as "Borg Hunters".
				Assert.Contains("fleetNameTxt \"BORG HUNTERS\"", left);
				// the fleet's view and the leave button are gone with the fleet
				Assert.DoesNotContain("fleetName \"Starfleet Irregulars\"", left);
				Assert.DoesNotContain("leaveFleetBtnText", left);
				// Fleet 77 is the player's starting fleet. Disbanding removes its record from the
				// server's world, so Get returns null.
				Assert.Null(host.Server.World.Get("fleet", 77));

				// The clone path picks the join button of the first fleet row the list shows.
				Assert.Null(host.Click("listRoot/fleetListBoxPrefab(Clone)/fleetJoinButton"));
				Assert.Null(host.Click("confirmBtn"));

				string screen = host.Screen();
				Assert.Contains("fleetName \"Borg Hunters\"", screen);
				Assert.Contains("memberNameTxt \"Lieutenant Mora\"", screen);
				// The player's fleet id on the server moves from 77 to 78, the fleet just joined.
				Assert.Equal(78, JsonData.Long(JsonData.Obj(Game(host).Player, "fleet"), "id"));
			}
		}

		[Fact]
		public void AFleetIsCreatedUnderTheNameTypedAndFoundBySearch()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("leaveFleetBtn"));
				Assert.Null(host.Click("confirmBtn"));
				Assert.Null(host.Click("confirmBtn"));
				// reopened out of a fleet: no error, nothing of the old fleet
				Assert.Null(host.Click("closeIntroBtn"));
				Assert.Null(host.Click("btnFleet"));
				string reopened = host.Screen();
				Assert.DoesNotContain("ErrorPanel", reopened);
				Assert.DoesNotContain("memberNameTxt", reopened);
				Assert.DoesNotContain("fleetSettingsModule", reopened);
				// The search matches part of a name: "Borg" finds the fleet listed in capitals.
				Assert.Null(host.Type("fleetSearchInput", "Borg"));
				Assert.Null(host.Click("searchBtn"));
				Assert.Contains("fleetNameTxt \"BORG HUNTERS\"", host.Screen());
				// every fleet found shows its leader's level
				Assert.Equal(0, ExceptionsDuring(() =>
				{
					// ExceptionsDuring counts the exception logs raised while this search renders
					// its rows. Zero means every row was filled without throwing.
					Assert.Null(host.Type("fleetSearchInput", "section"));
					Assert.Null(host.Click("searchBtn"));
				}));
				Assert.Contains("fleetNameTxt \"SECTION 31\"", host.Screen());

				Assert.Null(host.Type("fleetCreateNameInputComp", "Klingon Defense Force"));
				Assert.Null(host.Click("createFleetBtn"));

				Assert.Contains("fleetName \"Klingon Defense Force\"", host.Screen());
				// The server assigns the new fleet's id, so the fleet is looked up by name and its
				// id is compared with the player's fleet id.
				var fleet = host.Server.World.Find("fleet", f => JsonData.Str(f, "name") == "Klingon Defense Force");
				Assert.Equal(JsonData.Long(fleet, "id"), JsonData.Long(JsonData.Obj(Game(host).Player, "fleet"), "id"));
			}
		}

		[Fact]
		public void TheLeaderInvitesAPlayerByTheirIdTyped()
		{
			using (var host = InTheFleetHub())
			{
				// The invite-by-id field is not on screen until the management menu and its invite
				// option are opened.
				Assert.DoesNotContain("fleetInviteMemberInviteBtn", host.Screen());
				Assert.Null(host.Click("fleetMgmtBtn"));
				Assert.Null(host.Click("mgmtInviteBtn"));
				Assert.Null(host.Type("fleetInviteMemberInput", "2004"));

				Assert.Null(host.Click("fleetInviteMemberInviteBtn"));

				Assert.Contains("fleetInviteMemberNote \"Fleet player invited\"", host.Screen());
				// The invitation record must tie player 2004 to fleet 77, the leader's fleet.
				Assert.NotNull(host.Server.World.Find("fleet_invitation", i => JsonData.Long(i, "dbid") == 2004 && JsonData.Long(i, "fleet_id") == 77));
			}
		}

		[Fact]
		public void TheLeaderFindsAPlayerByNameAndInvitesThem()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("inviteToFleetBtn"));
				Assert.Null(host.Type("fleetSearchInput", "Tovan"));
				Assert.Null(host.Click("searchBtn"));
				// The bracketed name picks that player's row among the search results. Its invite
				// still needs the confirm that follows.
				Assert.Null(host.Click("playerListPrefab(Clone)[Commander Tovan]/inviteBtn"));
				Assert.Null(host.Click("confirmBtn"));

				// Finding the player by name ends in the same invitation record as typing id 2004.
				Assert.NotNull(host.Server.World.Find("fleet_invitation", i => JsonData.Long(i, "dbid") == 2004 && JsonData.Long(i, "fleet_id") == 77));
			}
		}

		[Fact]
		public void TheLeaderInspectsAnOfficerAndDemotesThem()
		{
			using (var host = InTheFleetHub())
			{
				// Clicking a member's avatar opens the inspector for that member.
				Assert.Null(host.Click("prefab(Clone)[Captain Sato]/memberGrp/avatar/button"));
				string inspector = host.Screen();
				Assert.Contains("captainName \"Captain Sato\"", inspector);
				Assert.Contains("currentRankTxt \"Fleet title officer\"", inspector);

				Assert.Null(host.Click("demoteBtn"));

				Assert.Contains("currentRankTxt \"Fleet title member\"", host.Screen());
				// The demotion is checked on the server too: public record 2002 now has fleet_rank
				// MEMBER.
				Assert.Equal("MEMBER", JsonData.Str(host.Server.World.Get("public_player", 2002), "fleet_rank"));
			}
		}

		[Fact]
		public void JoiningAnOpenSquadronPutsThePlayerInIt()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("prefab(Clone)[Squad join]/joinGrp/joinSquadronBtn"));
				Assert.Null(host.Click("confirmBtn"));

				// The player's squad on the server becomes squad 5.
				Assert.Equal(5, JsonData.Long(JsonData.Obj(Game(host).Player, "squad"), "id"));
				// Splitting on the squadron's name gives two parts only when that name appears
				// exactly once on screen.
				Assert.Equal(2, host.Screen().Split("squadNameTxt \"Alpha Squadron\"").Length);
			}
		}

		[Fact]
		public void ASquadronsLeaderHeadsItsMembers()
		{
			using (var data = new ServerDataCopy())
			{
				// Adds a second player to fleet 77 and squad 5 with rank MEMBER, so the squad has
				// a member besides its leader.
				data.Change("social.json", root => ((JsonArray)root["public_player"]).Add(JsonData.Object("id", 2001, "dbid", 2001, "display_name", "Ensign Ro",
					"level", 20, "lang", "en", "last_active_ago", 7200, "fleet_id", 77, "fleet_rank", "MEMBER", "squad_id", 5, "squad_rank", "MEMBER")));
				using (var host = Started(data))
				{
					Assert.Null(host.Click("btnFleet"));
					string screen = host.Screen();
					// IndexOf gives the order of rows on screen: the leader's row must come first.
					// The screen text is passed as the failure message.
					Assert.True(screen.IndexOf("memberNameTxt \"Captain Sato\"") < screen.IndexOf("memberNameTxt \"Ensign Ro\""), screen);
				}
			}
		}

		[Fact]
		public void TheFleetLeaderboardPagesBackToAnEarlierEvent()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Contains("eventName \"The Borg Incursion\"", host.Screen());
				// The previous-event button pages back one event, where the fleet's rank is 21.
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
				// 25500 credits is the starting 25000 plus the 500 the claim paid out.
				Assert.Contains("creditsTxt \"25500\"", screen);
				// The first milestone of fleet activity 1 in the player's store is now marked
				// claimed.
				var milestone = (JsonObject)JsonData.Arr(Game(host).Store.Get("fleet_activity", 1), "milestones")[0];
				Assert.True(JsonData.Bool(milestone, "claimed"));

				Assert.Null(host.Click("leaderboardTab"));
				// The contributions tab lists the members' points, here 40.
				Assert.Contains("pointsTxt \"40\"", host.Screen());
			}
		}

		[Fact]
		public void DonatingToAStarbaseRoomFillsItsNextUpgrade()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("starbaseBtn"));
				// The counter reads donations made against a limit of 20. One donation moves it to
				// 1/20.
				Assert.Contains("donationLimitTxt \"0/20\"", host.Screen());
				Assert.Null(host.Click("prefab(Clone)[Operations]/donateBtn"));
				Assert.Null(host.Click("starbaseDonationItemPrefab(Clone)[Tricorder]/selectBtn"));
				// DontateBtn is the button's name as it stands in the UI.
				Assert.Null(host.Click("DontateBtn"));

				var room = Game(host).Store.Get("starbase_room", 1);
				// upgrades[1] is the room's next upgrade. Its second cost entry records the 1
				// point the donation added.
				var costs = JsonData.Arr((JsonObject)JsonData.Arr(room, "upgrades")[1], "cost");
				Assert.Equal(1, JsonData.Int((JsonObject)costs[1], "points"));
				// After the donation, the player holds a quantity of 2 of archetype 201.
				Assert.Equal(2, JsonData.Int(Game(host).Store.Find("item", i => JsonData.Long(i, "archetype_id") == 201), "quantity"));
				Assert.Contains("donationLimitTxt \"1/20\"", host.Screen());
			}
		}

		[Fact]
		public void ARoomShowsEveryBuffItsNextUpgradeGives()
		{
			using (var data = new ServerDataCopy())
			{
				// Gives room 1's next upgrade two buffs, so the room must list both bonus texts
				// and not only the first.
				data.Change("starbase.json", root => ((JsonObject)JsonData.Arr(ServerDataCopy.Record(root, "starbase_room", 1), "upgrades")[1])["buffs"] = new JsonArray(
					JsonData.Object("id", 1, "type", 5, "symbol", "shuttle_boost", "name", "Shuttle success +5%", "quantity", 1, "rarity", 1),
					JsonData.Object("id", 2, "type", 5, "symbol", "crew_boost", "name", "Crew experience +5%", "quantity", 1, "rarity", 1)));
				using (var host = Started(data))
				{
					Assert.Null(host.Click("btnFleet"));
					Assert.Null(host.Click("starbaseBtn"));
					string screen = host.Screen();
					Assert.Contains("bonusTxt \"Shuttle success +5%\"", screen);
					Assert.Contains("bonusTxt \"Crew experience +5%\"", screen);
				}
			}
		}

		[Fact]
		public void ARoomsUpgradeIsSpedUpByWhatItsButtonOffersForItsPrice()
		{
			using (var host = InTheFleetHub())
			{
				Assert.Null(host.Click("starbaseBtn"));
				Assert.Null(host.Click("prefab(Clone)[Science Lab]/upgradeBtn"));
				// the room's timer shows at the game's next second
				host.Wait(1);
				string room = host.Screen();
				// two hours, less the moments the steps took
				Assert.Matches("upgradeTimerTxt \"(2h 0m|1h 59m)\"", room);
				// The speed-up button offers 3600 seconds for 10 Dilithium.
				Assert.Contains("actionTxt \"Speed up the build by 3600\"", room);
				Assert.Contains("costTxt \"10 Dilithium\"", room);

				Assert.Null(host.Click("prefab(Clone)[Science Lab]/speedUpBtn/button"));
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				host.Wait(1);
				string screen = host.Screen();
				// Dilithium drops by the 10 paid, to 110.
				Assert.Contains("dilithiumTxt \"110\"", screen);
				// An hour taken off about two leaves 59 minutes and some seconds, so only the
				// prefix is matched.
				Assert.Contains("upgradeTimerTxt \"59m", screen);
			}
		}
	}
}
