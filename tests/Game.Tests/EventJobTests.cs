/*
 * Most tests begin in the events hub or, through InScheduledEvent, inside a later event reached by
 * waiting out the earlier ones on the game's clock. They then click through an event's screens and
 * check the rendered screen, the server's stored events, player and character, and the client's
 * account. Several tests wrap their steps in ExceptionsDuring and require a count of zero, so an
 * exception fails them even when every assertion holds. The last test builds a GameEvent from a
 * dictionary and checks its threshold progress and rank brackets without a host.
 */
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
			// The one-second wait runs the game after the click, so the hub is drawn before the
			// caller reads the screen.
			host.Wait(1);
			return host;
		}

		// The shipped events follow one another on the server's clock, three days each: the shuttle event, a skirmish, an
		// expedition, a gather event. The player waits each one before out; the shuttle event's results are claimed, the
		// others (no points) end as the app comes back from the background; then it continues into the event's content.
		static Host InScheduledEvent(int index)
		{
			var host = Started();
			// The index counts the events to pass: 1 ends in the skirmish, 2 in the expedition and
			// 3 in the gather event, as the tests below use it.
			for (int i = 0; i < index; i++)
			{
				// Waits are in seconds: 259300 is three days of 259200 plus 100, so each pass
				// lands just after the running event's end.
				host.Wait(259300);
				if (i == 0)
				{
					Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
					host.Wait(1);
					Assert.Null(host.Click("EventResolutionPanel/claimBtn"));
					host.Wait(3);
				}
				else
				{
					host.Background(1);
				}
			}
			Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
			host.Wait(1);
			// After the last pass the hub shows the wanted event, and continuing enters that
			// event's own screen for the test to work in.
			Assert.Null(host.Click("mainEventScreen/continueEventBtn"));
			host.Wait(1);
			return host;
		}

		[Fact]
		public void TheEventsHubShowsTheEventWithItsModulesAndContinuesIntoItsShuttleMissions()
		{
			using (var host = AtTheEvent())
			{
				string hub = host.Screen();
				Assert.Contains("EventsPanel [panel Fullscreen]", hub);
				Assert.Contains("eventHeaderTxt \"The Trouble with Tribbles\"", hub);
				// The player starts this event at 120 points, the same figure the leaderboard test
				// finds on the player's own row.
				Assert.Contains("currentPointAmount \"120/\"", hub);
				Assert.Contains("SquadronFactionEventModule/noSquadSection/joinButton [button]", hub);
				Assert.Contains("FeaturedCrewEventModule/nameText \"Captain Benjamin Sisko\"", hub);
				Assert.Contains("rewardName \"Basic Training\"", hub);

				Assert.Null(host.Click("mainEventScreen/continueEventBtn"));
				host.Wait(1);

				string screen = host.Screen();
				Assert.Contains("ShuttleBayPanel [panel Fullscreen]", screen);
				Assert.DoesNotContain("EventsPanel [panel", screen);
				// Continuing replaces the hub with the shuttle bay, where the event's mission is
				// listed.
				Assert.Contains("missionName \"Tribble Census\"", screen);
			}
		}

		[Fact]
		public void ASquadronMemberBorrowsTheCrewItsMatesShareForTheEventsShuttle()
		{
			using (var host = AtTheEvent())
			{
				Assert.Null(host.Click("SquadronFactionEventModule/noSquadSection/joinButton"));
				host.Wait(2);
				Assert.Null(host.Click("prefab(Clone)[Squad join]/joinGrp/joinSquadronBtn"));
				Assert.Null(host.Click("confirmBtn"));
				// The fleet hub is closed and the events hub reopened, and only then is the
				// squadron's shared crew checked on the hub's screen.
				Assert.Null(host.Click("FleetHubPanel/closeBtn"));
				Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
				host.Wait(1);
				string hub = host.Screen();
				Assert.Contains("crewName \"Sisko\"", hub);
				Assert.Contains("memberTitleText \"Crew shared by your squadron\"", hub);

				Assert.Null(host.Click("btnClose"));
				Assert.Null(host.Click("locationInfoPanel/shuttleBtn"));
				Assert.Null(host.Click("shuttleItemPrefab(Clone)[Tribble Census]/actionButton"));
				host.Wait(1);
				// The squadron's shared Sisko goes in the first seat and the player's own Picard
				// in the second.
				Assert.Null(host.Click("crewSlots0/btn"));
				Assert.Null(host.Click("selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Sisko]/button"));
				Assert.Null(host.Click("crewSlots1/btn"));
				Assert.Null(host.Click("selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Picard]/button"));
				Assert.Null(host.Click("sendOwnedShuttleBtn/button"));
				host.Wait(1);

				var borrowed = (JsonObject)JsonData.Arr(Game(host).Character, "crew_borrows")[0];
				// The borrow record holds Sisko's id 9001 and the shuttle's active id 3, and the
				// client account lists him at index 1 of the crew it finds on shuttle 3.
				Assert.Equal(9001, JsonData.Long(borrowed, "id"));
				Assert.Equal(3, JsonData.Long(borrowed, "active_id"));
				Assert.Equal(9001, Account.Instance.character.FindCrewOnShuttle(3)[1].id);
			}
		}

		[Fact]
		public void ASquadronLeaderSharesACrewMemberWithItsSquadron()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("btnFleet"));
				Assert.Null(host.Click("createGrp/createSquadronBtn"));
				Assert.Null(host.Type("squadCreateNameInputComp", "Tribble Hunters"));
				Assert.Null(host.Click("createSquadBtn"));
				host.Wait(1);
				Assert.Null(host.Click("FleetHubPanel/closeBtn"));
				Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
				host.Wait(1);

				Assert.Null(host.Click("SquadronFactionEventModule/inSquadSection/changeCrewButton"));
				Assert.Null(host.Click("prefab(Clone)[Worf]/button"));
				host.Wait(1);

				Assert.Contains("crewName \"Worf\"", host.Screen());
				// The character's first share holds id 3, the record of Worf chosen in the picker.
				Assert.Equal(3, JsonData.Long((JsonObject)JsonData.Arr(Game(host).Character, "crew_shares")[0], "id"));
			}
		}

		[Fact]
		public void OnceTheEventEndsItsRankRewardsAreClaimedAndTheNextEventComes()
		{
			// the shipped event ends three days after the start
			using (var host = AtTheEvent())
			{
				// The whole sequence runs inside ExceptionsDuring, and the assertion requires that
				// it counted no exceptions.
				Assert.Equal(0, ExceptionsDuring(() =>
				{
					Assert.Null(host.Click("thresholdProgress/claimBtn"));
					host.Wait(1);
					// Claiming the reached threshold raised money to 26000, and the goal shown
					// moves on to the next threshold of 500.
					Assert.Equal(26000, JsonData.Int(Game(host).Player, "money"));
					Assert.Contains("goalPointAmount \"500\"", host.Screen());

					// Waiting 259300 seconds passes the three-day event's end, and closing and
					// reopening the hub then shows its results panel.
					host.Wait(259300);
					Assert.Null(host.Click("EventsPanel/btnClose"));
					Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
					host.Wait(1);
					string results = host.Screen();
					Assert.Contains("EventResolutionPanel [panel", results);
					// The player never joined a squadron in this test, so the results give that
					// reason.
					Assert.Contains("noSquadReasonTxt \"You were not in a squadron for this event.\"", results);
					Assert.Null(host.Click("EventResolutionPanel/claimBtn"));
					host.Wait(1);

					Assert.True(JsonData.Bool(Game(host).Store.Get("event", 1), "rank_rewards_claimed"));
					// The claimed rank rewards bring dilithium to 160, and the later skirmish
					// claim is checked to leave it there.
					Assert.Equal(160, JsonData.Int(Game(host).Player, "premium_purchasable"));
					Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
					host.Wait(1);
					Assert.Contains("eventHeaderTxt \"Dominion Skirmish\"", host.Screen());

					// the skirmish, never played, ends with the player off its board: no rank rewards
					host.Wait(259300);
					Assert.Null(host.Click("EventsPanel/btnClose"));
					Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
					host.Wait(1);
					Assert.Contains("endRankTxt \"0\"", host.Screen());
					Assert.Null(host.Click("EventResolutionPanel/claimBtn"));
					host.Wait(1);
					Assert.Equal(160, JsonData.Int(Game(host).Player, "premium_purchasable"));
				}));
			}
		}

		[Fact]
		public void TheEventLeaderboardPlacesThePlayerAmongTheOthersWhoCanBeInspected()
		{
			using (var host = AtTheEvent())
			{
				Assert.DoesNotContain("yourRankButton", host.Screen());
				Assert.Null(host.Click("mainEventScreen/leaderboardsBtn"));
				host.Wait(1);

				string board = host.Screen();
				Assert.DoesNotContain("continueEventBtn", board);
				Assert.Contains("playerName \"Captain Sato\"", board);
				Assert.Contains("eventPointsTxt \"120\"", board);
				// own is where the player's points appear in the screen dump: a name found before
				// it is ranked higher, and one found after it lower.
				int own = board.IndexOf("eventPointsTxt \"120\"", StringComparison.Ordinal);
				Assert.True(board.IndexOf("\"Admiral Kell\"", StringComparison.Ordinal) < own);
				Assert.True(own < board.IndexOf("\"Commander Tovan\"", StringComparison.Ordinal));
				// LastIndexOf, searching backward from own, finds the start of the player's own
				// row, so the rank checked, 3, belongs to the player.
				Assert.Contains("rank \"3\"", board.Substring(board.LastIndexOf("prefab(Clone)", own, StringComparison.Ordinal)));

				Assert.Null(host.Click("prefab(Clone)[Captain Sato]/avatarButton"));
				host.Wait(1);
				string inspected = host.Screen();
				Assert.Contains("PlayerInspectorPanel [panel", inspected);
				Assert.Contains("captainName \"Captain Sato\"", inspected);
			}
		}

		[Fact]
		public void ASkirmishRunStartsForIntelAndItsFirstBattleWonGivesItsLoot()
		{
			using (var host = InScheduledEvent(1))
			{
				Assert.Equal(0, ExceptionsDuring(() =>
				{
					Assert.Contains("headerTxt \"Dominion Skirmish\"", host.Screen());
					Assert.Null(host.Click("SkirmishEventDashboard/_shipSelectButton"));
					host.Wait(1);
					Assert.Null(host.Click("prefab(Clone)[U.S.S. Enterprise-D]/actionBtn"));
					host.Wait(1);
					Assert.Null(host.Click("skirmishStartBtn/button"));
					host.Wait(1);
					Assert.Contains("_battleNumber \"1/2\"", host.Screen());
					// "#1" picks the first action slot, Picard is seated there from the crew list,
					// and the list is closed before engaging.
					Assert.Null(host.Click("_battleStationsDisplay/_actionSlotPrefab(Clone)#1/button"));
					Assert.Null(host.Click("_selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Picard]/button"));
					Assert.Null(host.Click("_selectCrewPanel/closeBtn"));
					Assert.Null(host.Click("engageBtn/button"));
					Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
					// Forty seconds of game time let the battle play out to its win screen.
					host.Wait(40);

					Assert.Contains("_headerText \"Skirmish battle win\"", host.Screen());
					Assert.Null(host.Click("EventRewardsPanel/_chooseRewardButton"));
					host.Wait(2);
					var game = Game(host);
					// The battle won gives 100 victory points and money of 26500, and intel is
					// then 2.
					Assert.Equal(100, JsonData.Long(game.Store.Get("event", 2), "victory_points"));
					Assert.Equal(26500, JsonData.Int(game.Player, "money"));
					Assert.Contains("intelTxt \"2\"", host.Screen());
					// The reroll is paid in dilithium, which ends at 150, and it shows a different
					// reward.
					Assert.Null(host.Click("EventRewardsPanel/_rerollButton/button"));
					host.Wait(1);
					Assert.Contains("rewardName \"Isolinear Chip\"", host.Screen());
					Assert.Equal(150, JsonData.Int(Game(host).Player, "premium_purchasable"));
					Assert.Null(host.Click("EventRewardsPanel/closeBtn"));
					host.Wait(1);
					Assert.Contains("_battleNumber \"2/2\"", host.Screen());

					// given up, the run keeps its difficulty for the next; the cheat gives intel above its max
					Assert.Null(host.Click("resetSkirmishBtn"));
					Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
					host.Wait(1);
					Assert.Contains("difficultySettingTxt \"Skirmish normal\"", host.Screen());
					// INTEL 5 on top of the 2 intel held gives the 7 that SKIRMISH details
					// reports.
					host.Command("INTEL 5");
					Assert.Contains("Current Intel: 7", host.Command("SKIRMISH details"));
				}));
			}
		}

		[Fact]
		public void AnExpeditionsAttemptPlaysItsMissionForStarsAndVictoryPoints()
		{
			using (var host = InScheduledEvent(2))
			{
				string panel = host.Screen();
				Assert.Contains("narratorName \"Benjamin Sisko\"", panel);
				// An attempt costs one event ticket, as the panel states before engaging.
				Assert.Contains("costTxt \"1 Event tickets\"", panel);
				Assert.Null(host.Click("engageBtn/button"));
				host.Wait(2);
				Assert.Contains("disputeTxt \"Into the Gamma Quadrant\"", host.Screen());
				// Only minutes and the first seconds digit are matched: if the attempt lasts an
				// hour, 59m 58s would remain after the two-second wait.
				Assert.Contains("expeditionTimer/timerText \"59m 5", host.Screen());
				Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
				Assert.Null(host.Click("QuestPopup/actionBtn"));
				host.Wait(10);
				Assert.Null(host.Click("startButton/button"));
				host.Wait(2);
				Assert.Null(host.Click("crewCardTemplate(Clone)#1/button"));
				Assert.Null(host.Click("conflictButtonTemplate(Clone)#1/button"));
				host.Wait(10);
				Assert.Null(host.Click("challengeResult/btn"));
				host.Wait(5);

				Assert.Contains("successTxt \"Success\"", host.Screen());
				var game = Game(host);
				var expedition = game.Store.Get("event", 3);
				// The mission won gives the expedition one star and 80 victory points.
				Assert.Equal(1, JsonData.Int(JsonData.Obj(expedition, "content"), "total_stars"));
				Assert.Equal(80, JsonData.Long(expedition, "victory_points"));
				// the tickets were back up to ten at their reset, a day after the start
				Assert.Equal(9, JsonData.Int(JsonData.Obj(game.Character, "event_tickets"), "current"));

				// the first phase ends halfway; the app back from the background shows the second open
				host.Wait(200000);
				// The 200000 seconds waited just before pass the first phase's end at half of
				// three days, 129600 seconds, but stay short of the event's end.
				host.Background(1);
				Assert.Null(host.Click("HUD/eventsBtn/eventBtn"));
				host.Wait(1);
				string hub = host.Screen();
				Assert.Contains("timerTitleTxt \"Phase 2 of 2 ends in\"", hub);
				Assert.Contains("starsText \"1/3\"", hub);
				Assert.DoesNotContain("futurePhasePrefab", hub);

				// its attempt plays the quest the second phase brings; ending it costs nothing
				Assert.Null(host.Click("mainEventScreen/continueEventBtn"));
				host.Wait(1);
				Assert.Null(host.Click("engageBtn/button"));
				host.Wait(1);
				Assert.Null(host.Click("questItemPrefab(Clone)#2/btn"));
				host.Wait(1);
				Assert.Contains("questName \"The Dominion Outpost\"", host.Screen());
				Assert.Null(host.Click("QuestPopup/closeBtn"));
				// Dilithium is read before cancelling, so the equality afterwards shows that the
				// cancel cost nothing.
				int dilithium = JsonData.Int(game.Player, "premium_purchasable");
				Assert.Null(host.Click("btnCancelAttempt"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(1);
				Assert.Contains("ExpeditionPanel", host.Screen());
				Assert.Equal(dilithium, JsonData.Int(game.Player, "premium_purchasable"));
			}
		}

		[Fact]
		public void AGatherEventsAdventureUsesUpItsItemsForItsRewards()
		{
			using (var host = InScheduledEvent(3))
			{
				Assert.Null(host.Click("gatherFactionItems0/openQuestListButton"));
				host.Wait(1);
				Assert.Contains("questTitleText \"Tribble Roundup\"", host.Screen());

				Assert.Null(host.Click("prefab(Clone)[Tribble Roundup]/completeButton"));
				host.Wait(1);

				// the pool's list shows instead of the choice of goals, which shows the goal's points again
				string screen = host.Screen();
				Assert.Contains("currentPointAmount \"50/\"", screen);
				Assert.DoesNotContain("\"Tribble Roundup\"", screen);
				Assert.DoesNotContain("factionVPText", screen);
				var game = Game(host);
				// The item of archetype 301 is down to 12 once the adventure has used its share.
				Assert.Equal(12, JsonData.Int(game.Store.Find("item", i => JsonData.Long(i, "archetype_id") == 301), "quantity"));
				Assert.Null(host.Click("GatherQuestPanel/backBtn"));
				host.Wait(1);
				// Going back once shows the goal's points again, now 50.
				Assert.Contains("factionVPText \"50\"", host.Screen());

				// the hub's community goals: the goal's points towards its next reward
				Assert.Null(host.Click("GatherQuestPanel/backBtn"));
				host.Wait(1);
				string hub = host.Screen();
				// The community goal stands at 50 of the 100 points needed for its next reward.
				Assert.Contains("currentVPAmount/text \"50\"", hub);
				Assert.Contains("totalVPAmount \"/100\"", hub);

				// the pool's other adventure takes the goal past its first reward's points: that reward is given
				Assert.Null(host.Click("mainEventScreen/continueEventBtn"));
				host.Wait(1);
				Assert.Null(host.Click("gatherFactionItems0/openQuestListButton"));
				host.Wait(1);
				Assert.Null(host.Click("prefab(Clone)[Quadrotriticale Run]/completeButton"));
				host.Wait(1);
				// Money reaches 28400 once the second adventure pushes the goal past 100 points
				// and the first reward is given.
				Assert.Contains("creditsTxt \"28400\"", host.Screen());
			}
		}

		[Fact]
		public void AnEventsThresholdProgressRunsFromTheLastThresholdReachedToTheNext()
		{
			// The event is filled straight from a dictionary of the server's field names, so no
			// host or screen is needed.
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

			// The progress is (200 - 100) / (500 - 100) = 0.25: the points past the last threshold
			// divided by the gap to the next one.
			Assert.Equal(0.25f, gameEvent.NormalizedThresholdProgress);
			// The interesting index is 1, the 500-point reward, because 100 is already claimed and
			// 500 is the next threshold.
			Assert.Equal(1, gameEvent.CreateThresholdRewardSource().FindInterestingIndex());

			// The second bracket starts at rank 2 with last set to -1, and rank 250 falling in it
			// shows that -1 leaves the bracket open to every rank below.
			var brackets = new[] { new GameEvent.RankBracket { first = 1, last = 1 }, new GameEvent.RankBracket { first = 2, last = -1, rewards = new[] { new Reward { quantity = 3 } } } };
			// Rank 0 lies in no bracket, so no rewards come back.
			Assert.Null(brackets.RewardsForRank(0));
			Assert.Equal(3, brackets.RewardsForRank(250)[0].quantity);
			// Rank 1 gets the first bracket's own rewards array, the same instance and not a copy.
			Assert.Same(brackets[0].rewards, brackets.RewardsForRank(1));
		}
	}
}
