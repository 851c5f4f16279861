using Stubs.Player;
using Stubs.Server;
using TrilleonAutomation;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
	// The game's own automation tests (area 24), run from the in-game console through the Player against the server
	// stand-in, as a tester types them.
	public class AutomationJobTests : JobTest
	{
		[Fact]
		public void TheConsoleRunsTheTimePortalsDaboTestWhichSpinsTheWheelUntilNoSpinIsLeft()
		{
			using (var host = Started())
			{

				Assert.Equal("1 automation tests started.", host.Command("automation TimePortal_Dabo_Spin_All_CanPurchase"));
				for (int i = 0; i < 20 && AutomationMaster.Busy; i++)
				{
					host.Wait(10);
				}

				var results = host.Command("automationresults");
				Assert.True(results.EndsWith("1 passed, 0 failed, 0 skipped, 0 ignored"), results);
				var dabo = Game(host).Store.First("dabo");
				Assert.Null(dabo["next_spin_cost"]);
				Assert.Contains(Account.Instance.character.crew, c => c.symbol == "leeta_crew");
			}
		}
	}
}
