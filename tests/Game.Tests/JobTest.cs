using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// A job as a user does it: the Player started against the server stand-in (its data files, or a changed copy of
	// them) and signed in, on the main HUD.
	public abstract class JobTest : EngineTest
	{
		// The server's state of the signed-in player.
		protected static PlayerState Game(Host host)
		{
			return host.Server.FindPlayer(Account.Instance.dbid);
		}

		// How many exceptions (or logs of the kind named) the game logs while the steps run (the event system and the frame
		// loop log and go on).
		protected static int ExceptionsDuring(System.Action steps, UnityEngine.LogType kind = UnityEngine.LogType.Exception)
		{
			int exceptions = 0;
			// Only logs of the kind asked for count; the handler stays attached just while the
			// steps run.
			UnityEngine.Application.LogCallback count = (condition, stackTrace, type) => exceptions += type == kind ? 1 : 0;
			UnityEngine.Application.logMessageReceived += count;
			try
			{
				steps();
			}
			finally
			{
				// Unsubscribed in finally, so a step that throws leaves no counter on the log to
				// count into later tests.
				UnityEngine.Application.logMessageReceived -= count;
			}
			return exceptions;
		}

		protected static Host Started(ServerDataCopy data = null)
		{
			var host = new Host();
			host.Start(0, data == null ? null : data.Folder);
			Assert.Null(host.Click("playBtn"));
			// the message of the day greets the captain, then the adaptive offer pops up: both closed
			Assert.Null(host.Click("MOTDPanel/closeButton"));
			Assert.Null(host.Click("SpecialOfferPanel/storeCloseButton"));
			return host;
		}
	}
}
