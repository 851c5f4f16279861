/*
 * Leaderboard page read from JSON, whose rankings key fills a list of rank entries.
 */
using System.Collections.Generic;
using static JsonSerializable;

namespace Core.Platform.SDK.Leaderboard
{
	public class BoardResponse : ISerializable
	{
		public List<RankEntry> rankings = new List<RankEntry>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("rankings", ref rankings);
		}
	}
}
