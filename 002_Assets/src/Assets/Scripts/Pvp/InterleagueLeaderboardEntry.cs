/*
 * Leaderboard entry that adds the league id and name after the base entry's fields, under the keys
 * league_id and league_name.
 */
using System;

namespace Pvp
{
	/// <summary>
	/// Another player, for the interleague leaderboard.
	/// </summary>
	[SerializedName("LeaderboardEntry")]
	public sealed class InterleagueLeaderboardEntry : LeaderboardEntry
	{
		public Int32 leagueId;
		public String leagueName;

		public override void Serialize( JsonSerializable.IStreamSerializer s )
		{
			base.Serialize( s );
			s.Serialize( "league_id", ref leagueId );
			s.Serialize( "league_name", ref leagueName );
		}
	}
}
