/*
 * Current player's league ranking, plus the rank held before the latest update.
 */
using System;

namespace Pvp
{
	/// <summary>
	/// League details for the current player.
	/// </summary>
	[SerializedName("PlayerLeagueRanking")]
	public sealed class PlayerRank : JsonSerializable.ISerializable
	{
		public Int32 rank;
		public Int32 leagueId;
		public String leagueName;
		public Int32 previousRank;

		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			// Copied before the new rank is read: updates giving 4 and then 2 leave previousRank
			// 4.
			previousRank = rank;
			s.Serialize( "rank", ref rank );
			s.Serialize( "league_id", ref leagueId );
			s.Serialize( "league_name", ref leagueName );
		}
		
		public String Description()
		{
			// A rank of 0 or below shows "Unranked".
			return ( rank > 0 ) ? String.Format( "Rank #{0} ({1})", rank, leagueName ) : "Unranked";
		}
	}
}
