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

		protected static Host Started(ServerDataCopy data = null)
		{
			var host = new Host();
			host.Start(0, data == null ? null : data.Folder);
			Assert.Null(host.Click("playBtn"));
			return host;
		}
	}
}
