using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The tutorials (area 21) as a user meets them through the Player against the server stand-in: a served tutorial
	// entered on its event, its dialog, its saved state; the reset; the auto-runner.
	public class TutorialJobTests : JobTest
	{
		/// <summary>
		/// Returns the saved state of the named tutorial, or null when the character has no entry
		/// for it.
		/// </summary>
		static string SavedState(Host host, string symbol)
		{
			foreach (var entry in JsonData.Arr(Game(host).Character, "tutorials"))
			{
				if (JsonData.Str(entry as JsonObject, "symbol") == symbol)
				{
					return JsonData.Str(entry as JsonObject, "state");
				}
			}
			return null;
		}

		[Fact]
		public void TheHonorHallTutorialSpeaksOnTheFirstVisitOnlyAndIsSavedAsCompleted()
		{
			using (var host = Started())
			{
				Assert.Equal("start", SavedState(host, "honor_hall"));

				Assert.Null(host.Click("HUD/btnShop"));
				Assert.Null(host.Click("StoreFront/honorBtn"));
				string dialog = host.Screen();
				Assert.Contains("TutorialTooltipPanel [panel TutorialTooltip]", dialog);
				Assert.Contains("characterNameTxt \"Quark\"", dialog);
				// The intro state is saved while the dialog is still up, before it is closed.
				Assert.Equal("intro", SavedState(host, "honor_hall"));

				Assert.Null(host.Click("TutorialTooltipPanel/characterGroup/characterContinueBtn"));
				Assert.DoesNotContain("TutorialTooltipPanel", host.Screen());
				Assert.Equal("completed", SavedState(host, "honor_hall"));

				// On a second visit the completed tutorial shows no dialog.
				Assert.Null(host.Click("HonorStorePanel/mainStoreBtn"));
				Assert.Null(host.Click("StoreFront/honorBtn"));
				string again = host.Screen();
				Assert.Contains("HonorStorePanel [panel Store]", again);
				Assert.DoesNotContain("TutorialTooltipPanel", again);
			}
		}

		// The captain's log enters on the game's start; at the next start the states whose conditions are met (the first
		// mission done, at ShiKahr, no pack to choose from) catch up, and the state reached reminds of The Cure.
		[Fact]
		public void TheCaptainsLogCatchesUpAtTheNextStartAndRemindsOfTheEpisodesQuest()
		{
			using (var host = Started())
			{
				Assert.Equal("aboard", SavedState(host, "captains_log"));

				// The catch-up is checked on this second start, not on the first.
				GameInit.ForceRestart(true);
				host.Settle();
				Assert.Null(host.Click("playBtn"));
				Assert.Null(host.Click("MOTDPanel/closeButton"));

				// the honor hall not visited yet, the log stops before its state
				Assert.Equal("packs_chosen", SavedState(host, "captains_log"));
				string screen = host.Screen();
				Assert.Contains("TravelConfirmationPopup [panel PopupInner]", screen);
				Assert.Contains("txtInfo \"Travel to Vulcan Orbit?\"", screen);
				Assert.Null(host.Click("TravelConfirmationPopup/btnEngage"));
				host.Wait(10);
				Assert.Contains("titleTxt \"The Cure\"", host.Screen());
			}
		}

		[Fact]
		public void ResettingTheGameSignsInAsANewGuestAndAsksForARestart()
		{
			using (var host = Started())
			{
				// Kept to show that the reset signs in as a different account.
				long before = Account.Instance.dbid;
				// the reset panel as the tutorial's scene holds it, on its own layer
				var panel = Object.Instantiate(Resources.Load<TutorialResetPanel>("Panels/TutorialResetPanel"));
				panel.Open();
				host.Settle();

				Assert.Null(host.Click("TutorialResetPanel(Clone)/resetBtn"));
				Assert.Contains("messageTxt \"Are you sure you want to reset the game?\"", host.Screen());
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));

				string screen = host.Screen();
				Assert.Contains("Title \"Account Switched\"", screen);
				Assert.NotEqual(before, Account.Instance.dbid);
				Assert.NotNull(Game(host));
			}
		}

		[Fact]
		public void TheAutoRunnerPressesPlayOnceTheGameHasLoadedAndContinuesATutorialDialog()
		{
			// Enable is a static switch, turned off in finally so a failing assertion does not
			// leave it on for later tests.
			TutorialRunner.Enable(true);
			try
			{
				using (var host = new Host())
				{
					host.Start();
					// No click on play: the runner presses it once the game has loaded.
					host.Wait(15);
					Assert.Null(host.Click("MOTDPanel/closeButton"));
					Assert.Null(host.Click("SpecialOfferPanel/storeCloseButton"));

					string screen = host.Screen();
					Assert.Contains("HUD [panel Hud]", screen);
					Assert.DoesNotContain("AutoSignInPanel", screen);

					Assert.Null(host.Click("HUD/btnShop"));
					Assert.Null(host.Click("StoreFront/honorBtn"));
					// The runner continues the dialog, so the tutorial completes without a click.
					host.Wait(5);
					Assert.DoesNotContain("TutorialTooltipPanel", host.Screen());
					Assert.Equal("completed", SavedState(host, "honor_hall"));
				}
			}
			finally
			{
				TutorialRunner.Enable(false);
			}
		}
	}
}
