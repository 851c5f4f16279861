/*
 * Holds the data classes that leaderboard server answers are read into: one entry type for
 * players, which extends PlayerBasic with rank, score and squad id, and one for squadrons. Both
 * response types read their entries from a list under the key "leaderboard", so one answer shape
 * serves both boards.
 */
using System.Collections.Generic;
using static JsonSerializable;

public static class Leaderboard
{
	public class LeaderboardEntry : PlayerBasic
	{
		public int rank;
		public int score;
		public long squad_id;

		public override void Serialize(IStreamSerializer s)
		{
			// The PlayerBasic fields are read or written first, then this entry's own keys.
			base.Serialize(s);
			s.Serialize("rank", ref rank);
			s.Serialize("score", ref score);
			s.Serialize("squad_id", ref squad_id);
		}

		public string GetRankString()
		{
			// A rank of zero or below shows the localized "Unranked" text instead of a number.
			return rank > 0 ? rank.ToString() : LanguageManager.Get("Unranked");
		}
	}

	public class SquadronLeaderboardEntry : ISerializable
	{
		public long squad_id;
		public string name;
		public int rank;
		public int score;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("squad_id", ref squad_id);
			s.Serialize("name", ref name);
			s.Serialize("rank", ref rank);
			s.Serialize("score", ref score);
		}
	}

	public class LeaderboardResponse : ISerializable
	{
		public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("leaderboard", ref entries);
		}
	}

	public class SquadronLeaderboardResponse : ISerializable
	{
		public List<SquadronLeaderboardEntry> entries = new List<SquadronLeaderboardEntry>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("leaderboard", ref entries);
		}
	}
}
