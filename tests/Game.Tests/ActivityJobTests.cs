using System;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Daily activities, daily login rewards and seasons (area 19), as a user does them through the Player against the
	// server stand-in; then the rules they rest on.
	public class ActivityJobTests : JobTest
	{
		[Fact]
		public void ClaimingACompletedDailyActivityPaysItsReward()
		{
			// the first activities panel, which the HUD opens when the server does not ask for the second
			using (var data = new ServerDataCopy())
			{
				// With this flag off, the HUD button opens DailyActivityPanel instead of the newer
				// ActivitiesPanel.
				data.Change("player.json", root => JsonData.Obj(JsonData.Obj(root, "player"), "environment")["use_v2_activities_panel"] = false);
				data.Change("activities.json", root =>
				{
					// Record 2 of daily_activity is set to completed so that it offers its claim.
					var shuttles = ServerDataCopy.Record(root, "daily_activity", 2);
					shuttles["progress"] = 2;
					shuttles["status"] = "Completed";
				});
				using (var host = Started(data))
				{
					Assert.Null(host.Click("HUD/btnActivities"));
					Assert.Contains("DailyActivityPanel [panel Panel]", host.Screen());
					// The row template itself must not be found; only its clones are rows.
					Assert.Null(host.Find("DailyActivityPanel/activityItemPrefab"));

					Assert.Equal(0, ExceptionsDuring(() =>
					{
						// The row is picked by its description in brackets. The wait lets the
						// claim reply arrive while exceptions are still being counted.
						Assert.Null(host.Click("activityItemPrefab(Clone)[Send out 2 shuttles.]/actionBtn"));
						host.Wait(2);
					}));

					string screen = host.Screen();
					Assert.Contains("creditsTxt \"25500\"", screen);
					Assert.Contains("status \"Claimed\"", screen);
					Assert.Equal(0, JsonData.Arr(Game(host).Store.Get("daily_activity", 2), "rewards").Count);
				}
			}
		}

		[Fact]
		public void AnActivitysButtonGoesWhereItIsDone()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnActivities"));
				// the rows' templates stay hidden: only their clones show
				Assert.Null(host.Find("_dailyDisplay/dailyReward"));
				Assert.Null(host.Click("basic(Clone)[Complete 3 missions.]/actionBtn"));
				// The wait lets the panel close and the map open on the mission, which the screen
				// then shows.
				host.Wait(2);

				string screen = host.Screen();
				Assert.Contains("SectorMapUIPanel [panel GalaxyMap]", screen);
				Assert.Contains("infoTxt \"Unnatural Selection\"", screen);
				Assert.DoesNotContain("ActivitiesPanel", screen);
			}
		}

		[Fact]
		public void AClaimGoesOnWhenThePanelIsClosedDuringIt()
		{
			using (var host = Started())
			{
				// one of two shuttles sent: a shuttle sent completes it
				Assert.Null(host.Click("HUD/btnActivities"));
				// Before the shuttle is sent, this row has no claim button.
				Assert.Null(host.Find("basic(Clone)[Send out 2 shuttles.]/_claimButton"));
				Assert.Null(host.Click("ActivitiesPanel/_closeButton"));
				Assert.Null(host.Click("locationInfoPanel/shuttleBtn"));
				Assert.Null(host.Click("shuttleItemPrefab(Clone)[Tribble Census]/actionButton"));
				Assert.Null(host.Click("crewSlots0/btn"));
				Assert.Null(host.Click("selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Picard]/button"));
				Assert.Null(host.Click("crewSlots1/btn"));
				Assert.Null(host.Click("selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Sulu]/button"));
				Assert.Null(host.Click("sendOwnedShuttleBtn/button"));
				Assert.Null(host.Click("ShuttlePanel/closeBtn"));
				Assert.Null(host.Click("ShuttleBayPanel/btnClose"));
				Assert.Null(host.Click("HUD/btnActivities"));
				// Description and status are matched as consecutive lines, so the status read
				// belongs to this row.
				Assert.Contains("description \"Send out 2 shuttles.\"\n        status \"Completed\"", host.Screen());
				Assert.Equal(0, ExceptionsDuring(() =>
				{
					Assert.Null(host.Click("basic(Clone)[Send out 2 shuttles.]/_claimButton"));
					Assert.Null(host.Click("ActivitiesPanel/_closeButton"));
					// The panel is closed right after the claim. The wait lets the claim finish
					// with nothing on screen to show it.
					host.Wait(3);
				}));

				Assert.Null(host.Click("HUD/btnActivities"));
				// Reopening shows the claim took effect although the panel was closed during it.
				Assert.Contains("description \"Send out 2 shuttles.\"\n        status \"Claimed\"", host.Screen());
			}
		}

		[Fact]
		public void TodaysLoginRewardIsClaimedFromTheDailyRewardsPanel()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnActivities"));
				string activities = host.Screen();
				Assert.Contains("description \"Get the Monthly Card\"", activities);
				Assert.Contains("status \"In progress\"", activities);
				// The row of the login reward sends the user on to the daily rewards panel rather
				// than claiming there.
				Assert.Null(host.Click("dailyReward(Clone)/_claimButton"));
				Assert.Contains("DailyRewardsPanel [panel Panel]", host.Screen());

				Assert.Null(host.Click("DailyRewardsPanel/claimBtn"));

				string screen = host.Screen();
				Assert.Contains("ItemInfoPopup [panel", screen);
				Assert.Contains("dilithiumTxt \"130\"", screen);
				var state = JsonData.Obj(Game(host).Character, "daily_rewards_state");
				Assert.Equal(3, JsonData.Int(state, "today_reward_day_index"));
			}
		}

		[Fact]
		public void WhenTheNextLoginRewardIsDueTheOpenPanelOffersItsClaim()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("player.json", root => JsonData.Obj(JsonData.Obj(root, "character"), "daily_rewards_state")["seconds_until_next_reward"] = new JsonObject { ["$in"] = 60 });
				using (var host = Started(data))
				{
					Assert.Null(host.Click("HUD/btnActivities"));
					// At first the row offers no claim. After Wait(70), which goes past the 60 set
					// in the data, the claim button appears without reopening the panel.
					Assert.Null(host.Find("dailyReward(Clone)/_claimButton"));
					host.Wait(70);
					Assert.NotNull(host.Find("dailyReward(Clone)/_claimButton"));
				}
			}
		}

		// Before today's boost window (the last second of the day: the window is read from the device's clock) a
		// watched video claims the boost's chronitons, once a day.
		[Fact]
		public void BeforeTheBoostWindowAWatchedVideoClaimsTheChronitonBoost()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("player.json", root => ((JsonObject)JsonData.Arr(JsonData.Obj(root, "character"), "boost_windows")[0])["window"] = new JsonArray(86399, 86400));
				using (var host = Started(data))
				{
					Assert.Null(host.Click("HUD/btnActivities"));
					Assert.Null(host.Click("energyBoostWindow(Clone)/actionBtnAd"));
					// The wait runs one second past the ad's length, so the video counts as
					// watched.
					host.Wait(VideoAdProvider.AdSeconds + 1);

					string popup = host.Screen();
					Assert.Contains("SpecialRewardPopup [panel", popup);
					Assert.Contains("bigText \"Chronitons\"\n  btn [button]\n  amountObj/txtAmount \"30\"", popup);
					Assert.Equal(90, JsonData.Long(Game(host).Character, "replay_energy_overflow"));

					// claimed for today: the ad is not offered again for its period, a day
					Assert.Null(host.Click("ActivitiesPanel/_closeButton"));
					// After a long wait the panel reopens with no ad button in the boost row, and
					// only a timer to the next window.
					host.Wait(1900);
					Assert.Null(host.Click("HUD/btnActivities"));
					string later = host.Screen();
					Assert.DoesNotContain("energyBoostWindow(Clone)\n        actionBtnAd", later);
					Assert.Contains("_timerDisplay/_valueTxt \"Next boost window in ", later);
					Assert.DoesNotContain("in_progress", later);
				}
			}
		}

		[Fact]
		public void ClaimingASeasonsTierRewardsHandsOutTheTierReached()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnActivities"));
				Assert.Null(host.Click("ActivitiesPanel/_seasonTab"));
				string season = host.Screen();
				Assert.Contains("_headerLabel \"Season of the Borg\"", season);
				Assert.Contains("_tierClaimCount \"1 rewards to claim\"", season);

				Assert.Null(host.Click("_seasonProgressDisplay/_claimButton"));
				host.Wait(1);

				var game = Game(host);
				// The claim is seen in three places: the season's redeemed points, the item
				// quantity of archetype 301, and the count shown on the tab.
				Assert.Equal(200, JsonData.Int(game.Store.Get("season", 1), "redeemed_points"));
				Assert.Equal(17, JsonData.Int(game.Store.Find("item", i => JsonData.Long(i, "archetype_id") == 301), "quantity"));
				Assert.Contains("_tierClaimCount \"0 rewards to claim\"", host.Screen());
			}
		}

		[Fact]
		public void ASeasonWithNoTiersYetShowsItsCrewAndOffer()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("seasons.json", root => ServerDataCopy.Record(root, "season", 1)["tiers"] = new JsonArray());
				using (var host = Started(data))
				{
					Assert.Null(host.Click("HUD/btnActivities"));
					// A season whose tiers are empty must open its tab without any exception and
					// still show its exclusive crew.
					Assert.Equal(0, ExceptionsDuring(() => Assert.Null(host.Click("ActivitiesPanel/_seasonTab"))));
					Assert.Contains("_exclusiveCrewName \"Seven of Nine\"", host.Screen());
				}
			}
		}

		[Fact]
		public void TodaysLoginRewardIsTheDayAtTheIndexUntilTheDaysRunOut()
		{
			// Builds the state from plain dictionaries, with numbers as long as parsed JSON gives
			// them. There is one reward day, and the index is 0.
			var state = new DailyRewardsState();
			var day = new System.Collections.Generic.Dictionary<string, object>
			{
				{ "id", 1L },
				{ "rewards", new System.Collections.Generic.List<object> { new System.Collections.Generic.Dictionary<string, object> { { "type", "currency" }, { "symbol", "honor" }, { "quantity", 5L } } } }
			};
			JsonSerializable.Deserialize(state, new System.Collections.Generic.Dictionary<string, object>
			{
				{ "today_reward_day_index", 0L },
				{ "reward_days", new System.Collections.Generic.List<object> { day } }
			});
			Assert.True(state.HasNextReward());
			Assert.Equal(5, state.RewardForToday().quantity);
			// The only reward of this day is a currency, so there is no season-points reward for
			// today.
			Assert.Null(state.SeasonPointsRewardForToday());

			// Moving nextRewardDayIndex to 1, past the single day in reward_days, leaves no next
			// reward and a null reward for today.
			state.nextRewardDayIndex = 1;
			Assert.False(state.HasNextReward());
			Assert.Null(state.RewardForToday());
		}
	}
}
