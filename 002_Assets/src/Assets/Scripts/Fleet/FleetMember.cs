/*
 * Fleet member data that adds an avatar, fleet and squad ranks, a squad id and two activity
 * numbers to the PlayerBasic fields, plus rank checks and a localized rank title.
 */
using static JsonSerializable;

namespace Fleet
{
	public class FleetMember : PlayerBasic
	{
		public CrewAvatar crewAvatar;
		public string rank;
		public string squadRank;
		public long squadId;
		public int dailyActivity;
		public int eventRank;

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("crew_avatar", ref crewAvatar);
			s.Serialize("rank", ref rank);
			s.Serialize("squad_rank", ref squadRank);
			s.Serialize("squad_id", ref squadId);
			s.Serialize("daily_activity", ref dailyActivity);
			s.Serialize("event_rank", ref eventRank);
		}

		public bool IsFleetLeader()
		{
			return rank == "LEADER";
		}

		public bool IsFleetLeaderOrOfficer()
		{
			return rank == "LEADER" || rank == "OFFICER";
		}

		public bool IsInSquad()
		{
			// Any squad id above zero counts as membership; 0 or a negative id means none.
			return squadId > 0;
		}

		public bool IsSquadLeader()
		{
			return IsInSquad() && squadRank == "LEADER";
		}

		public string LocalizedRank()
		{
			// Any rank other than LEADER or OFFICER, null included, shows as the member title.
			switch (rank)
			{
			case "LEADER":
				return LanguageManager.Get("FleetTitleLeader");
			case "OFFICER":
				return LanguageManager.Get("FleetTitleOfficer");
			default:
				return LanguageManager.Get("FleetTitleMember");
			}
		}
	}
}
