// Stand-in for the game server and the platform (sign-in, friends) server: one HTTP server on 127.0.0.1 answering the
// game host at "/" and the platform host at "/platform/", with the state loaded from its data files (data/*.json).
// Handlers live in Handlers/*.cs, an IArea each; a path no handler answers gets 404 and is listed in Unanswered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Stubs.Server
{
	public sealed class GameServer : IDisposable
	{
		public const string PlatformPrefix = "platform/";

		readonly Dictionary<long, PlayerState> _players = new Dictionary<long, PlayerState>();
		HttpListener _listener;

		public readonly object Lock = new object();
		public readonly ServerClock Clock;
		public readonly Router Router = new Router();
		public readonly Platform Platform = new Platform();
		public readonly Purchases Purchases = new Purchases();
		// Objects every player sees alike: config, launch messages, system status, tutorials, archetypes...
		public readonly Store World = new Store();
		// The game a player starts with: the data files' player (whose dbid is an account's) and a guest's first game.
		public readonly Store Template = new Store();
		public readonly List<string> Unanswered = new List<string>();
		public readonly string DataPath;

		public event Action<string> Logged;

		public int Port { get; private set; }

		public string GameUrl
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		public string PlatformUrl
		{
			get { return GameUrl + PlatformPrefix; }
		}

		public GameServer() : this(null, null)
		{
		}

		public GameServer(ServerClock clock, string dataPath)
		{
			Clock = clock ?? new ServerClock();
			DataPath = dataPath ?? DefaultDataPath();
			LoadData();
			foreach (var type in typeof(GameServer).Assembly.GetTypes())
			{
				if (typeof(IArea).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
				{
					((IArea)Activator.CreateInstance(type)).Register(this);
				}
			}
		}

		public static string DefaultDataPath()
		{
			return Path.Combine(AppContext.BaseDirectory, "ServerData");
		}

		// Each data file: {"scope": "player" | "world" | "platform", "<type>": object or [objects], ...}.
		void LoadData()
		{
			var files = Directory.GetFiles(DataPath, "*.json");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (var file in files)
			{
				var root = JsonData.Parse(File.ReadAllText(file)) as JsonObject;
				if (root == null)
				{
					throw new InvalidDataException(file + " is not a JSON object");
				}
				JsonData.FixTimers(root, Clock);
				var scope = JsonData.Str(root, "scope") ?? "player";
				foreach (var pair in root)
				{
					if (pair.Key == "scope" || pair.Key.StartsWith("//", StringComparison.Ordinal))
					{
						continue;
					}
					var objects = new List<JsonObject>();
					if (pair.Value is JsonArray)
					{
						foreach (var item in (JsonArray)pair.Value)
						{
							objects.Add((JsonObject)item.DeepClone());
						}
					}
					else if (pair.Value is JsonObject)
					{
						objects.Add((JsonObject)pair.Value.DeepClone());
					}
					foreach (var obj in objects)
					{
						if (scope == "platform" && pair.Key == "accounts")
						{
							Platform.AddAccount(obj);
						}
						else
						{
							(scope == "world" ? World : Template).Put(pair.Key, obj);
						}
					}
				}
			}
			var template = Template.First("player");
			if (template != null && JsonData.Long(template, "dbid") != 0)
			{
				_players[JsonData.Long(template, "dbid")] = new PlayerState(Template.Clone());
			}
		}

		public PlayerState FindPlayer(long dbid)
		{
			PlayerState player;
			return _players.TryGetValue(dbid, out player) ? player : null;
		}

		// The game of a signed-in player; one who has none yet starts the data files' game under their own dbid.
		public PlayerState PlayerFor(Identity identity)
		{
			var player = FindPlayer(identity.dbid);
			if (player != null)
			{
				return player;
			}
			player = new PlayerState(Template.Clone());
			player.Player["dbid"] = identity.dbid;
			if (identity.guest && player.Character != null)
			{
				player.Character["display_name"] = "Guest " + identity.dbid;
				player.Character["using_default_name"] = true;
			}
			_players[identity.dbid] = player;
			return player;
		}

		// The game of one dbid becomes another's (a guest's game kept under the account it signs up with).
		public void MovePlayer(long fromDbid, long toDbid)
		{
			var player = FindPlayer(fromDbid);
			if (player == null)
			{
				return;
			}
			_players.Remove(fromDbid);
			player.Player["dbid"] = toDbid;
			_players[toDbid] = player;
		}

		public void Start(int port = 0)
		{
			for (int attempt = 0; ; attempt++)
			{
				int chosen = port != 0 ? port : FreePort();
				var listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (port != 0 || attempt >= 10)
					{
						throw;
					}
					continue;
				}
				_listener = listener;
				Port = chosen;
				break;
			}
			Task.Run(Listen);
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Stop()
		{
			if (_listener != null)
			{
				try
				{
					_listener.Close();
				}
				catch (ObjectDisposedException)
				{
				}
				_listener = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		async Task Listen()
		{
			var listener = _listener;
			while (listener != null && listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			Reply reply;
			try
			{
				var request = ReadRequest(context.Request);
				reply = Handle(request);
			}
			catch (Exception e)
			{
				Log("error: " + e);
				reply = Reply.System(500, e.Message);
			}
			try
			{
				string text;
				lock (Lock)
				{
					text = reply.PlainText ?? JsonData.Render(reply.Body, Clock);
				}
				var bytes = Encoding.UTF8.GetBytes(text);
				context.Response.StatusCode = reply.Status;
				context.Response.ContentType = reply.PlainText != null ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
				foreach (var header in reply.Headers)
				{
					context.Response.Headers[header.Key] = header.Value;
				}
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.OutputStream.Close();
			}
			catch (Exception e)
			{
				Log("error writing a reply: " + e.Message);
			}
		}

		static Request ReadRequest(HttpListenerRequest http)
		{
			var path = http.Url.AbsolutePath.TrimStart('/');
			var host = ServerHost.Game;
			if (path.StartsWith(PlatformPrefix, StringComparison.Ordinal))
			{
				host = ServerHost.Platform;
				path = path.Substring(PlatformPrefix.Length);
			}
			var method = http.HttpMethod.ToUpperInvariant();
			var methodOverride = http.Headers["X-HTTP-Method-Override"];
			if (method == "POST" && !string.IsNullOrEmpty(methodOverride))
			{
				method = methodOverride.ToUpperInvariant();
			}
			var request = new Request(method, Uri.UnescapeDataString(path.Trim('/')), host);
			foreach (string name in http.Headers.AllKeys)
			{
				request.SetHeader(name, http.Headers[name]);
			}
			request.AddQuery(http.Url.Query);
			if (http.HasEntityBody)
			{
				using (var memory = new MemoryStream())
				{
					http.InputStream.CopyTo(memory);
					request.Body = memory.ToArray();
				}
				request.ReadBody(http.ContentType);
			}
			var authorization = http.Headers["Authorization"];
			if (!string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
			{
				request.Token = authorization.Substring(7).Trim();
			}
			else
			{
				request.Token = request.Get("access_token");
			}
			return request;
		}

		// Answers one request as the server would; the tests may call it directly.
		public Reply Handle(Request request)
		{
			lock (Lock)
			{
				request.Server = this;
				request.Identity = Platform.Identify(request.Token);
				bool signedIn;
				bool pathKnown;
				var handler = Router.Find(request, out signedIn, out pathKnown);
				if (handler == null)
				{
					var what = request.Method + " " + (request.Host == ServerHost.Platform ? PlatformPrefix : "") + request.Path;
					if (!Unanswered.Contains(what))
					{
						Unanswered.Add(what);
					}
					Log("no handler: " + what);
					return pathKnown ? Reply.Message(405, "Method not allowed: " + what) : Reply.Message(404, "The stand-in server does not answer " + what + " yet.");
				}
				if (signedIn)
				{
					if (request.Identity == null)
					{
						return Reply.Unauthorized();
					}
					request.Player = PlayerFor(request.Identity);
				}
				try
				{
					return handler(request) ?? Reply.Empty();
				}
				catch (Exception e)
				{
					Log("error in " + request.Method + " " + request.Path + ": " + e);
					return Reply.System(500, e.Message);
				}
			}
		}

		public void Log(string message)
		{
			var logged = Logged;
			if (logged != null)
			{
				logged(message);
			}
		}
	}
}
