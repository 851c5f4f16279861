/*
 * Fetches stats for one entity, chosen by domain, visibility, type and id, through the platform's
 * GET helper and flattens the reply's stats object into strings. Values are converted with the
 * invariant culture, so numbers read the same under every locale. A missing or non-object stats
 * key gives an empty dictionary rather than null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Core.Platform.SDK
{
	public class StatsService
	{
		private readonly PlatformService _platform;

		public StatsService(PlatformService platform)
		{
			_platform = platform;
		}

		public Promise<Dictionary<string, string>> GetStats(string domain, string visibility, string type, long id)
		{
			string path = string.Format("stats/{0}/{1}/{2}/{3}", domain, visibility, type, id);
			return _platform.Get(path).Map(result =>
			{
				var stats = new Dictionary<string, string>();
				object raw;
				var values = result.TryGetValue("stats", out raw) ? raw as Dictionary<string, object> : null;
				if (values != null)
				{
					foreach (var pair in values)
					{
						stats[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
					}
				}
				return stats;
			});
		}
	}
}
