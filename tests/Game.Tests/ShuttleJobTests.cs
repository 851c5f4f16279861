/*
 * Plays the shuttle area through the host against the server: the shuttle bay from the location
 * panel, a shuttle's speed-up and rewards, buying bays, spending a faction transmission and the
 * faction stores. InTheShuttleBay starts a host on the default data or a changed ServerDataCopy
 * and opens the bay, and the caller disposes the host. Some tests change a stored record mid-test
 * so the server refuses a step, then set it back. The last test reads the shuttle config from a
 * dictionary and checks the speed-up price without a host.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Shuttle missions, factions and the shuttle bay, and the faction store (area 17), as a user does them from the
	// HUD's shuttle button through the Player against the server stand-in; then the rules they rest on.
	public class ShuttleJobTests : JobTest
	{
		// Started against the server's data files, or a changed copy of them, in the shuttle bay.
		static Host InTheShuttleBay(ServerDataCopy data = null)
		{
			// The host is returned open, so the caller's using block disposes it.
			var host = Started(data);
			Assert.Null(host.Click("locationInfoPanel/shuttleBtn"));
			Assert.Contains("ShuttleBayPanel [panel Fullscreen]", host.Screen());
			return host;
		}

		static JsonObject ItemOf(Host host, long archetype)
		{
			// This finds the server's item with the given archetype, as the server counts it.
			return Game(host).Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetype);
		}

		[Fact]
		public void AShuttleOnAMissionIsSpedUpAndComesBackWithItsRewards()
		{
			using (var host = InTheShuttleBay())
			{
				// Shuttle clones are picked by the title in brackets, not by index.
				Assert.Null(host.Click("shuttleItemPrefab(Clone)[Geological Survey]/actionButton"));
				string panel = host.Screen();
				Assert.Contains("costTxt \"45 Dilithium\"", panel);
				// under way: no video offered (its group is off), no chance bar, no boost to choose
				Assert.DoesNotContain("watchVideoBtn", panel);
				Assert.DoesNotContain("chanceText", panel);
				Assert.DoesNotContain("boostHeaderText", panel);

				// The speed-up, once confirmed in the purchase popup, brings the shuttle back
				// within the one-second wait along with its rewards.
				Assert.Null(host.Click("speedUpBtn/button"));
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				host.Wait(1);

				string screen = host.Screen();
				Assert.Contains("storyTxt \"The away team of Geological Survey succeeded.\"", screen);
				Assert.Contains("dilithiumTxt \"75\"", screen);
				// On the server, the reward item's count is now 4 and crew 3's active status is
				// back to 0.
				Assert.Equal(4, JsonData.Int(ItemOf(host, 201), "quantity"));
				Assert.Equal(0, JsonData.Int(Game(host).Store.Get("crew", 3), "active_status"));
				// during the shuttle event: its victory points, and the faction's reputation
				Assert.Contains("rewardName \"Victory Points\"", screen);
				// The event's total victory points and its current phase's points differ, 220
				// against 100, and the server's record agrees on the total.
				Assert.Equal(220, JsonData.Long(Game(host).Store.Get("event", 1), "victory_points"));
				Assert.Equal(220, global::Account.Instance.character.events[0].victory_points);
				Assert.Equal(100, global::Account.Instance.character.events[0].CurrentPhase().victory_points);
				Assert.Equal(1225, JsonData.Long(Game(host).Store.Get("faction", 1), "reputation"));
			}
		}

		// A shuttle back whose completion the server refuses completes when it is tried again.
		[Fact]
		public void AShuttleBackWhoseCompletionFailedCompletesOnTheNextTry()
		{
			using (var data = new ServerDataCopy())
			{
				// In the changed file, the Geological Survey shuttle starts in state 2.
				data.Change("shuttles.json", root => Geological(root["shuttle_adventure"][0].AsObject())["state"] = 2);
				using (var host = InTheShuttleBay(data))
				{
					var shuttle = Geological(Game(host).Store.Get("shuttle_adventure", 1));
					// On the server it is set to 0, so the server refuses the completion with its
					// error; setting it back to 2 lets the next try succeed.
					shuttle["state"] = 0;
					Assert.Null(host.Click("shuttleItemPrefab(Clone)[Geological Survey]/actionButton"));
					host.Wait(1);
					Assert.Contains("This shuttle is not on a mission.", host.Screen());
					Assert.Null(host.Click("ErrorPanel(Clone)/CloseButton"));
					shuttle["state"] = 2;

					// The bay is opened again from the location panel before the retry.
					Assert.Null(host.Click("locationInfoPanel/shuttleBtn"));
					Assert.Null(host.Click("shuttleItemPrefab(Clone)[Geological Survey]/actionButton"));
					host.Wait(1);
					Assert.Contains("storyTxt \"The away team of Geological Survey succeeded.\"", host.Screen());
				}
			}
		}

		static JsonObject Geological(JsonObject adventure)
		{
			// This is the first shuttle in an adventure's list, the one clicked as Geological
			// Survey in these tests.
			return JsonData.Arr(adventure, "shuttles")[0].AsObject();
		}

		// The bays all busy, a rental is offered (its confirmation under its title), a shuttle bay is bought for its
		// dilithium, and the next one costs more.
		[Fact]
		public void AShuttleBayIsBoughtForDilithiumAndTheNextCostsMore()
		{
			using (var host = InTheShuttleBay())
			{
				Assert.Null(host.Click("shuttleItemPrefab(Clone)[Escort Duty]/actionButton"));
				string rental = host.Screen();
				// With the bays busy, the mission costs a rental token and shows no progress.
				Assert.Contains("costTxt \"1 Rental shuttle tokens\"", rental);
				Assert.DoesNotContain("progressText", rental);
				// Two crew slots are filled before the rental is offered.
				Assert.Null(host.Click("crewSlots0/btn"));
				Assert.Null(host.Click("selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Picard]/button"));
				Assert.Null(host.Click("crewSlots1/btn"));
				Assert.Null(host.Click("selectCrewPanel/scrollRect/m_Content/prefab(Clone)[Sulu]/button"));
				Assert.Null(host.Click("rentShuttleBtn/button"));
				Assert.Contains("titleTxt \"Rent a shuttle\"", host.Screen());
				// The rental is declined, and a bay is bought instead.
				Assert.Null(host.Click("PurchasePopupPanel/cancelBtn"));
				Assert.Null(host.Click("ShuttlePanel/purchaseShuttleBtn"));
				Assert.Contains("initialTxt \"Shuttle bay purchase prompt\\n\\nSpend 100 Dilithium?\"", host.Screen());
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				host.Wait(1);

				// After the purchase 20 dilithium is left, less than the next bay's 200, so
				// confirming that bay opens the store offer below.
				Assert.Contains("shuttleCountText \"2/3\"", host.Screen());
				Assert.Equal(20, JsonData.Long(Game(host).Player, "premium_purchasable"));
				Assert.Null(host.Click("ShuttlePanel/purchaseShuttleBtn"));
				Assert.Contains("Spend 200 Dilithium?", host.Screen());

				// too little left: the store's offer, which the next confirmation no longer shows
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				Assert.Contains("actionTxt \"$4.99\"", host.Screen());
				Assert.Null(host.Click("PurchasePopupPanel/cancelBtn"));
				Assert.Null(host.Click("ShuttlePanel/purchaseShuttleBtn"));
				Assert.DoesNotContain("$4.99", host.Screen());
			}
		}

		[Fact]
		public void AFactionsTransmissionOpensANewShuttleMission()
		{
			// a Federation transmission in the hold
			using (var data = new ServerDataCopy())
			{
				// The file's item list is replaced by this single transmission, archetype 701 with
				// a quantity of 1.
				data.Change("factions.json", root => root["item"] = new JsonArray(JsonData.Object("id", 1701, "type", 6, "symbol", "federation_transmission",
					"name", "Federation Transmission", "archetype_id", 701, "quantity", 1, "rarity", 1)));
				using (var host = InTheShuttleBay(data))
				{
					Assert.Contains("currentTransmissionAmountText \"1\"", host.Screen());

					// Spending it opens the new mission's panel, uses up the transmission and adds
					// a second shuttle to adventure 1.
					Assert.Null(host.Click("prefab(Clone)[Federation]/spendTransmissionBtn/button"));
					host.Wait(1);

					string screen = host.Screen();
					Assert.Contains("ShuttlePanel [panel Fullscreen]", screen);
					Assert.Contains("missionTitleText \"Geological Survey\"", screen);
					Assert.Equal(0, JsonData.Int(ItemOf(host, 701), "quantity"));
					Assert.Equal(2, JsonData.Arr(Game(host).Store.Get("shuttle_adventure", 1), "shuttles").Count);
				}
			}
		}

		[Fact]
		public void TheFactionStoreOfTheFactionAtHomeSellsItsTransmissions()
		{
			using (var host = InTheShuttleBay())
			{
				// On the default data, the same button opens the Federation store instead.
				Assert.Null(host.Click("prefab(Clone)[Federation]/spendTransmissionBtn/button"));
				host.Wait(1);
				Assert.Contains("headerText \"Federation Faction store\"", host.Screen());

				Assert.Null(host.Click("StoreContentPrefab(Clone)[Federation Transmission]/primary_button"));
				host.Wait(1);

				string screen = host.Screen();
				Assert.Contains("PurchaseResultsPanel [panel", screen);
				// The results show 700 honor, and the server holds one transmission afterwards.
				Assert.Contains("honorTxt \"700\"", screen);
				Assert.Equal(1, JsonData.Int(ItemOf(host, 701), "quantity"));
			}
		}

		// Each faction's store is its own (its shop_layout), with a paid refresh before it restocks by itself: either
		// sells its gear again and starts the timer over.
		[Fact]
		public void TheFactionStoreIsThatOfTheFactionAtHomeWhereThePlayerIsAndOffersAPaidRefresh()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("factionStoreBtn/factionShopBtn"));
				host.Wait(1);
				Assert.Null(host.Click("StoreContentPrefab(Clone)[Tricorder]/primary_button"));
				host.Wait(2);
				Assert.Null(host.Click("PurchaseResultsPanel/displayPurchaseBtn/continueBtn"));
				// 120 seconds later, the restock timer has counted down from its day.
				host.Wait(120);
				string bought = host.Screen();
				Assert.Contains("actionTxt \"Purchased\"", bought);
				Assert.Contains("refreshTimerTxt \"23h 57m\"", bought);
				// The paid refresh costs 10 dilithium, leaving 110, restocks the Tricorder and
				// restarts the timer.
				Assert.Null(host.Click("FactionStorePanel/refreshButton"));
				Assert.Contains("Spend 10 Dilithium?", host.Screen());
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
				host.Wait(1);
				string restocked = host.Screen();
				Assert.Contains("dilithiumTxt \"110\"", restocked);
				Assert.Contains("refreshTimerTxt \"23h 59m\"", restocked);
				Assert.DoesNotContain("Purchased", restocked);
				// After a full day the store restocks by itself and its timer starts over, while
				// the dilithium stays at 110, so that restock cost nothing.
				host.Wait(86400);
				Assert.Contains("refreshTimerTxt \"1d 0h\"", host.Screen());
				Assert.Equal(110, JsonData.Long(Game(host).Player, "premium_purchasable"));
				Assert.Null(host.Click("FactionStorePanel/storeCloseButton"));

				// Travelling to Qo'noS makes the button open the Klingon Empire's store.
				MapJobTests.TravelFromTheMap(host, "Qo'noS/mapPlaces2/ring");
				host.Wait(20);
				Assert.Null(host.Click("factionStoreBtn/factionShopBtn"));
				host.Wait(1);
				string screen = host.Screen();
				Assert.Contains("headerText \"Klingon Empire Faction store\"", screen);
				Assert.Contains("rewardName \"Klingon Empire Transmission\"", screen);
				Assert.DoesNotContain("Federation Transmission", screen);
			}
		}

		[Fact]
		public void ASpeedUpCostsItsMinutesAtThePricePerMinuteAndAtLeastTheMinimum()
		{
			var config = new ConfigFromServer.ShuttleConfig();
			JsonSerializable.Deserialize(config, new Dictionary<string, object>
			{
				{ "speedup_cost_per_minute", 0.5 },
				{ "speedup_cost_per_hour", 20L },
				{ "speedup_minimum_cost", 5L }
			});

			// 5400 s is 90 minutes, and at 0.5 a minute that costs 45.
			Assert.Equal(45, config.PredictSpeedupCost(5400f, false));
			// 61 s is about one minute, which costs under 1 at 0.5 a minute, so the minimum of 5
			// applies.
			Assert.Equal(5, config.PredictSpeedupCost(61f, false));
			// Priced by the hour, 3601 s rounds up to 2 hours at 20 each, for 40.
			Assert.Equal(40, config.PredictSpeedupCost(3601f, true));
			// With no time left, the cost is 0 and the minimum does not apply.
			Assert.Equal(0, config.PredictSpeedupCost(0f, false));
		}
	}
}
