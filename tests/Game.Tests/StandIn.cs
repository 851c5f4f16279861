using System;
using System.Collections.Generic;
using System.Net.Http;
using Stubs.Server;

namespace Game.Tests
{
	// The server stand-in alone, called over HTTP as the client calls it, signed in as the data files' captain.
	internal sealed class StandIn : IDisposable
	{
		static readonly HttpClient sClient = new HttpClient();

		public readonly GameServer Server = new GameServer();
		readonly string _token;

		public StandIn()
		{
			Server.Start();
			var captain = Server.Platform.FindByLogin("captain@example.com");
			_token = Server.Platform.IssueToken(captain);
			Get("player");
		}

		public PlayerState Player
		{
			get { return Server.FindPlayer(1001); }
		}

		public Store Store
		{
			get { return Player.Store; }
		}

		// status and body; pairs: name, value (a name ending in [] may repeat)
		public Tuple<int, string> Post(string path, params string[] pairs)
		{
			var form = new List<KeyValuePair<string, string>>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				form.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
			}
			var message = new HttpRequestMessage(HttpMethod.Post, Server.GameUrl + path) { Content = new FormUrlEncodedContent(form) };
			message.Headers.Add("Authorization", "Bearer " + _token);
			return Send(message);
		}

		public Tuple<int, string> Get(string path, params string[] pairs)
		{
			var query = "?access_token=" + Uri.EscapeDataString(_token);
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				query += "&" + Uri.EscapeDataString(pairs[i]) + "=" + Uri.EscapeDataString(pairs[i + 1]);
			}
			return Send(new HttpRequestMessage(HttpMethod.Get, Server.GameUrl + path + query));
		}

		static Tuple<int, string> Send(HttpRequestMessage message)
		{
			var response = sClient.Send(message);
			return Tuple.Create((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}
}
