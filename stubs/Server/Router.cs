// Stand-in for the game server: its router, method + path -> handler, for each of the two hosts it answers.
// Paths have no leading or trailing "/"; a segment "{name}" matches any one segment (Request.Get("name")).
using System;
using System.Collections.Generic;

namespace Stubs.Server
{
	public enum ServerHost
	{
		Game,
		Platform
	}

	public delegate Reply Handler(Request request);

	public sealed class Router
	{
		sealed class Route
		{
			public ServerHost host;
			public string method;
			public string[] segments;
			public bool signedIn;
			public Handler handler;
		}

		readonly List<Route> _routes = new List<Route>();

		// A game-server path; the caller must be signed in (its player is Request.Player).
		public void Game(string method, string path, Handler handler)
		{
			Map(ServerHost.Game, method, path, true, handler);
		}

		// A game-server path answered before sign-in.
		public void GameOpen(string method, string path, Handler handler)
		{
			Map(ServerHost.Game, method, path, false, handler);
		}

		// A platform path; the handler checks the token itself where it needs one (Request.Identity).
		public void Platform(string method, string path, Handler handler)
		{
			Map(ServerHost.Platform, method, path, false, handler);
		}

		// method "*" answers any method.
		public void Map(ServerHost host, string method, string path, bool signedIn, Handler handler)
		{
			var route = new Route { host = host, method = method.ToUpperInvariant(), segments = Split(path), signedIn = signedIn, handler = handler };
			_routes.RemoveAll(r => r.host == host && r.method == route.method && string.Join("/", r.segments) == string.Join("/", route.segments));
			_routes.Add(route);
		}

		public bool Knows(ServerHost host, string path)
		{
			var segments = Split(path);
			return _routes.Exists(r => r.host == host && Matches(r, segments, null));
		}

		internal Handler Find(Request request, out bool signedIn, out bool pathKnown)
		{
			var segments = Split(request.Path);
			signedIn = false;
			pathKnown = false;
			Route best = null;
			foreach (var route in _routes)
			{
				if (route.host != request.Host || !Matches(route, segments, null))
				{
					continue;
				}
				pathKnown = true;
				if (route.method != "*" && route.method != request.Method)
				{
					continue;
				}
				// an exact segment wins over a "{name}" one, and a named method over "*"
				if (best == null || Score(route, segments) > Score(best, segments))
				{
					best = route;
				}
			}
			if (best == null)
			{
				return null;
			}
			Matches(best, segments, request.PathParams);
			signedIn = best.signedIn;
			return best.handler;
		}

		static int Score(Route route, string[] segments)
		{
			int score = route.method == "*" ? 0 : 1;
			for (int i = 0; i < segments.Length; i++)
			{
				if (route.segments[i] == segments[i])
				{
					score += 2;
				}
			}
			return score;
		}

		static bool Matches(Route route, string[] segments, Dictionary<string, string> pathParams)
		{
			if (route.segments.Length != segments.Length)
			{
				return false;
			}
			for (int i = 0; i < segments.Length; i++)
			{
				var pattern = route.segments[i];
				if (pattern.StartsWith("{", StringComparison.Ordinal) && pattern.EndsWith("}", StringComparison.Ordinal))
				{
					if (pathParams != null)
					{
						pathParams[pattern.Substring(1, pattern.Length - 2)] = Uri.UnescapeDataString(segments[i]);
					}
				}
				else if (pattern != segments[i])
				{
					return false;
				}
			}
			return true;
		}

		internal static string[] Split(string path)
		{
			return path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
