using System.Linq;
using TrilleonAutomation;
using UnityEngine;
using Wenzil.Console;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
	public class AutomationTests : EngineTest
	{
		[Fact]
		public void TheConsoleRunsTheShuttleTestsOfTheirCategoryOnTheMaster()
		{
			AutomationMaster.Initialize();

			Assert.Equal("3 automation tests started.", ConsoleCommandsDatabase.ExecuteCommand("automation", "ShuttleTest"));
			for (int i = 0; i < 600 && AutomationMaster.Busy; i++)
			{
				EngineLoop.Frame();
			}

			Assert.False(AutomationMaster.Busy);
			var results = AutomationMaster.Results;
			Assert.Equal(new[] { "ShuttleTest_StartShuttle", "ShuttleTest_EndShuttle", "ShuttleTest_FactionUI" }, results.Select(r => r.TestName));
			Assert.All(results, r => Assert.Equal(TestStatus.Passed, r.Status));
			Assert.NotNull(AutomationMaster.StaticSelf.GetComponent<ShuttleTests>());
			Assert.EndsWith("3 passed, 0 failed, 0 skipped, 0 ignored", ConsoleCommandsDatabase.ExecuteCommand("automationresults"));
			Assert.StartsWith("No automation test matches Nothing", ConsoleCommandsDatabase.ExecuteCommand("automation", "Nothing"));
		}
	}
}
