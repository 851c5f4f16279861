using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// The mini games (area 23) as a user reaches them through the Player against the server stand-in.
	public class MiniGameJobTests : JobTest
	{
		[Fact]
		public void TheGameLaunchedFromTheSettingsLoadsItsLevelAndStartsTheCaptainAtLevelOne()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnMenu"));
				Assert.Null(host.Click("MenuPanel/settingsButton"));

				Assert.Null(host.Click("btnTheGame"));

				Assert.Contains("TheGameLauncherPanel [panel Fullscreen]", host.Screen());
				Assert.NotNull(UnityEngine.Object.FindObjectOfType<TheGame>());
				// The client's account and the server's state both hold level one.
				Assert.Equal(1, Account.Instance.character.tng_the_game_level);
				Assert.Equal(1, JsonData.Int(Game(host).Character, "tng_the_game_level"));
			}
		}
	}
}
