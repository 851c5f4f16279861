using System;
using System.IO;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Start, sign-in and account state (area 1), the account's server paths (area 2), and the menu and settings
	// (area 5), as a user does them through the Player against the server stand-in.
	public class AccountJobTests : JobTest
	{
		/// <summary>
		/// Opens the menu and then the settings panel. Both clicks must succeed, so a test that
		/// calls this starts from the settings panel.
		/// </summary>
		static void OpenSettings(Host host)
		{
			Assert.Null(host.Click("HUD/btnMenu"));
			Assert.Null(host.Click("MenuPanel/settingsButton"));
		}

		[Fact]
		public void TheMenusHelpCenterButtonOpensTheHelpCenter()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnMenu"));
				Assert.Null(host.Click("MenuPanel/helpCenterButton"));
				// The button shows nothing on screen, so the test checks the address recorded in
				// EngineLoop.openedUrls.
				Assert.Contains("https://helpcenter.example/hc/en-us", UnityEngine.EngineLoop.openedUrls);
			}
		}

		[Fact]
		public void ALaunchMessageIsShownBeforeSignIn()
		{
			using (var data = new ServerDataCopy())
			{
				File.WriteAllText(Path.Combine(data.Folder, "zz_launch.json"), "{\"scope\": \"world\", \"launch_message\": [{\"id\": 1, \"title\": \"Scheduled maintenance\", \"text\": \"The servers go down at noon.\"}]}");
				using (var host = new Host())
				{
					// The host is started by hand rather than through Started(), and the screen is
					// read right after Start with no click, so the message is checked on the first
					// screen.
					host.Start(0, data.Folder);

					string screen = host.Screen();
					Assert.Contains("\"Scheduled maintenance\"", screen);
					Assert.Contains("\"The servers go down at noon.\"", screen);
				}
			}
		}

		[Fact]
		public void SigningInToAnAccountWithAGameSwitchesToThatGame()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnTutorialMenu"));
				Assert.Null(host.Type("SwitchAccountPanel(Clone)/emailField", "captain@example.com"));
				Assert.Null(host.Type("SwitchAccountPanel(Clone)/passwordField", "enterprise"));
				// Submitting valid credentials of another account first asks for confirmation;
				// nothing is switched until the popup is confirmed.
				Assert.Null(host.Click("SwitchAccountPanel(Clone)/submitBtn"));
				Assert.Contains("\"Starforge Account\"", host.Screen());

				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));

				string screen = host.Screen();
				Assert.Contains("\"Account Switched\"", screen);
				Assert.Contains("txtPlayerName \"Captain Reyes\"", screen);
				// The client's own account object must now carry the other account's dbid, not
				// only the screen.
				Assert.Equal(1001, Account.Instance.dbid);
			}
		}

		[Fact]
		public void CreatingAnAccountFromTheSettingsMakesTheGuestThatAccount()
		{
			using (var host = Started())
			{
				// The guest's dbid is kept from before the form is sent. The identity found
				// afterwards must carry that same dbid, which shows the guest became the account
				// rather than a new one being made.
				long guest = Account.Instance.dbid;
				OpenSettings(host);
				Assert.Null(host.Click("SettingsPanel/createAccountBtn"));
				Assert.Null(host.Type("UpdateAccountPanel(Clone)/emailField", "newcaptain@example.com"));
				Assert.Null(host.Type("UpdateAccountPanel(Clone)/passwordField", "warp9"));

				Assert.Null(host.Click("UpdateAccountPanel(Clone)/submitBtn"));

				Assert.Contains("ConfirmationPopupPanel", host.Screen());
				var identity = host.Server.Platform.FindByLogin("newcaptain@example.com");
				Assert.NotNull(identity);
				Assert.Equal(guest, identity.dbid);
				Assert.Equal("warp9", identity.password);
			}
		}

		[Fact]
		public void CreatingAnAccountShowsWhatIsWrongWithTheForm()
		{
			using (var host = Started())
			{
				OpenSettings(host);
				Assert.Null(host.Click("SettingsPanel/createAccountBtn"));
				Assert.Null(host.Type("UpdateAccountPanel(Clone)/emailField", "notanemail"));
				Assert.Null(host.Type("UpdateAccountPanel(Clone)/passwordField", "warp9"));
				Assert.Null(host.Click("UpdateAccountPanel(Clone)/submitBtn"));
				// An address without the right form is refused by the client with this message.
				// The error panel is closed before the email is retyped.
				Assert.Contains("ErrorLabel \"Please verify the following errors.\\n - Enter a valid email address. \\n\"", host.Screen());
				Assert.Null(host.Click("ErrorPanel(Clone)/CloseButton"));

				Assert.Null(host.Type("UpdateAccountPanel(Clone)/emailField", "captain@example.com"));
				Assert.Null(host.Click("UpdateAccountPanel(Clone)/submitBtn"));

				// An address the platform already has gives this second message. The final check
				// shows that the bad address never reached the platform.
				Assert.Contains(" - An account with this email already exists. ", host.Screen());
				Assert.Null(host.Server.Platform.FindByLogin("notanemail"));
			}
		}

		// the HUD's notification counts
		static string[] Badges(string screen)
		{
			// Keeps the lines of a screen dump that hold a countTxt label, so that the badge
			// counts of two screens can be compared as arrays.
			return Array.FindAll(screen.Split('\n'), line => line.Contains("countTxt"));
		}

		[Fact]
		public void ChangingTheLanguageTellsTheServerAndRestartsTheGame()
		{
			using (var host = Started())
			{
				// The screen of the first start is kept, so its badges can be matched against
				// those after the restart.
				string firstStart = host.Screen();
				OpenSettings(host);
				Assert.Null(host.Click("SettingsPanel/germanToggle"));
				string confirm = host.Screen();
				Assert.Contains("messageTxt \"Change the language to German?\"", confirm);
				Assert.Contains("englishToggle [toggle off]", confirm);
				var game = Game(host);

				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));

				// The language reaches the server's player record as "de". The game then returns
				// to the sign-in panel, with no HUD.
				Assert.Equal("de", JsonData.Str(game.Player, "lang"));
				string screen = host.Screen();
				Assert.Contains("AutoSignInPanel [panel Fullscreen]", screen);
				Assert.DoesNotContain("HUD [panel Hud]", screen);

				// the restart gives the same game as a first start, its panels loading as they did
				Assert.Null(host.Click("playBtn"));
				Assert.Null(host.Click("MOTDPanel/closeButton"));
				// at this start the captain's log asks to go on with The Cure
				Assert.Null(host.Click("TravelConfirmationPopup/btnCancel"));
				// The badge lines must equal those of the first start, so the restart loaded the
				// same counts.
				Assert.Equal(Badges(firstStart), Badges(host.Screen()));
				Assert.Null(host.Click("HUD/btnCrew"));
				Assert.Contains("CrewDetailsPanel [panel", host.Screen());
			}
		}

		[Fact]
		public void BackFromTheBackgroundTheGameReadsItsEventsAgain()
		{
			using (var host = Started())
			{
				// the event moves on while the app is away
				Game(host).Store.All("event")[0]["victory_points"] = 450;

				host.Background(1f);

				Assert.Equal(450, Account.Instance.character.events[0].victory_points);
				Assert.Contains("HUD [panel Hud]", host.Screen());
			}
		}

		[Fact]
		public void BackAfterTheIdlePeriodTheGameStartsAgain()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("player.json", root => JsonData.Obj(JsonData.Obj(root, "player"), "environment")["background_idle_period"] = 1);
				using (var host = Started(data))
				{
					// Background(2f) is longer than the idle period of 1 set in the data, so the
					// game goes back to the sign-in panel instead of the HUD.
					host.Background(2f);

					string screen = host.Screen();
					Assert.Contains("AutoSignInPanel [panel Fullscreen]", screen);
					Assert.DoesNotContain("HUD [panel Hud]", screen);
				}
			}
		}

		[Fact]
		public void TheCreditsOpenFromTheSettings()
		{
			using (var host = Started())
			{
				OpenSettings(host);

				Assert.Null(host.Click("SettingsPanel/gameCreditsBtn"));

				string screen = host.Screen();
				Assert.Contains("STTCreditsPanel [panel", screen);
				// The credits replace the settings panel rather than opening over it.
				Assert.DoesNotContain("SettingsPanel [panel", screen);
			}
		}

		[Fact]
		public void RenamingTheCaptainOnTheCaptainsPageShowsTheNewName()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("playerContainer/btnCharPanel"));
				Assert.Null(host.Type("CharacterPanel/characterNameInput", "Captain Sisko"));

				Assert.Null(host.Click("CharacterPanel/nameSubmitBtn"));

				// The new name must reach the server's character record and both labels on screen:
				// the captain page and the HUD.
				Assert.Equal("Captain Sisko", JsonData.Str(Game(host).Character, "display_name"));
				string screen = host.Screen();
				Assert.Contains("captainName \"Captain Sisko\"", screen);
				Assert.Contains("txtPlayerName \"Captain Sisko\"", screen);
			}
		}

		[Fact]
		public void TheMessageOfTheDayOpensFromACampaignsDeepLink()
		{
			using (var host = Started())
			{
				// The command stands for a campaign's custom action asking to go to the
				// message-of-the-day panel. Its reply must be this text, and the popup must then
				// show the title and body from the server data.
				Assert.Equal("Custom action handled", host.Command("swrve customaction \"goto MOTDPanel\""));

				string screen = host.Screen();
				Assert.Contains("MOTDPanel [panel Popup]", screen);
				Assert.Contains("titleTxt \"Welcome back, Captain\"", screen);
				Assert.Contains("bodyTxt \"The stand-in server is standing by.\"", screen);
			}
		}

		// After the first start-up the AppsFlyer SDK delivers the install's conversion data (an organic install's here),
		// which goes to the server with the player loaded.
		[Fact]
		public void TheInstallsAttributionGoesToTheServerAfterStartUp()
		{
			using (var host = Started())
			{
				// The wait gives the delayed conversion data time to arrive and be sent. The test
				// then reads it back as the JSON text stored in the player's attribution_data.
				host.Wait(2);

				var data = JsonData.Str(Game(host).Player, "attribution_data");
				Assert.Contains("\"af_status\":\"Organic\"", data);
				Assert.Contains("\"is_first_launch\":true", data);
			}
		}
	}
}
