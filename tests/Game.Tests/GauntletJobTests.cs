using System;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// The gauntlet (area 14) as a user plays it from the HUD's gauntlet marker through the Player against the server
	// stand-in: join with five crew, contest an opponent, claim the rank rewards when it ends.
	public class GauntletJobTests : JobTest
	{
		/// <summary>
		/// The first gauntlet record in the client's store.
		/// </summary>
		static JsonObject Gauntlet(Host host)
		{
			return Game(host).Store.First("gauntlet");
		}

		// Opens the gauntlet, fills the five crew slots with the first crew the list offers, joins and closes the join moment.
		static Host Joined(ServerDataCopy data = null)
		{
			var host = Started(data);
			Assert.Null(host.Click("gauntletMarker/button"));
			Assert.Null(host.Click("btnSelectCrew"));
			for (int i = 0; i < 5; i++)
			{
				Assert.Null(host.Click("gauntletCrew" + i));
				Assert.Null(host.Click("m_Content/prefab(Clone)/button"));
			}
			Assert.Null(host.Click("btnEnterGauntlet"));
			Assert.Null(host.Click("btnCloseJoinMoment"));
			return host;
		}

		/// <summary>
		/// Replaces gauntlet 1's "seconds_to_end" in the seed and returns the same data, so the
		/// call can be passed straight to Joined.
		/// </summary>
		static ServerDataCopy Ending(ServerDataCopy data, int seconds)
		{
			data.Change("gauntlet.json", root => ServerDataCopy.Record(root, "gauntlet", 1)["seconds_to_end"] = JsonData.Object("$in", seconds));
			return data;
		}

		[Fact]
		public void JoiningWithFiveCrewStartsTheGauntletAtTheFootOfTheLeaderboard()
		{
			using (var host = Joined())
			{
				var gauntlet = Gauntlet(host);
				Assert.Equal("STARTED", JsonData.Str(gauntlet, "state"));
				Assert.Equal(5, JsonData.Arr(JsonData.Obj(gauntlet, "contest_data"), "crew").Count);
				string screen = host.Screen();
				// A new entrant with score 0 is ranked last, at 4.
				Assert.Contains("currentRank \"4\"", screen);
				Assert.Contains("currentScore \"0\"", screen);
			}
		}

		// A contest of the n-th crew against the n-th opponent, its results and reward shown.
		static void Contest(Host host, int opponent, int crew)
		{
			Assert.Null(host.Click("opponentList" + opponent + "/selectButton"));
			// no crew member has fought yet: none offers a revive, a revival timer or fatigue
			string cards = host.Screen();
			Assert.DoesNotContain("reviveBtn", cards);
			Assert.DoesNotContain("fatigueTxt", cards);
			Assert.Null(host.Click("crewList" + crew + "/button"));
			Assert.Null(host.Click("btnEngage"));
			// The wait lets the contest play until playerRollsTxt5 is on screen.
			host.Wait(6);
			Assert.Contains("playerRollsTxt5 \"", host.Screen());
			Assert.Null(host.Click("btnResults"));
		}

		[Fact]
		public void AContestAgainstAnOpponentRollsBothSidesAndScoresTheWinner()
		{
			using (var host = Joined())
			{
				Assert.Null(host.Click("btnGoToOpponents"));
				Assert.Contains("opponentNameTxt \"Admiral Kell\"", host.Screen());
				// Crew 1 against opponent 0 (Admiral Kell) wins, for 25 points.
				Contest(host, 0, 1);
				Assert.Contains("scoreGainText \"+25\"", host.Screen());
				Assert.Equal(25, JsonData.Int(Gauntlet(host), "score"));

				// the crew that won is the chosen one still: its fatigue shows, then the way back
				Assert.Null(host.Click("btnReward"));
				host.Wait(5);
				string screen = host.Screen();
				Assert.Contains("fatigueText \"1\"", screen);
				Assert.Contains("btnGauntlet [button]", screen);
			}
		}

		[Fact]
		public void AContestLostTakesTheCrewOutUntilItIsRevivedForItsCost()
		{
			using (var host = Joined())
			{
				Assert.Null(host.Click("btnGoToOpponents"));
				// Crew 2 against opponent 1 loses, so the score stays 0.
				Contest(host, 1, 2);
				Assert.Null(host.Click("btnReward"));
				host.Wait(5);
				Assert.Equal(0, JsonData.Int(Gauntlet(host), "score"));
				Assert.Contains("actionTxt \"Revive, keep streak\"", host.Screen());

				Assert.Null(host.Click("btnRevive/button"));
				Assert.Contains("Spend 10 Merits?", host.Screen());
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				host.Wait(2);
				// The revive's 10 Merits leave 30, from 40.
				Assert.Contains("meritsTxt \"30\"", host.Screen());
				var crew = JsonData.Arr(JsonData.Obj(Gauntlet(host), "contest_data"), "crew");
				Assert.False(JsonData.Bool(crew.Find(701), "disabled"));
			}
		}

		[Fact]
		public void WhenTheGauntletEndsItsRankRewardsAreClaimedAndTheNextOneOpens()
		{
			// a gauntlet that ends two minutes in
			using (var data = new ServerDataCopy())
			using (var host = Joined(Ending(data, 120)))
			{
				// Merits are read before the end, so the reward is checked as a difference (+25)
				// rather than against a fixed amount.
				long merits = JsonData.Long(Game(host).Player, "premium_earnable");
				// 120 seconds reaches the end set by Ending(data, 120).
				host.Wait(120);
				Assert.Contains("claimBtnTxt \"Claim reward\"", host.Screen());

				// the leaderboard, its gauntlet gone, is not asked again until the next one opens
				Assert.Equal(0, ExceptionsDuring(() =>
				{
					Assert.Null(host.Click("claimRewardsBtn"));
					host.Wait(1);
				}));
				Assert.Contains("leftToOpenTxt \"1\"", host.Screen());
				Assert.Equal(merits + 25, JsonData.Long(Game(host).Player, "premium_earnable"));
				Assert.Null(host.Click("openLootBoxBtn"));
				host.Wait(5);

				Assert.Contains("timeToJoinTxt \"Gauntlet left to join", host.Screen());
				Assert.Equal("WAITING_FOR_PERMISSION", JsonData.Str(Gauntlet(host), "state"));
				// After the claim, the next gauntlet (id 12) waits for the player to join.
				Assert.Equal(12, JsonData.Long(Gauntlet(host), "gauntlet_id"));
			}
		}
	}

	static class ContestCrewList
	{
		/// <summary>
		/// Linear search by "crew_id". It returns the first match, or null if none matches. Every
		/// node is cast to an object.
		/// </summary>
		public static JsonObject Find(this JsonArray crew, long id)
		{
			foreach (var node in crew)
			{
				if (JsonData.Long((JsonObject)node, "crew_id") == id)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}
	}
}
