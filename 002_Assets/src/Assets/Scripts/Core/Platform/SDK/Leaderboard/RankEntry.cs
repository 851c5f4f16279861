/*
 * One leaderboard row read from JSON: its rank, a 64-bit gt value, and a nested columns object
 * holding a 64-bit score.
 */
using static JsonSerializable;

namespace Core.Platform.SDK.Leaderboard
{
	public class RankEntry : ISerializable
	{
		public class Columns : ISerializable
		{
			public long score;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("score", ref score);
			}
		}

		public int rank;
		public long gt;
		public Columns columns = new Columns();

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("rank", ref rank);
			s.Serialize("gt", ref gt);
			s.Serialize("columns", ref columns);
		}
	}
}
