/*
 * Drives purchases by clicking through a signed-in host: dilithium, honor and credit spending,
 * real-money listings, the Dabo wheel with its ad spin, and the anti-macro popup. After each flow,
 * tests check the screen, the player's wallet fields, the client store and the server's world
 * records. Balances start at 120 dilithium, 25000 credits and 800 honor, as the assertions imply.
 * Paying tests arm the purchase layer and the server before the click, and one then forces a
 * restart and settles so that the pending delivery runs.
 */
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Unibill;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The store, commerce, payments, VIP, Dabo wheel, ads and anti-macro check (area 18), as a user does them through
	// the Player against the server stand-in; then the payment pipeline's rule that nothing is paid here.
	public class StoreJobTests : JobTest
	{
		/// <summary>
		/// Reads a balance by its field name from the player JSON held by the game.
		/// </summary>
		static long Wallet(Host host, string currency)
		{
			return JsonData.Long(Game(host).Player, currency);
		}

		[Fact]
		public void ABundleBoughtForDilithiumGivesItsCrewAndWithTooLittleLeftTheStoreOffersDilithiumForRealMoney()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnShop"));
				Assert.Contains("title_text \"Premium Crew\"", host.Screen());

				Assert.Null(host.Click("crew_primary(Clone)/primary_button"));
				// its buttons show once the reveal is over
				Assert.DoesNotContain("continueBtn", host.Screen());
				host.Wait(10);
				Assert.Contains("PurchaseResultsPanel [panel Store]", host.Screen());
				// From 120 dilithium the bundle costs 90, leaving 30. A second buy then needs 90 −
				// 30 = 60 more, so the store offers a dilithium listing for real money and the
				// balance stays at 30.
				Assert.Equal(30, Wallet(host, "premium_purchasable"));
				Assert.NotNull(Game(host).Store.Find("crew", c => JsonData.Str(c, "symbol") == "riker_crew"));
				// The new crew must also reach the account model with its action set, not only the
				// client store.
				Assert.Contains(Account.Instance.character.crew, c => c.symbol == "riker_crew" && c.action != null);

				Assert.Null(host.Click("PurchaseResultsPanel/displayPurchaseBtn/continueBtn"));
				Assert.Null(host.Click("crew_primary(Clone)/primary_button"));
				string screen = host.Screen();
				Assert.Contains("initialTxt \"You need 60 more Dilithium.\"", screen);
				Assert.Contains("title_text \"100 Dilithium\"", screen);
				Assert.Contains("rewardName \"100 Dilithium\"", screen);
				Assert.Contains("actionTxt \"$4.99\"", screen);
				Assert.Equal(30, Wallet(host, "premium_purchasable"));
			}
		}

		// A pack holds three crew to choose from: the one chosen joins the crew.
		[Fact]
		public void APackBoughtForDilithiumGivesTheOneOfItsThreeCrewThatIsChosen()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnShop"));
				Assert.Null(host.Click("pack_primary(Clone)/primary_button"));
				host.Wait(5);
				string choice = host.Screen();
				Assert.Contains("crewName \"Worf\"", choice);
				Assert.Contains("crewName \"Kira\"", choice);
				// While the choice is open the character holds one open pack, and choosing empties
				// the list.
				Assert.Single(JsonData.Arr(Game(host).Character, "open_packs"));

				// The selection button numbered 2 picks the crew checked below, and one of the
				// crew not chosen is checked to be absent from the store.
				Assert.Null(host.Click("pickThreeCanvas/selectionBtn#2"));
				host.Wait(5);

				string screen = host.Screen();
				Assert.Contains("rewardName \"Odo\"", screen);
				Assert.DoesNotContain("pickThreeCanvas", screen);
				// The pack costs 60: 120 − 60 = 60.
				Assert.Equal(60, Wallet(host, "premium_purchasable"));
				Assert.Empty(JsonData.Arr(Game(host).Character, "open_packs"));
				Assert.NotNull(Game(host).Store.Find("crew", c => JsonData.Str(c, "symbol") == "odo_crew"));
				// with his ship action, for a battle station
				Assert.Equal("Shapeshift", Account.Instance.character.crew.Find(c => c.symbol == "odo_crew").action.name);
				Assert.Null(Game(host).Store.Find("crew", c => JsonData.Str(c, "symbol") == "kira_crew"));

				// the new officer's tutorial: Odo introduces himself and shows the store's special offer
				Assert.Contains("characterNameTxt \"Odo\"", screen);
				// Continuing the tutorial character leads, after two seconds, to the store's
				// special offer.
				Assert.Null(host.Click("TutorialTooltipPanel/characterGroup/characterContinueBtn"));
				host.Wait(2);
				Assert.Contains("title_text \"Captain's Kit\"", host.Screen());
			}
		}

		// The HUD's special offer, for dilithium, sells as many as its purchase limit.
		[Fact]
		public void TheHudsSpecialOfferIsBoughtForDilithiumUpToItsLimit()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("specialOfferPopup/mainBtn"));
				Assert.Contains("title_text \"Captain's Kit\"", host.Screen());
				Assert.Null(host.Click("offer_primary(Clone)/primary_button"));
				host.Wait(10);

				Assert.Contains("PurchaseResultsPanel [panel Store]", host.Screen());
				// The offer costs 50 (120 − 50 = 70) and brings the training item to quantity 15.
				// After this one buy its button reads Purchased and is off, so its limit is
				// reached.
				Assert.Equal(70, Wallet(host, "premium_purchasable"));
				Assert.Equal(15, JsonData.Int(Game(host).Store.Find("item", i => JsonData.Str(i, "symbol") == "training_basic"), "quantity"));

				Assert.Null(host.Click("PurchaseResultsPanel/displayPurchaseBtn/continueBtn"));
				string again = host.Screen();
				Assert.Contains("actionTxt \"Purchased\"", again);
				Assert.Contains("primary_button [button, off]", again);
			}
		}

		// The adaptive offer and the season's premium pass sell for real money, which nobody pays here.
		[Fact]
		public void TheAdaptiveOfferAndTheSeasonPassForRealMoneyAreCancelledUnpaid()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("adaptiveOfferPopup/mainBtn"));
				Assert.Null(host.Click("adaptive_offer_3x2(Clone)/primary_button"));
				// The real-money click ends at once. The server's transaction is cancelled, the
				// wallet stays at 120 and the offer keeps 1 remaining purchase.
				Assert.Contains("titleTxt \"Purchase cancelled\"", host.Screen());
				Assert.Equal("cancelled", JsonData.Str(host.Server.World.First("payment_transaction"), "state"));
				Assert.Equal(120, Wallet(host, "premium_purchasable"));
				Assert.Equal(1, JsonData.Int(JsonData.Obj(Game(host).Player, "adaptive_offer"), "purchases_remaining"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				Assert.Null(host.Click("SpecialOfferPanel/storeCloseButton"));

				Assert.Null(host.Click("HUD/btnActivities"));
				Assert.Null(host.Click("ActivitiesPanel/_seasonTab"));
				Assert.Contains("_buttonText \"$9.99\"", host.Screen());
				Assert.Null(host.Click("_premiumTierOfferDisplay/_buyButton/_button"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				Assert.Contains("titleTxt \"Purchase cancelled\"", host.Screen());
				// The season pass likewise ends cancelled and claims no entitlement.
				Assert.Empty(JsonData.Arr(JsonData.Obj(Game(host).Player, "entitlements"), "claimed"));
			}
		}

		// A test pays the season pass: its entitlement is claimed and the premium track unlocks.
		[Fact]
		public void APaidSeasonPassUnlocksThePremiumTrack()
		{
			using (var host = Started())
			{
				// Both sides are armed: the purchase layer pays the next purchase of that listing
				// with the receipt, and the server accepts the next payment. Then the entitlement
				// is claimed and the offer display goes away.
				Unibiller.PayNextPurchase("season_1_premium_pass", "receipt-9");
				host.Server.Purchases.PayNext();
				Assert.Null(host.Click("HUD/btnActivities"));
				Assert.Null(host.Click("ActivitiesPanel/_seasonTab"));
				Assert.Null(host.Click("_premiumTierOfferDisplay/_buyButton/_button"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(2);

				var claimed = (JsonObject)JsonData.Arr(JsonData.Obj(Game(host).Player, "entitlements"), "claimed")[0];
				Assert.Equal("season_1_premium_pass", JsonData.Str(claimed, "symbol"));
				Assert.DoesNotContain("_premiumTierOfferDisplay", host.Screen());
			}
		}

		[Fact]
		public void AnHonorHallPurchaseTakesItsHonorAndBuyingAgainWithTooLittleHonorLeftIsRefused()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnShop"));
				Assert.Null(host.Click("StoreFront/honorBtn"));
				Assert.Null(host.Click("characterContinueBtn"));
				Assert.Null(host.Click("honor_primary_1x1(Clone)/primary_button"));
				host.Wait(10);

				Assert.Contains("costTxt \"500 Honor\"", host.Screen());
				// The purchase costs 500 and leaves 300 honor, so the second try with 300 is
				// refused and both the balance and the item quantity stay the same.
				Assert.Equal(300, Wallet(host, "honor"));
				var citations = Game(host).Store.Find("item", i => JsonData.Str(i, "symbol") == "honorable_citation_quality2");
				Assert.Equal(1, JsonData.Int(citations, "quantity"));

				Assert.Null(host.Click("summonAgainBtn/button"));

				string shortage = host.Screen();
				Assert.Contains("initialTxt \"You do not have enough Honor.", shortage);
				// no video offered here: its container is hidden
				Assert.DoesNotContain("watchVideoBtn", shortage);
				Assert.Equal(300, Wallet(host, "honor"));
				Assert.Equal(1, JsonData.Int(citations, "quantity"));
			}
		}

		[Fact]
		public void CreditsAreExchangedForDilithiumOnceADayAndTheLimitLeadsToTheVipBenefits()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("topHudBar/creditsBtn"));
				// The exchange turns 10 dilithium into 1000 credits (25000 → 26000, 120 → 110). A
				// second try hits the limit of one a day, and confirming that popup opens the VIP
				// panel with no further exchange.
				Assert.Contains("exchangeLimitTxt \"Exchanges today: 0 of 1\"", host.Screen());
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));

				Assert.Equal(26000, Wallet(host, "money"));
				Assert.Equal(110, Wallet(host, "premium_purchasable"));

				Assert.Null(host.Click("topHudBar/creditsBtn"));
				Assert.Contains("titleTxt \"Credits exchange limit reached\"", host.Screen());
				Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));

				string screen = host.Screen();
				Assert.Contains("VipPanel [panel Panel]", screen);
				Assert.Contains("vipLevelText \"VIP 0\"", screen);
				Assert.Contains("vipLevel \"Level3\"", screen);
				Assert.Contains("- +10 crew slots", screen);
				Assert.Equal(26000, Wallet(host, "money"));
			}
		}

		[Fact]
		public void TheDaboWheelSpinsForItsCostAndHandsOutItsNextPrize()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnShop"));
				// the Dabo cell offers no video: its container is hidden
				Assert.DoesNotContain("watchVideoBtn", host.Screen());
				Assert.Null(host.Click("DaboStorePrefab(Clone)/spin_button"));
				string wheel = host.Screen();
				Assert.Contains("featureName \"Leeta\"", wheel);
				Assert.Contains("costTxt \"1000 Credits\"", wheel);
				Assert.Null(host.Find("DaboWheelPanel/jackpotRewardItem"));
				Assert.Null(host.Find("DaboWheelPanel/otherRewardItem"));

				// One spin costs 1000 credits. 25000 − 1000 plus the first prize ends at 26500,
				// and only the first drop is marked claimed.
				Assert.Null(host.Click("spinAgainGroup/spinBtn/button"));
				host.Wait(10);

				Assert.Equal(26500, Wallet(host, "money"));
				var drops = JsonData.Arr(Game(host).Store.First("dabo"), "drops");
				Assert.True(JsonData.Bool((JsonObject)drops[0], "claimed"));
				Assert.False(JsonData.Bool((JsonObject)drops[1], "claimed"));
				Assert.Contains("creditsTxt \"26500\"", host.Screen());
			}
		}

		// The server grants one ad of a campaign per period, until the ads console resets the limits.
		[Fact]
		public void AFreeDaboSpinIsAWatchedVideoThatTheServerGrantsOncePerPeriodUntilTheAdsAreReset()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnShop"));
				Assert.Null(host.Click("DaboStorePrefab(Clone)/spin_button"));
				Assert.Null(host.Click("DaboWheelPanel/spinWithAdButton"));
				// The ad spin waits out the ad plus ten seconds. It costs nothing, so the balance
				// is 25000 plus the first prize, 27500.
				host.Wait(VideoAdProvider.AdSeconds + 10);

				Assert.Equal(27500, Wallet(host, "money"));
				Assert.DoesNotContain("spinWithAdButton", host.Screen());
				bool refused = false;
				// A spin request sent straight through the messages after the ad button is gone
				// must reach the failure callback and leave the balance unchanged.
				DaboMessages.Spin(r => { }, r => refused = true, true);
				host.Wait(1);
				Assert.True(refused);
				Assert.Equal(27500, Wallet(host, "money"));

				// The ads console command resets the limits and brings the button back, and the
				// next ad spin claims the second drop.
				Assert.Equal("Video Ad Reset sent", host.Command("ads reset"));
				Assert.Contains("spinWithAdButton [button]", host.Screen());
				Assert.Null(host.Click("DaboWheelPanel/spinWithAdButton"));
				host.Wait(VideoAdProvider.AdSeconds + 10);
				Assert.True(JsonData.Bool((JsonObject)JsonData.Arr(Game(host).Store.First("dabo"), "drops")[1], "claimed"));
			}
		}

		[Fact]
		public void AnAntiMacroQuestionStaysUpUntilTheRightCrewIsChosen()
		{
			using (var host = Started())
			{
				// The right index is read from the server's question. (answer + 1) % 3 picks a
				// different one of the three buttons, for example button 0 when the answer is 2,
				// and the popup stays up.
				int answer = JsonData.Int(host.Server.World.First("anti_macro_question"), "answer_index");
				Assert.Equal("fetching antimacro question...", host.Command("antimacro question"));
				Assert.Contains("AntiMacroPopup [panel Confirmations]", host.Screen());
				host.Wait(2);

				Assert.Null(host.Click("AntiMacroPopup/answerButtons" + (answer + 1) % 3));
				host.Wait(3);
				Assert.Contains("AntiMacroPopup [panel Confirmations]", host.Screen());

				Assert.Null(host.Click("AntiMacroPopup/answerButtons" + answer));
				host.Wait(5);
				Assert.DoesNotContain("AntiMacroPopup", host.Screen());
				// The right answer closes the popup and removes the character's pending flag.
				Assert.False(Game(host).Character.ContainsKey("anti_macro_pending"));
			}
		}

		// Real money goes through the phone's app store, which nobody pays here: the transaction begun on the server is
		// cancelled while the loading panel waits, and nothing is given.
		[Fact]
		public void ADilithiumBundleForRealMoneyIsCancelledUnpaidAndGivesNothing()
		{
			using (var host = Started())
			{
				bool loadingWhileTheStoreAnswers = false;
				// The failure handler records whether the loading panel was active at that moment;
				// after the flow ends, that panel must be gone.
				Unibiller.onPurchaseFailed += e => loadingWhileTheStoreAnswers = UIMgr.Instance.FindPanel<LoadingServerPanel>().gameObject.activeInHierarchy;
				Assert.Null(host.Click("topHudBar/dilithiumBtn"));
				Assert.Contains("actionTxt \"$4.99\"", host.Screen());

				Assert.Null(host.Click("currency_primary(Clone)/primary_button"));

				Assert.True(loadingWhileTheStoreAnswers);
				string screen = host.Screen();
				Assert.Contains("titleTxt \"Purchase cancelled\"", screen);
				Assert.DoesNotContain("LoadingServerPanel", screen);
				var transaction = host.Server.World.First("payment_transaction");
				// The server's transaction names the listing and ends cancelled, and dilithium
				// stays at 120.
				Assert.Equal("dilithium_small", JsonData.Str(transaction, "listing"));
				Assert.Equal("cancelled", JsonData.Str(transaction, "state"));
				Assert.Equal(120, Wallet(host, "premium_purchasable"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
			}
		}

		// Only a test pays: a paid purchase that the server does not deliver yet waits on the phone, and the next
		// start delivers it.
		[Fact]
		public void APaidDilithiumBundleWaitsOnThePhoneUntilTheServerDeliversIt()
		{
			using (var host = Started())
			{
				// Only the purchase layer is paid, so the server does not deliver. The screen
				// reports a failure and the receipt is kept in PlayerPrefs under
				// payments.unfulfilled.
				Unibiller.PayNextPurchase("dilithium_small", "receipt-7");
				Assert.Null(host.Click("topHudBar/dilithiumBtn"));
				Assert.Null(host.Click("currency_primary(Clone)/primary_button"));

				Assert.Contains("titleTxt \"Purchase failed\"", host.Screen());
				Assert.Equal(120, Wallet(host, "premium_purchasable"));
				Assert.Contains("receipt-7", PlayerPrefs.GetString("payments.unfulfilled"));

				// Once the server accepts the next payment, a forced restart and settling deliver
				// it. 120 + 100 = 220, the transaction is fulfilled and the receipt is removed.
				host.Server.Purchases.PayNext();
				GameInit.ForceRestart(true);
				host.Settle();

				Assert.Equal(220, Wallet(host, "premium_purchasable"));
				Assert.Equal("fulfilled", JsonData.Str(host.Server.World.First("payment_transaction"), "state"));
				Assert.DoesNotContain("receipt-7", PlayerPrefs.GetString("payments.unfulfilled"));
			}
		}
	}
}
