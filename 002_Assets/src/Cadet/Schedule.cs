/*
 * Describes the day's cadet mission schedule read from server JSON: the day's entries, the details
 * of each mission, and which mission is current and which is next. A mission id of 0 means none.
 * The current mission counts as active only while its end timestamp is still incomplete. The Info
 * properties look up mission details by id in the missions array.
 */
namespace Cadet
{
	public sealed class Schedule : JsonSerializable.ISerializable
	{
		public int day;
		public ScheduleEntry[] schedule;
		public CadetMissionInfo[] missions;

		/// <summary>
		/// A value of 0 means no current mission; next uses the same convention.
		/// </summary>
		public int current = 0;
		public Timestamp endsAt;
		public int next = 0;
		public Timestamp nextStartsAt;

		public bool HasCurrent
		{
			get { return (current > 0); }
		}

		public bool HasNext
		{
			get { return (next > 0); }
		}

		public bool IsCurrentActive
		{
			// HasCurrent alone is not enough, because a current mission whose end time has passed
			// is no longer active.
			get { return HasCurrent && endsAt.IsIncomplete; }
		}

		public CadetMissionInfo CurrentMissionInfo
		{
			get { return InfoForMission(current); }
		}

		public CadetMissionInfo NextMissionInfo
		{
			get { return InfoForMission(next); }
		}

		public bool IsMissionActive(int missionId)
		{
			return current == missionId && endsAt.IsIncomplete;
		}

		public CadetMissionInfo InfoForMission(int missionId)
		{
			// Searches linearly and returns null when no mission matches, so CurrentMissionInfo is
			// null while current is 0, unless a mission has id 0.
			for (int i = 0; i < missions.Length; i++)
			{
				CadetMissionInfo mi = missions[i];
				if (mi.id == missionId)
					return mi;
			}
			return null;
		}

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("day", ref day);
			s.SerializeArray("schedule", ref schedule);
			s.SerializeArray("missions", ref missions);
			s.Serialize("current", ref current);
			// The JSON "ends_in" field is read as a timestamp into endsAt, and "next_starts_in"
			// the same way into nextStartsAt.
			s.SerializeTimestamp("ends_in", ref endsAt);
			s.Serialize("next", ref next);
			s.SerializeTimestamp("next_starts_in", ref nextStartsAt);
		}
	}

	/// <summary>
	/// Pairs a schedule day with the mission id for that day.
	/// </summary>
	public sealed class ScheduleEntry : JsonSerializable.ISerializable
	{
		public int day;
		public int mission;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("day", ref day);
			s.Serialize("mission", ref mission);
		}
	}

	public sealed class CadetMissionInfo : JsonSerializable.ISerializable
	{
		public int id;
		public string title;
		public string speaker;
		public string description;
		public string requirement;

		public ImageRef portrait;
		public ImageRef image;
		public ImageRef imageSmall;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("title", ref title);
			s.Serialize("speaker", ref speaker);
			s.Serialize("description", ref description);
			s.Serialize("portrait", ref portrait);
			s.Serialize("requirement", ref requirement);
			s.Serialize("image", ref image);
			s.Serialize("image_small", ref imageSmall);
		}
	}
}
