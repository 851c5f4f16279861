/*
 * Holds one leaderboard's id and rankings and stamps each Serialize call with real time since
 * startup, so callers can tell how old the data is.
 */
using UnityEngine;
using static JsonSerializable;

namespace Pvp
{
	public sealed class PVPLeaderboard : ISerializable
	{
		public int id;
		public LeaderboardEntry[] rankings;

		private float _lastSerializeTime;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.SerializeArray("rankings", ref rankings);

			_lastSerializeTime = Time.realtimeSinceStartup;
		}

		public float SecondsSinceSerialize
		{
			get { return Time.realtimeSinceStartup - _lastSerializeTime; }
		}

		/// <summary>
		/// True once more than 70 real-time seconds have passed since the last Serialize call.
		/// </summary>
		public bool ReasonablyStale { get { return SecondsSinceSerialize > 70; } }
	}
}
