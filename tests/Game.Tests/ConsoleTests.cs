/*
 * These tests drive the console's command database directly on the engine loop, without the
 * Player, against a local HTTP server whose answer each test chooses from the request path. The
 * constructor clears network and server-config state, saves the access token the requests must
 * carry, and subscribes a log list. The explicit Dispose unsubscribes before the base teardown
 * resets the engine. Each test adds the command component to a new object and runs commands, then
 * runs the loop until idle so the queued requests go out and their callbacks log.
 */
using System;
using System.Collections.Generic;
using TalreRia;
using UnityEngine;
using Utility;
using Wenzil.Console;
using Xunit;
using Console = Wenzil.Console.Console;

namespace Game.Tests
{
	public class ConsoleTests : EngineTest, IDisposable
	{
		readonly List<string> _log = new List<string>();

		public ConsoleTests()
		{
			NetMsg.Reset();
			ConfigFromServer.Reset();
			var token = new AccessToken();
			JsonSerializable.Deserialize(token, new Dictionary<string, object> { { "access_token", "tok" } });
			AccessToken.SaveInstance(token);
			// The log event is static, so without the matching removal in Dispose, later tests'
			// lines would land in this list too.
			Console.OnConsoleLog += _log.Add;
		}

		void IDisposable.Dispose()
		{
			Console.OnConsoleLog -= _log.Add;
			Dispose();
		}

		[Fact]
		public void ACheatRegisteredWithTheConsoleAsksTheServerAndLogsBothCosts()
		{
			using (var server = new LocalServer(r => LocalServer.Answer(200, "{\"action\": \"ephemeral\", \"cost\": 7}")))
			{
				// Pointing the server setting at the local server's host sends every command's
				// request there.
				Config.SetString("server", server.host);
				new GameObject("console").AddComponent<AlvaTraCommands>();

				Assert.Contains("shuttle speedupcost version time_remaining", ConsoleCommandsDatabase.ExecuteCommand("shuttle"));
				// The command name is matched whatever its case, and the empty return means the
				// work went to the server, whose result arrives only through the log.
				Assert.Equal(string.Empty, ConsoleCommandsDatabase.ExecuteCommand("SHUTTLE", "speedupcost", "1", "90"));
				EngineLoop.RunUntilIdle(5f);

				// The single request carries the command's version and seconds arguments, the
				// client api value and the token saved in the constructor.
				var request = Assert.Single(server.Received("admin/calculate_shuttle_speedup_cost"));
				Assert.Equal("GET", request.method);
				Assert.Equal("90", request.args["seconds"]);
				Assert.Equal("1", request.args["version"]);
				Assert.Equal("13", request.args["client_api"]);
				Assert.Equal("tok", request.args["access_token"]);
				// There are three lines: the request's description, the client's own estimate,
				// then the server's figure taken from the answer's cost field.
				Assert.Equal(3, _log.Count);
				Assert.Equal("Calculate shuttle speed up cost v1 for 90 seconds", _log[0]);
				Assert.StartsWith("Client predicts cost to be ", _log[1]);
				Assert.Equal("Server predicts cost to be 7", _log[2]);
			}
		}

		[Fact]
		public void CheatsWithTheStandardCallbacksLogTheServersRefusal()
		{
			using (var server = new LocalServer(r => r.path == "admin/force_dirty_collections"
				? LocalServer.Answer(200, "[]")
				: LocalServer.Answer(403, "{\"message\": \"not an admin\"}")))
			{
				Config.SetString("server", server.host);
				new GameObject("console").AddComponent<AlvaTraCommands>();

				Assert.Equal("Repopulated collections", ConsoleCommandsDatabase.ExecuteCommand("ccfdc"));
				EngineLoop.RunUntilIdle(5f);
				Assert.Single(server.Received("admin/force_dirty_collections"));
				Assert.Equal(new[] { "Request succeeded" }, _log);

				_log.Clear();
				Assert.Equal("Video Ad Reset sent", ConsoleCommandsDatabase.ExecuteCommand("adsreset"));
				EngineLoop.RunUntilIdle(5f);
				Assert.Single(server.Received("admin/reset_video_ads"));
				Assert.Equal(new[] { "Request failed:", "{\"message\": \"not an admin\"}" }, _log);
			}
		}

		[Fact]
		public void HelpListsACommandWithAliasesOnceAndAnAliasFindsIt()
		{
			new GameObject("console").AddComponent<AlvaTraCommands>();

			string help = ConsoleCommandsDatabase.ExecuteCommand("help");

			Assert.Single(help.Split('\n'), line => line == "np <amount> - Gives non-premium currency");
			Assert.Contains("Usage: np <amount>", ConsoleCommandsDatabase.ExecuteCommand("help", "np"));
		}
	}
}
