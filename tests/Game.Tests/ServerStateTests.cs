/*
 * Sends server messages through NetMsg and checks how they land in Account and the objects below
 * it. It then checks the rules that screens read from that state: list merging and deletion,
 * money-change events, shuttle notices and completion requests, shuttle slot skill sums, starbase
 * room states and season tiers. The constructor resets NetMsg, Account and ConfigFromServer, so
 * each test starts with no cached instances. Later updates must repeat player id 1 and character
 * id 2 from SignedIn to reach the same objects.
 */
using System.Collections.Generic;
using System.Text;
using Assets.AlvaTra.Scripts.ServerState.Starbase;
using Game.Season;
using GameSeason = Game.Season.Season;
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The server's state as NetMsg merges it into the game's root objects, and the rules the screens read from it.
	public class ServerStateTests : EngineTest
	{
		public ServerStateTests()
		{
			NetMsg.Reset();
			Account.FullReset();
			ConfigFromServer.Reset();
		}

		static IDictionary<string, object> Json(string json)
		{
			return (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json));
		}

		static void Receive(string json)
		{
			NetMsg.ProcessResponse(Json(json), new NetMsg.Response(null));
		}

		/// <summary>
		/// Builds the sign-in update by joining strings. The character and player extras must each
		/// start with a comma, because they are appended after fields that are already there.
		/// </summary>
		static void SignedIn(string character = "", string player = "")
		{
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1" + player + ", \"character\": {\"id\": 2, \"factions\": []" + character + "}}}");
		}

		/// <summary>
		/// Points Config at the local server and saves a token before signing in, so requests that
		/// later updates trigger go to that server.
		/// </summary>
		static void SignedIn(LocalServer server, string character = "")
		{
			Config.SetString("server", server.host);
			var token = new AccessToken();
			JsonSerializable.Deserialize(token, new Dictionary<string, object> { { "access_token", "tok" } });
			AccessToken.SaveInstance(token);
			SignedIn(character);
		}

		[Fact]
		public void UpdatesMergeListsByIdReplaceReplacesThemAndDeleteRemovesTheChildMostEntry()
		{
			SignedIn();
			// Nested shuttles are registered under their own ids and linked back to their
			// adventure.
			Receive("{\"action\": \"update\", \"shuttle_adventure\": {\"id\": 2, \"name\": \"Gamma\", \"shuttles\": [{\"id\": 5, \"name\": \"Hunt\"}]}}");
			var adventure = NetMsg.GetInstanceById<ShuttleAdventure>(2);
			Shuttle hunt = NetMsg.GetInstanceById<Shuttle>(5);
			Assert.Same(hunt, adventure.shuttles[0]);
			Assert.Same(adventure, hunt.shuttleAdventure);

			// The update merges the list by id. Shuttle 6 is added, and shuttle 5 stays the same
			// object in first place, keeping its name and gaining a description.
			Receive("{\"action\": \"update\", \"shuttle_adventure\": {\"id\": 2, \"shuttles\": [{\"id\": 6, \"name\": \"Rescue\"}, {\"id\": 5, \"description\": \"far\"}]}}");
			Assert.Equal("Gamma", adventure.name);
			Assert.Equal(2, adventure.shuttles.Count);
			Assert.Same(hunt, adventure.shuttles[0]);
			Assert.Equal("Hunt", hunt.name);
			Assert.Equal("far", hunt.description);

			// A delete that names children removes only the innermost entries listed, here shuttle
			// 6, and keeps the adventure.
			Receive("{\"action\": \"delete\", \"shuttle_adventure\": {\"id\": 2, \"shuttles\": [{\"id\": 6}]}}");
			Assert.Same(hunt, Assert.Single(adventure.shuttles));
			Assert.Null(NetMsg.GetInstanceById<Shuttle>(6));
			Assert.Same(adventure, NetMsg.GetInstanceById<ShuttleAdventure>(2));

			// Replace drops the old list and keeps only the shuttles sent.
			Receive("{\"action\": \"replace\", \"shuttle_adventure\": {\"id\": 2, \"shuttles\": [{\"id\": 7, \"name\": \"Escort\"}]}}");
			Assert.Equal("Escort", Assert.Single(adventure.shuttles).name);

			Receive("{\"action\": \"delete\", \"shuttle\": {\"id\": 5}}");
			Assert.Null(NetMsg.GetInstanceById<Shuttle>(5));
			Receive("{\"action\": \"delete\", \"shuttle_adventure\": {\"id\": 2}}");
			Assert.Null(NetMsg.GetInstanceById<ShuttleAdventure>(2));
		}

		[Fact]
		public void TheAccountTellsOfMoneyWhenTheServerSendsACurrency()
		{
			int told = 0;
			// told counts OnMoneyChange events. The sign-in with two currencies raises it once,
			// vip_points does not raise it, and each later update carrying a currency raises it
			// even when the value is unchanged.
			Account.Instance.OnMoneyChange += () => told++;

			SignedIn(player: ", \"money\": 100, \"premium_purchasable\": 5");
			Assert.Equal(1, told);
			Assert.Same(Account.Instance, NetMsg.GetInstanceById<Account>(1));

			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"vip_points\": 40}}");
			Assert.Equal(1, told);
			// a value sent again is read again, the same or not
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"money\": 100}}");
			Assert.Equal(2, told);
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"shuttle_rental_tokens\": 1}}");
			Assert.Equal(3, told);
		}

		static void ShuttleConfig()
		{
			// Enables the in-game notification whose message the popup must show in the shuttle
			// tests below.
			Receive("{\"action\": \"update\", \"config\": {\"id\": 1, \"platform\": {\"notification_defs\": [" +
				"{\"symbol\": \"shuttle_adventure_2\", \"type\": \"ingame\", \"message\": \"Your shuttle is back\", \"enabled\": true}]}}}");
		}

		// the popup that shows an in-game notification
		static TextMeshProUGUI NotificationPopup()
		{
			// Builds the popup and sets its fields by hand. It returns the title label, whose text
			// shows which notice is displayed.
			var popup = new GameObject("NotificationPopupPanel").AddComponent<NotificationPopupPanel>();
			popup.titleTxt = new GameObject("title").AddComponent<TextMeshProUGUI>();
			popup.icon = new GameObject("icon").AddComponent<WebSprite>();
			popup.button = new GameObject("button").AddComponent<Button>();
			popup.canvas = popup.gameObject.AddComponent<CanvasGroup>();
			return popup.titleTxt;
		}

		[Fact]
		public void AShuttleOnItsWaySchedulesItsReturnNoticeOnceItsAdventureIsKnownMovesItWithItsExpiryAndDropsItWhenDone()
		{
			SignedIn();
			ShuttleConfig();
			var title = NotificationPopup();

			// Two shuttles are in process: shuttle 5 is due in 30 s and shuttle 6 in 40 s.
			Receive("{\"action\": \"update\", \"shuttle_adventure\": {\"id\": 2, \"shuttles\": [{\"id\": 5, \"state\": 1, \"expires_in\": 30}, {\"id\": 6, \"state\": 1, \"expires_in\": 40}]}}");
			Assert.Equal(Shuttle.State.InProcess, NetMsg.GetInstanceById<Shuttle>(5).state);
			EngineLoop.Run(10f);
			// At 10 s, shuttle 5's expiry moves to 60 s from now, 70 s in all. Shuttle 6 leaves
			// state 1, so its notice is dropped.
			Receive("{\"action\": \"update\", \"shuttle\": {\"id\": 5, \"expires_in\": 60}}");
			Receive("{\"action\": \"update\", \"shuttle\": {\"id\": 6, \"state\": 2}}");

			// the popup shows a notice for a few seconds: look just after each time a notice was first due
			EngineLoop.Run(22f);
			Assert.True(string.IsNullOrEmpty(title.text));
			EngineLoop.Run(10f);
			Assert.True(string.IsNullOrEmpty(title.text));
			EngineLoop.Run(29f);
			Assert.Equal("Your shuttle is back", title.text);
		}

		[Fact]
		public void AShuttleAsksTheServerToCompleteOnlyOnceItIsBackAndOnlyOnce()
		{
			// Every request gets the same reply: shuttle 6 moves to state 2, and an ephemeral
			// shuttle_results carries the outcome to the callback.
			using (var server = new LocalServer(r => LocalServer.Answer(200, "[{\"action\": \"update\", \"shuttle\": {\"id\": 6, \"state\": 2}}," +
				" {\"action\": \"ephemeral\", \"shuttle_results\": {\"success\": true, \"message\": \"Well done\"}}]")))
			{
				SignedIn(server);
				ShuttleConfig();
				Receive("{\"action\": \"update\", \"shuttle_adventure\": {\"id\": 2, \"token_archetype_id\": 9, \"shuttles\": [{\"id\": 5, \"state\": 0}, {\"id\": 6, \"state\": 1, \"expires_in\": 60}]}}");
				var revealed = NetMsg.GetInstanceById<Shuttle>(5);
				var away = NetMsg.GetInstanceById<Shuttle>(6);
				var results = new List<Shuttle.CompleteResponse>();

				// Shuttle 5 is in state 0 and shuttle 6 is away for 60 s more, so neither Complete
				// call reaches the server.
				revealed.Complete(results.Add);
				away.Complete(results.Add);
				EngineLoop.RunUntilIdle(5f);
				Assert.Empty(server.Received("shuttle/complete"));

				EngineLoop.Run(61f);
				// After 61 s shuttle 6 is back. The two Complete calls still send a single request
				// with shuttle_id 6, and the callback runs once.
				away.Complete(results.Add);
				away.Complete(results.Add);
				EngineLoop.RunUntilIdle(5f);
				var request = Assert.Single(server.Received("shuttle/complete"));
				Assert.Equal("6", request.args["shuttle_id"]);
				Assert.Equal("Well done", Assert.Single(results).shuttle_results.message);
				Assert.True(results[0].shuttle_results.success);
				Assert.Equal(Shuttle.State.Completed, away.state);
			}
		}

		[Fact]
		public void AShuttleSlotTakesReadyCrewAndCountsTheBestSkillOfEachSetInFullAndTheRestAtTheSecondaryShare()
		{
			SignedIn();
			Receive("{\"action\": \"update\", \"config\": {\"id\": 1, \"shuttle_adventures\": {\"secondary_skill_percentage\": 0.25}}}");
			// The slot needs level 10 and the diplomat trait. Its two skill sets are command or
			// diplomacy, and engineering alone.
			Receive("{\"action\": \"update\", \"shuttle\": {\"id\": 5, \"slots\": [{\"level\": 10, \"required_trait\": \"diplomat\", \"trait_bonuses\": {\"diplomat\": 25}," +
				" \"skills\": [\"command_skill,diplomacy_skill\", \"engineering_skill\"]}]}}");
			Shuttle.Slot slot = NetMsg.GetInstanceById<Shuttle>(5).slots[0];

			var crew = new UnownedCrew();
			JsonSerializable.Deserialize(crew, Json("{\"id\": 3, \"symbol\": \"troi_crew\", \"level\": 10, \"traits\": [\"diplomat\"], \"skills\": {" +
				"\"command_skill\": {\"core\": 100, \"range_min\": 20, \"range_max\": 40}, \"diplomacy_skill\": {\"core\": 60, \"range_min\": 0, \"range_max\": 10}," +
				" \"engineering_skill\": {\"core\": 140, \"range_min\": 0, \"range_max\": 0}}}"));
			Assert.True(slot.ValidateCrew(crew));
			// 130 + 65 * 0.25 beats 140, and the diplomat adds 25
			Assert.Equal(171.25f, slot.CalcSkillValue(crew, null));

			// Each partial update makes ValidateCrew fail for one reason: level 9 is below 10,
			// then a non-zero active_status, then a missing required trait.
			JsonSerializable.Deserialize(crew, Json("{\"level\": 9}"));
			Assert.False(slot.ValidateCrew(crew));
			JsonSerializable.Deserialize(crew, Json("{\"level\": 10, \"active_status\": 1}"));
			Assert.False(slot.ValidateCrew(crew));
			JsonSerializable.Deserialize(crew, Json("{\"active_status\": 0, \"traits\": [\"cunning\"]}"));
			Assert.False(slot.ValidateCrew(crew));
			// Without the diplomat trait the 25 bonus is gone: 171.25 − 25 = 146.25. The skill sum
			// is computed even though ValidateCrew fails.
			Assert.Equal(146.25f, slot.CalcSkillValue(crew, null));
		}

		/// <summary>
		/// Builds a room with three upgrades. The middle one, named next, costs tritanium with the
		/// given points and duranium with 4 of its 4; the first and last have no cost.
		/// </summary>
		static string Room(int id, string symbol, int level, int maxLevel, int points, bool locked = false, bool recommended = false)
		{
			return "{\"id\": " + id + ", \"symbol\": \"" + symbol + "\", \"level\": " + level + ", \"max_level\": " + maxLevel + ", \"locked\": " + (locked ? "true" : "false") +
				", \"recommended\": " + (recommended ? "true" : "false") + ", \"upgrades\": [{\"name\": \"built\"}, {\"name\": \"next\", \"cost\": [" +
				"{\"item_symbol\": \"tritanium\", \"quantity\": 10, \"points\": " + points + "}, {\"item_symbol\": \"duranium\", \"quantity\": 4, \"points\": 4}]}, {\"name\": \"last\"}]}";
		}

		[Fact]
		public void TheStarbaseRoomsStateFollowsItsLevelsItsDonationsAndThePlayersFleetRank()
		{
			// Rooms: bridge 0/2 with 10 points, sickbay 0/2 with 3, armory already at 2/2, shields
			// locked, reclamator listed in the starbase's reclamator_rooms, and lab recommended
			// with 0 points. Donations remaining: 5 − 2 = 3.
			SignedIn(", \"starbase\": [{\"id\": 1, \"donation_limit\": 5, \"donations_today\": 2, \"reclamator_rooms\": [\"reclamator\"]}], \"starbase_rooms\": [" +
				Room(11, "bridge", 0, 2, 10) + ", " + Room(12, "sickbay", 0, 2, 3) + ", " + Room(13, "armory", 2, 2, 10) + ", " +
				Room(14, "shields", 0, 2, 10, locked: true) + ", " + Room(15, "reclamator", 0, 2, 10) + ", " + Room(16, "lab", 0, 2, 0, recommended: true) + "]",
				", \"fleet\": {\"id\": 40, \"rank\": \"MEMBER\"}");
			Starbase starbase = Account.Instance.character.Starbase;
			Assert.Equal(3, starbase.DonationsRemaining);
			var rooms = starbase.Rooms;
			Assert.Equal(6, rooms.Count);

			// Points matching every quantity (10 of 10, 4 of 4) make a room ready to upgrade, and
			// a member may upgrade the bridge. Sickbay at 3 of 10 is still donating, and armory at
			// level equal to max_level is MaxLevel. The locked room counts as upgrading, and a
			// reclamator room needs an officer.
			Assert.Equal(RoomState.ReadyForUpgradeMember, rooms[0].State);
			Assert.Equal(RoomState.Donating, rooms[1].State);
			Assert.Equal(RoomState.MaxLevel, rooms[2].State);
			Assert.Equal(RoomState.Upgrading, rooms[3].State);
			Assert.Equal(RoomState.ReadyForUpgradeOfficer, rooms[4].State);
			Assert.Equal("next", rooms[0].NextUpgrade.Name);
			// At max level NextUpgrade is still an object, but its Name is null.
			Assert.Null(rooms[2].NextUpgrade.Name);

			// the starbase screen lists the room being upgraded first, then the one the fleet recommends, and a finished room last
			var byPriority = new List<StarbaseRoomData>(rooms);
			// Sorting by Priority, highest first, puts shields first, lab second and armory last.
			byPriority.Sort((a, b) => b.Priority.CompareTo(a.Priority));
			Assert.Equal("shields", byPriority[0].Symbol);
			Assert.Equal("lab", byPriority[1].Symbol);
			Assert.Equal("armory", byPriority[5].Symbol);

			// The player becomes an officer, and sickbay's middle upgrade arrives with full
			// points. Sickbay stays the same object, and both it and the bridge become
			// ReadyForUpgradeOfficer.
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"fleet\": {\"rank\": \"OFFICER\"}, \"character\": {\"id\": 2, \"starbase_rooms\": [{\"id\": 12, \"upgrades\": [{}, {\"cost\": [" +
				"{\"item_symbol\": \"tritanium\", \"quantity\": 10, \"points\": 10}, {\"item_symbol\": \"duranium\", \"quantity\": 4, \"points\": 4}]}, {}]}]}}}");
			Assert.Same(rooms[1], Account.Instance.character.Starbase.Rooms[1]);
			Assert.Equal(RoomState.ReadyForUpgradeOfficer, rooms[0].State);
			Assert.Equal(RoomState.ReadyForUpgradeOfficer, rooms[1].State);
		}

		/// <summary>
		/// startIn and endIn are seconds from now, written as start_at and end_at. Tiers sit at
		/// 100, 250 and 500 points, and only the first two have premium rewards.
		/// </summary>
		static string SeasonJson(int id, float startIn, float endIn, int points, int redeemed, int redeemedPremium = 0)
		{
			return "{\"id\": " + id + ", \"start_at\": " + startIn + ", \"end_at\": " + endIn + ", \"points\": " + points + ", \"redeemed_points\": " + redeemed +
				", \"redeemed_premium\": " + redeemedPremium + ", \"premium_tier_entitlement_symbol\": \"season_pass\", \"tiers\": [" +
				"{\"points\": 100, \"rewards\": [{\"id\": 1}], \"premium_rewards\": [{\"id\": 2}]}," +
				" {\"points\": 250, \"rewards\": [{\"id\": 3}], \"premium_rewards\": [{\"id\": 4}]}," +
				" {\"points\": 500, \"rewards\": [{\"id\": 5}]}]}";
		}

		[Fact]
		public void SeasonTiersAreReachedAndClaimedFromThePointsAndShowTheProgressTowardTheNext()
		{
			SignedIn(", \"seasons\": [" + SeasonJson(7, -10, 1000, 300, 100) + "]");
			GameSeason season = Account.Instance.character.seasonManager.CurrentSeason();
			Assert.Equal(7, season.id);

			// Trace with 300 points and 100 redeemed: the 100 and 250 tiers are met. The 100 tier
			// is claimed, so the 250 tier is unclaimed and actionable. The 500 tier is next, with
			// a goal of 500 − 250 = 250 points, of which 50 are earned: 50 / 250 = 0.2. Overall
			// progress is 300 / 500 = 0.6.
			Assert.Equal(2, season.NumTierThresholdsMet);
			Assert.Equal(1, season.NumUnclaimedTierRewards);
			Assert.Same(season.tiers[1], season.ActionableThreshold());
			Tier next = season.ActiveThreshold();
			Assert.Same(season.tiers[2], next);
			Assert.Equal(250, next.GoalProgressPoints);
			Assert.Equal(50, next.CurrentProgressPoints(season.points));
			Assert.Equal(0.2f, next.CurrentProgressPercent(season.points), 3);
			Assert.Equal(0.6f, season.GetThresholdProgress(), 3);

			// a premium pass counts the premium rewards up to the tiers reached
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"entitlements\": {\"claimed\": [{\"symbol\": \"season_pass\"}]}}}");
			// Premium redeemed is 0, so the two premium rewards of the met tiers join the
			// unclaimed free 250 tier: 1 + 2 = 3.
			Assert.Equal(3, season.NumUnclaimedTierRewards);

			// At 520 points with both tracks redeemed to 250, all three tiers are met. Only the
			// free 500 tier is unclaimed, and the last tier stays active at full progress.
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"character\": {\"id\": 2, \"seasons\": [{\"id\": 7, \"points\": 520, \"redeemed_points\": 250, \"redeemed_premium\": 250}]}}}");
			Assert.Same(season, Account.Instance.character.seasonManager.CurrentSeason());
			Assert.Equal(3, season.NumTierThresholdsMet);
			Assert.Equal(1, season.NumUnclaimedTierRewards);
			Assert.Same(season.tiers[2], season.ActiveThreshold());
			Assert.Equal(1f, season.tiers[2].CurrentProgressPercent(season.points));
		}

		[Fact]
		public void WhenTheSeasonEndsTheGameAsksTheServerForTheNextOne()
		{
			// Every request is answered with season 8, which has already started.
			using (var server = new LocalServer(r => LocalServer.Answer(200,
				"{\"action\": \"update\", \"player\": {\"id\": 1, \"character\": {\"id\": 2, \"seasons\": [" + SeasonJson(8, -1, 1000, 0, 0) + "]}}}")))
			{
				SignedIn(server, ", \"seasons\": [" + SeasonJson(7, -10, 20, 300, 100) + "]");
				var seasons = Account.Instance.character.seasonManager;
				Assert.Equal(7, seasons.CurrentSeason().id);

				// At 21 s season 7, which ended at 20 s, is over, and there is no current season,
				// but the refresh has not been sent yet. Two more seconds send a GET to
				// season/refresh, and season 8 becomes current, kept alongside season 7.
				EngineLoop.Run(21f);
				Assert.Null(seasons.CurrentSeason());
				Assert.Empty(server.Received("season/refresh"));

				EngineLoop.Run(2f);
				EngineLoop.RunUntilIdle(5f);
				Assert.Equal("GET", Assert.Single(server.Received("season/refresh")).method);
				Assert.Equal(8, seasons.CurrentSeason().id);
				Assert.Equal(2, seasons.seasons.Count);
			}
		}
	}
}
