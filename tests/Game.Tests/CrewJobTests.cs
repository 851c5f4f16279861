/*
 * Tests drive the crew details panel and the screens reached from it by clicking named objects and
 * reading the rendered screen, then check the server's stored records and the client's account.
 * AtCrew starts a host, opens the crew screen and selects one crew member by short name. It is
 * internal, so other test classes can reuse it. The citations test changes a copy of the server's
 * data before starting, so that a third, rarer Yar exists.
 */
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Crew management, collections and reroll (area 7), as a user does them through the Player against the server
	// stand-in.
	public class CrewJobTests : JobTest
	{
		/// <summary>
		/// The optional data copy is passed on to Started, and the caller owns the returned host
		/// and disposes it.
		/// </summary>
		internal static Host AtCrew(string shortName, ServerDataCopy data = null)
		{
			var host = Started(data);
			Assert.Null(host.Click("HUD/btnCrew"));
			// the panel opens on the first of its list, the favourite Picard, whose button is off while he is shown
			if (shortName != "Picard")
			{
				// The bracketed name picks the list entry showing that name, and the click must
				// return null, as every click in these tests does.
				Assert.Null(host.Click("prefab(Clone)[" + shortName + "]/button"));
			}
			return host;
		}

		[Fact]
		public void TheGalleryShowsTheCrewOneAfterAnother()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnCrew"));
				Assert.DoesNotContain("galleryObj", host.Screen());
				Assert.Null(host.Click("CrewDetailsPanel/galleryBtn"));
				Assert.Contains("galleryObj\n    crewName \"Jean-Luc Picard\"", host.Screen());

				Assert.Null(host.Click("galleryObj/rightBtn"));
				Assert.Contains("crewName \"Tasha Yar\"", host.Screen());
				Assert.Null(host.Click("galleryObj/backBtn"));
				Assert.DoesNotContain("galleryObj", host.Screen());
			}
		}

		[Fact]
		public void ADismissedCrewMemberGivesHonorAndIsBoughtBackForIt()
		{
			using (var host = AtCrew("Crusher"))
			{
				Assert.Null(host.Click("CrewDetailsPanel/sellBtn"));
				Assert.Contains("confirmTxt \"Dismiss\"", host.Screen());
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				// The wait advances the game's time past the dismiss moment's fade before the
				// screen is read.
				host.Wait(3);
				// the dismiss moment's text is gone with its fade
				string dismissed = host.Screen();
				Assert.Contains("honorTxt \"840\"", dismissed);
				Assert.DoesNotContain("momentTxt", dismissed);
				// Record id 4 is the dismissed Crusher, who stays in the store flagged for buy
				// back rather than being removed.
				Assert.True(JsonData.Bool(Game(host).Store.Get("crew", 4), "in_buy_back_state"));

				Assert.Null(host.Click("CrewDetailsPanel/buybackToggle"));
				Assert.Contains("overflowText \"Buy back Crusher?\"", host.Screen());
				Assert.Null(host.Click("buybackBtn/button"));
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				// the crew member's reward shows no amount, none left from the honor's before it
				string reward = host.Screen();
				Assert.Contains("bigText \"Crusher\"", reward);
				Assert.DoesNotContain("txtAmount", reward);
				host.Wait(3);

				// Honor goes from 840 after the dismissal to 800, so this buy back cost 40.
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

				// Only one of the two Yar records is left, and the inventory count shown drops
				// with it.
				Assert.Contains("crewInventoryTxt \"8/60\"", host.Screen());
				var yars = Game(host).Store.FindAll("crew", c => JsonData.Str(c, "symbol") == "yar_crew");
				Assert.Single(yars);
				// Rarity 2 is the two Yars' rarities of 1 added together.
				Assert.Equal(2, JsonData.Int(yars[0], "rarity"));
				Assert.Equal(12, JsonData.Int(yars[0], "level"));
			}
		}

		[Fact]
		public void FusingWithCitationsAsksTheCitationsOfTheCrewMemberChosenFirst()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("crew_quarters.json", root =>
				{
					// The clone copies the existing Yar record 703, so the new record keeps her
					// symbol but gets its own id, rarity 2 and a citation cost of three.
					var third = (JsonObject)ServerDataCopy.Record(root, "crew", 703).DeepClone();
					third["id"] = 704;
					third["rarity"] = 2;
					third["fuse_item_cost"] = 3;
					((JsonArray)root["crew"]).Add(third);
				});
				using (var host = AtCrew("Yar", data))
				{
					Assert.Null(host.Click("CrewDetailsPanel/fuseBtn"));
					// "#2" and "#1" pick the second and first object named rightBtn, so each of
					// the fusion panel's two pickers is stepped twice.
					Assert.Null(host.Click("FusionPanel/rightBtn#2"));
					Assert.Null(host.Click("FusionPanel/rightBtn#2"));
					Assert.Null(host.Click("FusionPanel/rightBtn#1"));
					Assert.Null(host.Click("FusionPanel/rightBtn#1"));
					// the first is the rarer Yar, whose rarity up takes three citations: two are held
					string screen = host.Screen();
					Assert.Contains("txtAmount \"2/3\"", screen);
					// With 2 citations held against 3 needed, the fuse button is shown off.
					Assert.Contains("fusionBtn\n    actionTxt \"Fuse action\"\n    button [button, off]", screen);
				}
			}
		}

		[Fact]
		public void TrainingPastTheNextLevelsExperienceLevelsTheCrewMemberUp()
		{
			using (var host = AtCrew("Yar"))
			{
				// one skill: the second's holder, shown for Spock before her, is hidden
				Assert.DoesNotContain("SkillDisplays1", host.Screen());
				Assert.Null(host.Click("CrewDetailsPanel/xpBtn"));
				Assert.Null(host.Find("applyExpTrainingsPanel/displayPrefab"));
				Assert.Null(host.Find("applyExpTrainingsPanel/circularProgressControl"));
				// Applying the first training listed takes her from level 12 to 13.
				Assert.Null(host.Click("itemsRoot/displayPrefab(Clone)/btn"));
				host.Wait(1);

				string screen = host.Screen();
				Assert.Contains("levelTxt \"13\"", screen);
				// The slider shows progress into level 13 as a fraction, here 0.1.
				Assert.Contains("slider [slider 0.1]", screen);
				// her cards, the big one and the list's, follow
				Assert.DoesNotContain("level \"12\"", screen);
				var yar = Game(host).Store.Get("crew", 702);
				Assert.Equal(13, JsonData.Int(yar, "level"));
				// Both the server record and the screen agree on level 13, and the threshold has
				// moved on to 4400.
				Assert.Equal(4400, JsonData.Long(yar, "xp_for_next_level"));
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
				// The exchanged records are gone: every Yar and Crusher's id 4.
				Assert.DoesNotContain(crew, c => JsonData.Str(c, "symbol") == "yar_crew" || JsonData.Long(c, "id") == 4);
				Assert.Contains(Account.Instance.character.crew, c => c.symbol == "odo_crew" && c.action != null);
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
				// the next milestone's reward in place of the one claimed
				var rewards = Account.Instance.character.cryoCollections[0].currentMilestone.rewards;
				Assert.Equal(new[] { "honor" }, rewards.ConvertAll(r => r.symbol).ToArray());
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
				// The vault opens as a fullscreen panel, and after its close button the crew
				// screen's portal button can be clicked again.
				Assert.Contains("StasisVaultPanel [panel Fullscreen]", host.Screen());

				Assert.Null(host.Click("StasisVaultPanel/closeButton"));
				Assert.Null(host.Click("CrewDetailsPanel/timeportalBtn"));

				string screen = host.Screen();
				Assert.Contains("StoreFront [panel Store]", screen);
				// The time portal opens the store front in place of the crew panel, which is no
				// longer on screen.
				Assert.DoesNotContain("CrewDetailsPanel", screen);
			}
		}
	}
}
