using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Crew management, collections and reroll (area 7), as a user does them through the Player against the server
	// stand-in; then the crew rules of the server stand-in's answers.
	public class CrewJobTests : JobTest
	{
		internal static Host AtCrew(string shortName)
		{
			var host = Started();
			Assert.Null(host.Click("HUD/btnCrew"));
			Assert.Null(host.Click("prefab(Clone)[" + shortName + "]/button"));
			return host;
		}

		[Fact]
		public void ADismissedCrewMemberGivesHonorAndIsBoughtBackForIt()
		{
			using (var host = AtCrew("Crusher"))
			{
				Assert.Null(host.Click("CrewDetailsPanel/sellBtn"));
				Assert.Contains("confirmTxt \"Dismiss\"", host.Screen());
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(3);
				Assert.Contains("honorTxt \"840\"", host.Screen());
				Assert.True(JsonData.Bool(Game(host).Store.Get("crew", 4), "in_buy_back_state"));

				Assert.Null(host.Click("CrewDetailsPanel/buybackToggle"));
				Assert.Contains("overflowText \"Buy back Crusher?\"", host.Screen());
				Assert.Null(host.Click("buybackBtn/button"));
				Assert.Null(host.Click("PurchasePopupPanel/confirmBtn/button"));
				host.Wait(3);

				Assert.Contains("honorTxt \"800\"", host.Screen());
				Assert.False(JsonData.Bool(Game(host).Store.Get("crew", 4), "in_buy_back_state"));
			}
		}

		[Fact]
		public void FusingTwoOfACrewMemberLeavesOneWithTheirRaritiesAdded()
		{
			using (var host = AtCrew("Yar"))
			{
				Assert.Null(host.Click("CrewDetailsPanel/fuseBtn"));
				Assert.Null(host.Click("FusionPanel/fusionBtn/button"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(4);

				Assert.Contains("crewInventoryTxt \"8/60\"", host.Screen());
				var yars = Game(host).Store.FindAll("crew", c => JsonData.Str(c, "symbol") == "yar_crew");
				Assert.Single(yars);
				Assert.Equal(2, JsonData.Int(yars[0], "rarity"));
				Assert.Equal(12, JsonData.Int(yars[0], "level"));
			}
		}

		[Fact]
		public void ThreeCrewOfARarityAreExchangedForANewCrewMember()
		{
			using (var host = AtCrew("Crusher"))
			{
				Assert.Null(host.Click("CrewDetailsPanel/rerollTempButton"));
				string offer = host.Screen();
				Assert.Contains("crewCardTemplate(Clone)", offer);
				Assert.Contains("crewName \"Yar\"", offer);

				Assert.Null(host.Click("rerollBtn/button"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));

				Assert.Contains("nameTxt \"Odo\"", host.Screen());
				var crew = Game(host).Store.All("crew");
				Assert.DoesNotContain(crew, c => JsonData.Str(c, "symbol") == "yar_crew" || JsonData.Long(c, "id") == 4);
				Assert.Contains(Account.Instance.character.crew, c => c.symbol == "odo_crew");
			}
		}

		[Fact]
		public void AStasisVaultCollectionsReachedMilestoneIsClaimedForItsRewards()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnMenu"));
				Assert.Null(host.Click("MenuPanel/vaultButton"));
				Assert.Contains("progressTxt \"1/1\"", host.Screen());

				Assert.Null(host.Click("collectionPrefab(Clone)/claimButton"));

				Assert.Contains("progressTxt \"1/3\"", host.Screen());
				Assert.Equal(170, JsonData.Long(Game(host).Player, "premium_purchasable"));
			}
		}

		// With collections on, the crew screen leads to the stasis vault (and back) and to the time portal.
		[Fact]
		public void TheCrewScreensVaultAndTimePortalButtonsOpenTheirScreens()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnCrew"));
				Assert.Null(host.Click("CrewDetailsPanel/cryostasisBtn"));
				Assert.Contains("StasisVaultPanel [panel Fullscreen]", host.Screen());

				Assert.Null(host.Click("StasisVaultPanel/closeButton"));
				Assert.Null(host.Click("CrewDetailsPanel/timeportalBtn"));

				string screen = host.Screen();
				Assert.Contains("StoreFront [panel Store]", screen);
				Assert.DoesNotContain("CrewDetailsPanel", screen);
			}
		}

		[Fact]
		public void RankingUpTakesFullSlotsAndFavoritesAndBusyCrewAreNotDismissed()
		{
			using (var server = new StandIn())
			{
				var picard = server.Store.Get("crew", 1);
				Assert.Equal(400, server.Post("crew/rank_up", "id", "1").Item1);
				Assert.Equal(3, JsonData.Int(picard, "equipment_rank"));

				var reply = server.Post("crew/rank_up", "id", "701");
				Assert.Equal(200, reply.Item1);
				var sulu = server.Store.Get("crew", 701);
				Assert.Equal(3, JsonData.Int(sulu, "equipment_rank"));
				Assert.Equal("[0,0,0,0]", sulu["equipment"].ToJsonString());
				Assert.Contains("\"crew\":{\"id\":701", reply.Item2);

				Assert.Equal(200, server.Post("crew/set_favorite", "id", "4", "favorite", "true").Item1);
				Assert.Equal(400, server.Post("crew/sell", "id", "4").Item1);
				Assert.Equal(400, server.Post("crew/sell", "id", "3").Item1);
				Assert.Equal(404, server.Post("crew/sell", "id", "99").Item1);
				Assert.Equal(800, JsonData.Long(server.Player.Player, "honor"));
			}
		}

		[Fact]
		public void AnImmortalIsFrozenIntoTheVaultAndCountsForItsCollections()
		{
			using (var server = new StandIn())
			{
				var reply = server.Post("crew/sell", "id", "704");
				Assert.Equal(200, reply.Item1);
				Assert.Null(server.Store.Get("crew", 704));
				Assert.Equal("[{\"id\":108,\"quantity\":1}]", server.Player.Character["stored_immortals"].ToJsonString());
				Assert.Equal(800, JsonData.Long(server.Player.Player, "honor"));
				Assert.Contains("\"crew\":[{\"id\":704}]", reply.Item2);

				Assert.Equal(200, server.Post("cryo_collections/calculate_collections").Item1);
				var vault = server.Store.Get("cryo_collection", 1);
				Assert.Equal(1, JsonData.Int(vault, "progress"));
				Assert.Equal(200, server.Post("cryo_collections/claim_milestone", "type_id", "1").Item1);
				Assert.Equal(3, JsonData.Int(JsonData.Obj(vault, "milestone"), "goal"));
				Assert.Equal(400, server.Post("cryo_collections/claim_milestone", "type_id", "1").Item1);
			}
		}

		[Fact]
		public void TrainingAddsItsExperienceUpToTheMaximumAndTheCrewLimitIsBoughtWhileTheWalletHoldsItsCost()
		{
			using (var server = new StandIn())
			{
				Assert.Equal(200, server.Post("item/use_crew_experience_training", "id", "5", "crew_id", "4", "quantity", "2").Item1);
				Assert.Equal(18000, JsonData.Long(server.Store.Get("crew", 4), "xp"));
				Assert.Equal(3, JsonData.Long(server.Store.Get("item", 5), "quantity"));
				Assert.Equal(400, server.Post("item/use_crew_experience_training", "id", "5", "crew_id", "704").Item1);

				Assert.Equal(200, server.Post("crew/purchase_crew_limit_increase").Item1);
				Assert.Equal(65, JsonData.Int(server.Player.Character, "crew_limit"));
				Assert.Equal(0, JsonData.Long(server.Player.Player, "premium_earnable"));
				var refused = server.Post("crew/purchase_crew_limit_increase");
				Assert.Equal(400, refused.Item1);
				Assert.Contains("\"ecode\":300", refused.Item2);
				Assert.Equal(65, JsonData.Int(server.Player.Character, "crew_limit"));
			}
		}
	}
}
