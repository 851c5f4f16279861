/*
 * Extends the base platform service with stats and leaderboard sub-services, which share this
 * instance for their GET requests. Get joins the configured platform address with a path and sends
 * an Accept header for JSON, plus an Authorization header when a token is loaded. A coroutine
 * waits for the request and resolves the promise with the parsed JSON object; sub-services map
 * that object into their own result types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using TalreRia;
using UnityEngine;
using ZentaLor;

namespace Core.Platform.SDK
{
	public class PlatformService : TalreRia.PlatformService
	{
		private readonly StatsService _stats;
		private readonly LeaderboardService _leaderboard;

		public PlatformService()
		{
			// Both sub-services get this instance, so their requests go through the same Get and
			// the same auth header.
			_stats = new StatsService(this);
			_leaderboard = new LeaderboardService(this);
		}

		public StatsService Stats
		{
			get { return _stats; }
		}

		public LeaderboardService Leaderboard
		{
			get { return _leaderboard; }
		}

		// A request the platform cannot answer leaves its promise unresolved; the caller's view keeps what it showed.
		internal Promise<Dictionary<string, object>> Get(string path)
		{
			var promise = new Promise<Dictionary<string, object>>();
			var headers = new Dictionary<string, string> { { "Accept", "application/json" } };
			if (AccessToken.IsTokenLoaded)
			{
				headers["Authorization"] = AccessToken.TokenInstance.Token.GenerateRawAuthorizationHeader();
			}
			var request = new WWW(Config.GetString("platform") + path, null, headers);
			// The coroutine runs on the MonoBehaviour that GetResponseHandler returns.
			GetResponseHandler().StartCoroutine(Await(request, promise));
			return promise;
		}

		private static IEnumerator Await(WWW request, Promise<Dictionary<string, object>> promise)
		{
			yield return request;

			// A transport error and a body that is not a JSON object both give null, and both end
			// in the same logged warning.
			var result = string.IsNullOrEmpty(request.error) ? Json.Deserialize(request.text) as Dictionary<string, object> : null;
			if (result == null)
			{
				Debug.LogWarning("Platform request failed: " + request.url + " " + (request.error ?? "unreadable response"));
				yield break;
			}
			promise.Resolve(result);
		}
	}
}
