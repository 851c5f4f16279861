using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Events (area 16), as a user follows them from the HUD's event button through the Player against the server
	// stand-in; then the rules they rest on.
	public class EventJobTests : JobTest
	{
		// Started against the server's data files, or a changed copy of them, in the events hub.
		static Host AtTheEvent(ServerDataCopy data = null)
		{
			var host = Started(data);
			Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
			host.Wait(1);
			return host;
		}

		[Fact]
		public void TheEventsHubShowsTheEventAndContinuesIntoItsShuttleMissions()
		{
			using (var host = AtTheEvent())
			{
				string hub = host.Screen();
				Assert.Contains("EventsPanel [panel Fullscreen]", hub);
				Assert.Contains("eventHeaderTxt \"The Trouble with Tribbles\"", hub);
				Assert.Contains("currentPointAmount \"120/\"", hub);

				Assert.Null(host.Click("EventsPanel/continueEventBtn"));
				host.Wait(1);

				string screen = host.Screen();
				Assert.Contains("ShuttleBayPanel [panel Fullscreen]", screen);
				Assert.DoesNotContain("EventsPanel [panel", screen);
			}
		}

		[Fact]
		public void ThresholdRewardsAreClaimedAndOnceTheEventEndsItsRankRewards()
		{
			// the event ends a minute after the start
			using (var data = new ServerDataCopy())
			{
				data.Change("events.json", root => ServerDataCopy.Record(root, "event", 1)["seconds_to_end"] = JsonData.Object("$in", 60));
				using (var host = AtTheEvent(data))
				{
					Assert.Null(host.Click("thresholdProgress/claimBtn"));
					host.Wait(1);
					Assert.Equal(26000, JsonData.Int(Game(host).Player, "money"));
					Assert.Contains("goalPointAmount \"500\"", host.Screen());

					host.Wait(61);
					Assert.Null(host.Click("EventsPanel/btnClose"));
					Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
					host.Wait(1);
					string results = host.Screen();
					Assert.Contains("EventResolutionPanel [panel", results);
					Assert.Contains("noSquadReasonTxt \"You were not in a squadron for this event.\"", results);
					Assert.Null(host.Click("EventResolutionPanel/claimBtn"));
					host.Wait(1);

					Assert.True(JsonData.Bool(Game(host).Store.Get("event", 1), "rank_rewards_claimed"));
					Assert.Equal(160, JsonData.Int(Game(host).Player, "premium_purchasable"));
				}
			}
		}

		[Fact]
		public void TheEventLeaderboardPlacesThePlayerAmongTheOthers()
		{
			using (var host = AtTheEvent())
			{
				Assert.Null(host.Click("EventsPanel/leaderboardsBtn"));
				host.Wait(1);

				string board = host.Screen();
				Assert.Contains("playerName \"Commander Shelby\"", board);
				Assert.Contains("eventPointsTxt \"120\"", board);
				int own = board.IndexOf("eventPointsTxt \"120\"", StringComparison.Ordinal);
				Assert.True(board.IndexOf("\"Lieutenant Barclay\"", StringComparison.Ordinal) < own);
				Assert.True(own < board.IndexOf("\"Ensign Ro\"", StringComparison.Ordinal));
				Assert.Contains("rank \"3\"", board.Substring(board.LastIndexOf("prefab(Clone)", own, StringComparison.Ordinal)));
			}
		}

		// The event as a gather event: one pool for the Federation's goal, whose adventures ask for items.
		static void AsGatherEvent(JsonObject root)
		{
			var gameEvent = ServerDataCopy.Record(root, "event", 1);
			gameEvent["content"] = JsonData.Parse(@"{""content_type"": ""gather"", ""refresh_cost"": {""currency"": 3, ""amount"": 10},
				""gather_pools"": [{""id"": 1, ""goal_index"": 0, ""golden_octopus_rewards"": [],
					""rewards"": [{""type"": 11, ""symbol"": ""event_vp"", ""name"": ""Victory Points"", ""quantity"": 50}, {""type"": 3, ""symbol"": ""nonpremium"", ""name"": ""Credits"", ""quantity"": 200}],
					""adventures"": [
						{""id"": 11, ""name"": ""Tribble Roundup"", ""description"": ""Gather chips for the traps."", ""demands"": [{""archetype_id"": 301, ""count"": 2}]},
						{""id"": 12, ""name"": ""Quadrotriticale Run"", ""description"": ""Scan the grain."", ""demands"": [{""archetype_id"": 201, ""count"": 1}]}]}]}");
			var phase = (JsonObject)((JsonArray)gameEvent["phases"])[0];
			phase["goals"] = JsonData.Parse(@"[{""faction_id"": 1, ""flavor"": ""Round up the tribbles."", ""victory_points"": 0, ""rewards"": []}]");
		}

		[Fact]
		public void AGatherEventsAdventureUsesUpItsItemsForItsRewards()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("events.json", AsGatherEvent);
				using (var host = AtTheEvent(data))
				{
					Assert.Null(host.Click("EventsPanel/continueEventBtn"));
					host.Wait(1);
					Assert.Null(host.Click("gatherFactionItems0/openQuestListButton"));
					host.Wait(1);
					Assert.Contains("questTitleText \"Tribble Roundup\"", host.Screen());

					Assert.Null(host.Click("prefab(Clone)[Tribble Roundup]/completeButton"));
					host.Wait(1);

					string screen = host.Screen();
					Assert.Contains("currentPointAmount \"170/\"", screen);
					Assert.DoesNotContain("\"Tribble Roundup\"", screen);
					var game = Game(host);
					Assert.Equal(25200, JsonData.Int(game.Player, "money"));
					Assert.Equal(12, JsonData.Int(game.Store.Find("item", i => JsonData.Long(i, "archetype_id") == 301), "quantity"));
				}
			}
		}

		[Fact]
		public void AnEventsThresholdProgressRunsFromTheLastThresholdReachedToTheNext()
		{
			var gameEvent = new GameEvent();
			JsonSerializable.Deserialize(gameEvent, new Dictionary<string, object>
			{
				{ "id", 9L },
				{ "victory_points", 200L },
				{ "last_threshold_points", 100L },
				{ "next_threshold_points", 500L },
				{ "claimed_threshold_reward_points", 100L },
				{ "threshold_rewards", new List<object>
					{
						new Dictionary<string, object> { { "points", 100L } },
						new Dictionary<string, object> { { "points", 500L } },
						new Dictionary<string, object> { { "points", 900L } }
					}
				}
			});

			Assert.Equal(0.25f, gameEvent.NormalizedThresholdProgress);
			Assert.Equal(1, gameEvent.CreateThresholdRewardSource().FindInterestingIndex());

			var brackets = new[] { new GameEvent.RankBracket { first = 1, last = 1 }, new GameEvent.RankBracket { first = 2, last = -1, rewards = new[] { new Reward { quantity = 3 } } } };
			Assert.Null(brackets.RewardsForRank(0));
			Assert.Equal(3, brackets.RewardsForRank(250)[0].quantity);
			Assert.Same(brackets[0].rewards, brackets.RewardsForRank(1));
		}
	}
}
