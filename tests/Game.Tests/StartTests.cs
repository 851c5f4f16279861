using Stubs.Player;
using Xunit;

namespace Game.Tests
{
	// The start, as a user sees it: the game signs in against the server stand-in and reaches the main HUD.
	public class StartTests : EngineTest
	{
		[Fact]
		public void StartSignsInAsAGuestAndPlayReachesTheMainHud()
		{
			using (var host = new Host())
			{
				// Start stops on the sign-in panel; the HUD is reached only after play, the
				// message of the day and the offer are passed in this order.
				host.Start();
				string signIn = host.Screen();
				Assert.Contains("AutoSignInPanel [panel Fullscreen]", signIn);
				Assert.Contains("playBtn [button]", signIn);

				// A null from Click is what each step takes as the click having gone through.
				Assert.Null(host.Click("playBtn"));
				// the message of the day greets the captain on the way in, with its news
				string motd = host.Screen();
				Assert.Contains("MOTDPanel [panel Popup]", motd);
				Assert.Contains("titleTxt \"Welcome back, Captain\"", motd);
				Assert.Contains("subjectTxt \"The Season of the Borg has begun\"", motd);
				// The Read more item is placed as a clone, so it is not found at its prefab path
				// under the panel and is clicked by its clone name.
				Assert.Null(host.Find("MOTDPanel/additionalPrefab"));
				Assert.Null(host.Click("additionalPrefab(Clone)[Read more]/actionButton"));
				Assert.Contains("https://news.example/season-of-the-borg", UnityEngine.EngineLoop.openedUrls);
				Assert.Null(host.Click("MOTDPanel/closeButton"));
				// then the adaptive offer, for real money, pops up once
				string offer = host.Screen();
				Assert.Contains("SpecialOfferPanel [panel Store]", offer);
				Assert.Contains("title_text \"Starter Pack\"", offer);
				Assert.Contains("actionTxt \"$9.99\"", offer);
				Assert.Null(host.Click("SpecialOfferPanel/storeCloseButton"));

				string hud = host.Screen();
				Assert.Contains("HUD [panel Hud]", hud);
				Assert.DoesNotContain("AutoSignInPanel", hud);
				Assert.DoesNotContain("ErrorPanel", hud);
				// Only the prefix is checked; whatever follows "Guest " is left open.
				Assert.Contains("txtPlayerName \"Guest ", hud);
				Assert.Contains("creditsTxt \"25000\"", hud);
				Assert.Contains("txtOrbitalName \"ShiKahr\"", hud);
				// the HUD keeps its special offer and the adaptive one
				Assert.Contains("specialOfferGroup/specialOfferPopup", hud);
				Assert.Contains("titleTxt \"Captain's Kit\"", hud);
				Assert.Contains("adaptiveOfferGroup/adaptiveOfferPopup", hud);
			}
		}

		[Fact]
		public void SigningInWithAWrongPasswordIsRefused()
		{
			using (var host = new Host())
			{
				host.Start();
				// These clicks only clear the way to the HUD; their results are not asserted.
				host.Click("playBtn");
				host.Click("MOTDPanel/closeButton");
				host.Click("SpecialOfferPanel/storeCloseButton");
				host.Click("HUD/btnTutorialMenu");
				Assert.Null(host.Type("SwitchAccountPanel(Clone)/emailField", "captain@example.com"));
				Assert.Null(host.Type("SwitchAccountPanel(Clone)/passwordField", "not-the-password"));

				host.Click("SwitchAccountPanel(Clone)/submitBtn");

				string screen = host.Screen();
				Assert.Contains("Title \"Invalid Credentials\"", screen);
				// The refused sign-in leaves the guest signed in.
				Assert.Contains("txtPlayerName \"Guest ", screen);
			}
		}
	}
}
