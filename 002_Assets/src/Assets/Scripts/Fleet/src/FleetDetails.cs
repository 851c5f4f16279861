/*
 * Extends the basic fleet record with description, message of the day, chat channels, size and
 * leader; Serialize reads the base fields first, then these keys.
 */
using UnityEngine;
using static JsonSerializable;
using Digit;

namespace Fleet
{
	public class FleetDetails : BasicFleetInfo
	{
		public string desc;
		public string motd;
		public FleetChannels channels;
		public int level;
		public Leaderboard.LeaderboardEntry leader;
		public int size;
		public int maxSize;
		public long created;
		public long inviteGiftId;
		public int eventRank;
		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);

			s.Serialize("description", ref desc);
			s.Serialize("motd", ref motd);
			s.Serialize<FleetChannels>("chatchannels", ref channels);
			s.Serialize("rlevel", ref level);
			s.Serialize("cursize", ref size);
			s.Serialize("maxsize", ref maxSize);
			s.Serialize("created", ref created);
			s.Serialize("giftid", ref inviteGiftId);
			s.Serialize<Leaderboard.LeaderboardEntry>("leader", ref leader);
			s.Serialize("event_rank", ref eventRank);
			
		}
		/// <summary>
		/// An eventRank below 1 shows the localized "Unranked" text; a rank of 3 shows "3".
		/// </summary>
		public string GetRankString()
		{
			if(eventRank < 1)
				return LanguageManager.Get("Unranked");
			return eventRank.ToString();
		}
		
		/// <summary>
		/// Any nonzero inviteGiftId marks these details as an invitation.
		/// </summary>
		public bool IsInvitation()
		{
			return  (this.inviteGiftId != 0);
		}
	}
	
	public class GetFleetDetailsResponse : FleetDetails
	{
		
	}
}
