/*
 * Exercises platform services directly, without the UI: token-carrying HTTP requests to a
 * LocalServer, Config reads and overrides, the advertising identifier, the embedded login page's
 * token capture, in-game notification timers and LanguageManager lookups. Coroutines and timers
 * advance only when the test steps EngineLoop with Run, RunUntilIdle or Frame, so every wait in
 * these tests is explicit. Config values written by a test are cleared again in a finally block,
 * so later tests read the file defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using TalreRia;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PlatformTests : EngineTest
	{
		/// <summary>
		/// Has no members; it only gives the request coroutines a component to run on.
		/// </summary>
		class CoroutineHost : MonoBehaviour
		{
		}

		/// <summary>
		/// Fills an AccessToken through JsonSerializable with only its access_token key set; the
		/// requests below send it as the Bearer value of their Authorization header.
		/// </summary>
		static AccessToken Token(string value)
		{
			var token = new AccessToken();
			JsonSerializable.Deserialize(token, new Dictionary<string, object> { { "access_token", value } });
			return token;
		}

		[Fact]
		public void PlatformTokenRequestsCarryTheTokenAndTheirAnswerIsRead()
		{
			// The update path gets 200 with a user object, and any other path gets 404, so the
			// friend deletion further down is bound to fail.
			using (var platform = new LocalServer(r => r.path == "platform/api/user/update"
				? LocalServer.Answer(200, "{\"id\": 42, \"username\": \"kim\"}")
				: LocalServer.Answer(404, "{\"error\": \"no such friend\"}"), "platform/"))
			{
				var host = new GameObject("host").AddComponent<CoroutineHost>();
				// The @ in the email and the space in the password test form encoding: the body
				// assertion expects them as %40 and +.
				var update = new NameValueCollection { { "email", "kim@example.com" }, { "password.password1", "a b" } };
				Dictionary<string, object> user = null;
				host.StartCoroutine(new UserUpdateRequest(update).Perform(platform.host, Token("tok-1"), r => user = r, null));
				// Without stepping the loop the coroutine would not have finished, and user would
				// still be null at the asserts.
				EngineLoop.RunUntilIdle(10f);

				// Convert.ToInt64 compares the id whatever boxed integer type the JSON parser
				// produced.
				Assert.Equal(42L, Convert.ToInt64(user["id"]));
				var received = platform.Received();
				Assert.Equal("POST", received[0].method);
				Assert.Equal("Bearer tok-1", received[0].headers["Authorization"]);
				Assert.Equal("email=kim%40example.com&password.password1=a+b", received[0].body);

				WWW failed = null;
				// The success callback would set user back to null, so the later NotNull check
				// shows that only the failure callback ran for the 404.
				host.StartCoroutine(new FriendDestroyRequest("spock").Perform(platform.host, Token("tok-1"), r => user = null, w => failed = w));
				EngineLoop.RunUntilIdle(10f);

				received = platform.Received();
				Assert.Equal("platform/friend/spock", received[1].path);
				// The deletion is marked by the X-HTTP-Method-Override header; the request's own
				// verb is not checked here.
				Assert.Equal("DELETE", received[1].headers["X-HTTP-Method-Override"]);
				Assert.NotNull(failed);
				Assert.Contains("404", failed.error);
				Assert.NotNull(user);
			}
		}

		[Fact]
		public void ConfigReadsItsResourcesFileAndASettingPointsTheServerElsewhere()
		{
			try
			{
				// Init with a resource name loads that defaults file. The later Init without
				// arguments reads development defaults, as its env check shows, while values set
				// with SetString and SetFloat outlast it and override the file.
				Config.Init("config-defaults-production");
				Assert.Equal("production", Config.GetString("env"));
				Assert.Equal("http://127.0.0.1:8000/", Config.GetString("server"));
				Assert.Equal(1, Config.GetInt("dbid_enabled"));
				Assert.False(Config.GetBool("LogPlay"));

				Config.SetString("server", "http://127.0.0.1:5555/");
				Config.SetFloat("volume", 0.25f);
				Config.Init();
				Assert.Equal("development", Config.GetString("env"));
				Assert.Equal("http://127.0.0.1:5555/", Config.GetString("server"));
				Assert.Equal(0.25f, Config.GetFloat("volume"));
			}
			finally
			{
				// Setting a key to null removes its override, as the two checks after the finally
				// block show, so other tests see the defaults again.
				Config.SetString("server", null);
				Config.SetString("volume", null);
			}
			// With the overrides gone, server comes from the loaded file again and volume falls
			// back to 1.
			Assert.Equal("http://127.0.0.1:8000/", Config.GetString("server"));
			Assert.Equal(1f, Config.GetFloat("volume"));
		}

		[Fact]
		public void AdvertisingIdServiceAsksThisPlatformsProvider()
		{
			var service = AdvertisingIdentifierService.instance;
			// The identifier is empty until GetIdentifier runs. The callback has already run when
			// the call returns, with no loop step, and the identifier is then the device's unique
			// identifier.
			Assert.Equal(string.Empty, service.Identifier);

			AdvertisingIdentifier received = null;
			service.GetIdentifier(id => received = id);

			Assert.NotNull(received);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, service.Identifier);
		}

		[Fact]
		public void EmbeddedFacebookLoginKeepsTheTokenOfTheSuccessPage()
		{
			var page = new GameObject("browser");
			var login = page.AddComponent<EmbeddedFBLoginController>();
			login.urlInput = new GameObject("url").AddComponent<UnityEngine.UI.InputField>();
			// One frame lets Unity call the controller's Start before the URL is set.
			EngineLoop.Frame();

			// The token sits in the fragment after # on the login success page. GoToURL must save
			// access_token and expires_in to PlayerPrefs; state is not stored.
			login.urlInput.text = "https://www.facebook.com/connect/login_success.html#state=s1&access_token=fb-token&expires_in=5183";
			login.GoToURL();
			EngineLoop.Frame();

			Assert.Equal("fb-token", PlayerPrefs.GetString("fbAccessToken"));
			Assert.Equal("5183", PlayerPrefs.GetString("fbExpires"));
		}

		[Fact]
		public void InGameNotificationsFireOnceWhenDueAndAReScheduleReplacesTheOld()
		{
			var fired = new List<string>();
			var notification = Notification.instance;
			// Scan is scheduled twice, and the 3 s call replaces the 1 s one. Event is cancelled
			// before it is due, so it never fires.
			notification.ScheduleInGameNotification("energy", "full", TimeSpan.FromSeconds(2), (key, message) => fired.Add(key + ":" + message));
			notification.ScheduleInGameNotification("scan", "ready", TimeSpan.FromSeconds(1), (key, message) => fired.Add(key + ":" + message));
			notification.ScheduleInGameNotification("scan", "ready again", TimeSpan.FromSeconds(3), (key, message) => fired.Add(key + ":" + message));
			notification.ScheduleInGameNotification("event", "boundary", TimeSpan.FromSeconds(1), (key, message) => fired.Add(key));
			notification.CancelInGameNotification("event");

			// Trace: at 1.5 s nothing is due, because scan's 1 s entry was replaced and event was
			// cancelled. At 2.5 s energy (2 s) has fired. By 7.5 s scan (3 s) has fired with its
			// newer message, and each has fired once.
			EngineLoop.Run(1.5f);
			Assert.Empty(fired);
			EngineLoop.Run(1f);
			Assert.Equal(new[] { "energy:full" }, fired);
			EngineLoop.Run(5f);
			Assert.Equal(new[] { "energy:full", "scan:ready again" }, fired);
		}

		[Fact]
		public void LanguageManagerLooksUpAndFormatsKeysAndLocalizedTextShowsThem()
		{
			// Get formats its arguments into the key's text. An unknown key gives the empty string
			// with or without arguments.
			Assert.Equal("Logged in as Kim", LanguageManager.Get("LoggedInName", "Kim"));
			Assert.Equal("Phase 2 of 3 ends in", LanguageManager.Get("EventPhaseTimer", 2, 3));
			Assert.Equal(string.Empty, LanguageManager.Get("NoSuchKey"));
			Assert.Equal(string.Empty, LanguageManager.Get("NoSuchKey", "x"));
			Assert.False(LanguageManager.instance.KeyExists("NoSuchKey"));

			var label = new GameObject("label");
			label.AddComponent<TextMeshProUGUI>();
			// A Key set before the first frame appears in the label after one frame. SetKey below
			// updates the text at once, with no frame.
			label.AddComponent<LocalizedText>().Key = "Dismiss";
			EngineLoop.Frame();
			Assert.Equal("Dismiss", label.GetComponent<TextMeshProUGUI>().text);

			label.GetComponent<LocalizedText>().SetKey("ErrorTitle");
			Assert.Equal("Error", label.GetComponent<TextMeshProUGUI>().text);

			// a language loaded again comes from its asset bundle, and the labels on screen follow it
			label.GetComponent<TextMeshProUGUI>().text = "stale";
			Assert.NotNull(AssetBundleManager.instance);
			// Constructing a LanguageManager reloads the language from the asset bundle. Once the
			// loop is idle the language_loader object is gone and the stale label text has been
			// replaced again.
			new LanguageManager();
			EngineLoop.RunUntilIdle(5f);
			Assert.Null(GameObject.Find("language_loader"));
			Assert.Equal("Error", label.GetComponent<TextMeshProUGUI>().text);
			Assert.Equal("Logged in as Kim", LanguageManager.Get("LoggedInName", "Kim"));
		}
	}
}
