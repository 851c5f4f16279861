using System;

namespace Pvp
{
	/// <summary>
	/// Basic league information.
	/// </summary>
	[SerializedName("League")]
	public sealed class LeagueRef : JsonSerializable.ISerializable
	{
		public Int32 id;
		public String name;
		public Reward[] rewards;

		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "id", ref id );
			s.Serialize( "name", ref name );
			s.SerializeArray( "rewards", ref rewards );
		}
	}


	/// <summary>
	/// Live league information and details.
	/// </summary>
	[SerializedName("LiveLeague")]
	public sealed class LeagueLeaderboard : JsonSerializable.ISerializable
	{
		public Int32 id;
		public String name;
		public LeagueState state;
		public Int32 size;
		public Reward[] rewards;
		public Timestamp relegatesIn;
		public LeagueRef prevLeague;
		public LeagueRef nextLeague;

		public LeaderboardEntry player;
		public LeaderboardEntry[] rankings;

		public LeagueLeaderboard() {}
		
		public Boolean Relegating { get { return state == LeagueState.Relegating; } }
		
		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "id", ref id );
			s.Serialize( "name", ref name );
			s.Serialize( "size", ref size );
			s.SerializeEnum( "state", ref state );
			s.SerializeArray( "rewards", ref rewards );
			s.Serialize( "prev_league", ref prevLeague );
			s.Serialize( "next_league", ref nextLeague );
			s.SerializeTimestamp( "relegates_in", ref relegatesIn );
			s.Serialize( "player", ref player );
			s.SerializeArray( "rankings", ref rankings );

			// LastSerializeTime is only a rough estimate, as we don't have a good marker for knowing exactly when this is
			// finished. Should be good enough though, close enough is close enough.
			_lastSerializeTime = UnityEngine.Time.realtimeSinceStartup;
		}
		
		/// <summary>
		/// Uses realtimeSinceStartup, so it keeps counting while timeScale is 0 or the game is
		/// paused.
		/// </summary>
		public Single SecondsSinceSerialize { get { return UnityEngine.Time.realtimeSinceStartup - _lastSerializeTime; } }
		/// <summary>
		/// Data counts as stale after 70 seconds. An instance that was never serialized measures
		/// from startup, so it is stale from 70 seconds after launch.
		/// </summary>
		public Boolean ReasonablyStale { get { return SecondsSinceSerialize > 70; } }
		
		#region Member Variables
		private Single _lastSerializeTime = 0;
		#endregion
	}
}
