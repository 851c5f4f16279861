using System.Collections;
using Stubs.Player;
using Stubs.Server;
using TrilleonAutomation;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
	// The game's own automation tests (area 24), run from the in-game console through the Player against the server
	// stand-in, as a tester types them.
	public class AutomationJobTests : JobTest
	{
		/// <summary>
		/// This empty component only exists so a coroutine can be started: StartCoroutine needs a
		/// MonoBehaviour on a GameObject.
		/// </summary>
		class Runner : MonoBehaviour
		{
		}

		/// <summary>
		/// Polls at most 100 times, 10 seconds of game time each, so up to 1000 seconds. If the run
		/// is still busy after that, the test fails instead of reading partial results.
		/// </summary>
		static string RunToTheEnd(Host host)
		{
			for (int i = 0; i < 100 && AutomationMaster.Busy; i++)
			{
				host.Wait(10);
			}
			Assert.False(AutomationMaster.Busy);
			// The last line of the results reads "N passed, N failed, N skipped, N ignored".
			return host.Command("automationresults");
		}

		[Fact]
		public void TheConsoleRunsTheTimePortalsDaboTestWhichSpinsTheWheelUntilNoSpinIsLeft()
		{
			using (var host = Started())
			{

				Assert.Equal("1 automation tests started.", host.Command("automation TimePortal_Dabo_Spin_All_CanPurchase"));

				var results = RunToTheEnd(host);
				Assert.True(results.EndsWith("1 passed, 0 failed, 0 skipped, 0 ignored"), results);
				var dabo = Game(host).Store.First("dabo");
				Assert.Null(dabo["next_spin_cost"]);
				Assert.Contains(Account.Instance.character.crew, c => c.symbol == "leeta_crew" && c.action != null);
			}
		}

		[Fact]
		public void TheCrewtestGivesTheCrewMemberTheAutomationServerNames()
		{
			using (var host = Started())
			{
				Assert.Equal("11 automation tests started.", host.Command("automation Crewtest"));

				var results = RunToTheEnd(host);
				Assert.DoesNotContain("doesn't know what crew", results);
				Assert.NotNull(Game(host).Store.Find("crew", c => JsonData.Str(c, "symbol") == "riker_crew"));
			}
		}

		// The set-up gives dilithium, opens the daily gauntlet and gives five legendaries, the first test seeds the
		// gauntlet; a test under way is listed as running. The game's grant of experience is answered too.
		[Fact]
		public void TheGauntletTestsSetUpThroughTheServersAdminCallsAndOneUnderWayIsListedAsRunning()
		{
			using (var host = Started())
			{
				Assert.Equal("5 automation tests started.", host.Command("automation Gauntlet"));
				// Read straight after the start with no wait, so the first test is still under
				// way.
				Assert.Contains("Guantlet_CanJoin: Running", host.Command("automationresults"));

				var results = RunToTheEnd(host);
				Assert.DoesNotContain("admin call", results);
				Assert.DoesNotContain("Running", results);
				Assert.Equal(1120, JsonData.Long(Game(host).Player, "premium_purchasable"));
				Assert.NotNull(Game(host).Store.Find("crew", c => JsonData.Str(c, "symbol") == "riker_admiral_crew"));

				// A grant outside the automation run, sent through the game's own command path. It
				// raises the character's xp by 500.
				new GameObject("runner").AddComponent<Runner>().StartCoroutine(Q.game.commands.GrantPlayer(new Grant { Experience = 500 }));
				host.Wait(1);
				Assert.Equal(5900, JsonData.Long(Game(host).Character, "xp"));
			}
		}

		// Page objects find images by the name of the image shown: a missing image's blank carries that name.
		[Fact]
		public void AStoreImageIsFoundByTheNameOfTheImageItShows()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("topHudBar/dilithiumBtn"));

				Assert.NotNull(Q.help.ReturnChildWithImageName("store_dilithium_small", UIMgr.Instance.FindPanel<CurrencyStorePanel>().gameObject));
			}
		}
	}
}
