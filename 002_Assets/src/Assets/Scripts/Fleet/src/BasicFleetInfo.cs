using System;
using System.Collections.Generic;
using static JsonSerializable;

namespace Fleet
{
	public class BasicFleetInfo: ISerializable
	{
		public long fleetID;
		public string fleetName = "no name";
		public int starbaseLevel = 1;

		public long joinedEpochTime;
		public string enrollmentState; //Closed, open, restricted
		public long leaderPlayerDbid;

		//CLIENT SIDE DECLARATIONS
		public int iconIndex;
		public int minLevel;
		public string rank;
		private static ImageRef[] _iconOptions;//client-side only, define the icons the player can pick from

		public static List<long> InvitedList = new List<long>();

		/// <summary>
		/// Matching ignores case, and any value other than "restricted" or "open" gives CLOSED. str
		/// must not be null, since ToLower on null throws.
		/// </summary>
		public static FleetType EntrollmentStringToEnum(string str)
		{
			FleetType type = FleetType.CLOSED;
			switch (str.ToLower())
			{
			case "restricted" :
				type = FleetType.RESTRICTED;
				break;
			case "open":
				type = FleetType.OPEN;
				break;
			}
			return type;
		}

		public static string EntrollmentIntToString(int v)
		{
			FleetType type = (FleetType)v;
			if(type == FleetType.OPEN) return "OPEN";
			else if (type == 0) return "RESTRICTED";
			else return "CLOSED";
		}

		private static Dictionary<string, int> bgd;


		/// <summary>
		/// FleetInfo and FleetDetails call this first and then read their own keys, so these base
		/// keys are shared by every fleet payload.
		/// </summary>
		public virtual void Serialize(IStreamSerializer s)
		{

			s.Serialize("id", ref fleetID);
			s.Serialize("slabel", ref fleetName);
			s.Serialize("rank", ref rank);
			s.Serialize("epoch_time", ref joinedEpochTime);
			s.Serialize("enrollment", ref enrollmentState);
			s.Serialize("nicon_index", ref iconIndex);
			s.Serialize("nmin_level", ref minLevel);
			s.Serialize("nleader_player_dbid", ref leaderPlayerDbid);
			s.Serialize("nstarbase_level", ref starbaseLevel);
		}

		// minLevel & Level
		public string MinLevelString ()
		{
			// A zero minimum level means the fleet accepts players of any level.
			if (minLevel == 0)
			{
				return "No Level Restriction";
			}
			else
			{
				return "Player Lv. " + minLevel + "+ Fleet";
			}
		}


		public FleetType EntrollmentState ()
		{
			return EntrollmentStringToEnum (enrollmentState);
		}

		public string toString()
		{
			return "ID: " + fleetID + ", Name: " + fleetName + ", Rank: " + rank;
		}

		public int GetMaxFleetSize()
		{
			return MAX_FLEET_SIZE;
		}

		public int GetMaxSquadSize()
		{
			return MAX_SQUAD_SIZE;
		}

		public bool IsOpen()
		{
			return (this.enrollmentState == "OPEN");
		}

		public bool IsRestricted()
		{
			return (this.enrollmentState == "RESTRICTED");
		}

		/// <summary>
		/// iconIndex must be a valid index into GetIconOptions(), or the lookup throws
		/// IndexOutOfRangeException.
		/// </summary>
		public ImageRef GetIconRef()
		{
			return GetIconOptions()[iconIndex];
		}

		/// <summary>
		/// The array is built on the first call from the current character's factions and is cached
		/// in a static field shared by all instances. Later changes to the factions list are not
		/// reflected.
		/// </summary>
		public static ImageRef[] GetIconOptions ()
		{
			if (BasicFleetInfo._iconOptions != null)
			{
				return BasicFleetInfo._iconOptions;
			}

			List<Faction> validIconIndex = Account.Instance.character.factions;
			BasicFleetInfo._iconOptions = new ImageRef[validIconIndex.Count];
			for (int i = 0; i < validIconIndex.Count; i++)
			{
				BasicFleetInfo._iconOptions [i] = validIconIndex [i].icon;
			}
			return BasicFleetInfo._iconOptions;
		}

		private const int MAX_FLEET_SIZE = 50;
		private const int MAX_SQUAD_SIZE = 5;

	}

	public sealed class FleetInfo: BasicFleetInfo
	{
		public event System.Action OnFleetLoaded;

		/// <summary>
		/// OnFleetLoaded fires after the base fields are filled, so handlers see the new values.
		/// This runs on every Serialize call.
		/// </summary>
		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);

			if(OnFleetLoaded != null)
			{
				OnFleetLoaded();
			}

			GameNotificationChat.Chat.Update();
		}

		/// <summary>
		/// return true if the current player is a leader of the current loaded fleet
		/// </summary>
		/// <returns><c>true</c>, if leader was ised, <c>false</c> otherwise.</returns>
		public bool IsLeader ()
		{
			// A positive fleetID is required as well as the rank, so a cleared fleet never counts
			// as led. The rank match is case-sensitive.
			return ( this.fleetID > 0 && this.rank == "LEADER");
		}

		/// <summary>
		/// return true if the current player is an officer of the current loaded fleet
		/// </summary>
		/// <returns><c>true</c>, if officer was ised, <c>false</c> otherwise.</returns>
		public bool IsOfficer ()
		{
			return ( this.fleetID > 0 && this.rank == "OFFICER");
		}

		/// <summary>
		/// return true if the current player is a member of the current loaded fleet
		/// </summary>
		/// <returns><c>true</c>, if member was ised, <c>false</c> otherwise.</returns>
		public bool IsMember ()
		{
			return ( this.fleetID > 0 );
		}

	}

}
