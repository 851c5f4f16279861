// Stand-in for the automation server that the game's own automation tests ask (the `automation_server` setting):
// automation/crew_to_test answers, as plain text, the symbol of the crew member that Crewtest tests, from the world's
// "automation" data.
namespace Stubs.Server.Handlers
{
	public sealed class AutomationArea : IArea
	{
		public void Register(GameServer server)
		{
			server.Router.GameOpen("GET", "automation/crew_to_test", CrewToTest);
		}

		static Reply CrewToTest(Request request)
		{
			var symbol = JsonData.Str(request.Server.World.First("automation"), "crew_to_test");
			return symbol == null ? Reply.Message(404, "No crew is named for the automation tests.") : Reply.Plain(symbol);
		}
	}
}
