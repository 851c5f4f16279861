/*
 * Defines two player records read through the JSON stream serializer: PlayerPublic, a fuller view
 * with character, fleet, locale, friend and online status, and PlayerBrief, a short form with name
 * and crew avatar.
 */
using static JsonSerializable;
using System;

[Serializable]
public class PlayerPublic : ISerializable
{
	public int id;
	public long dbid;
	/// <summary>
	/// The nested records start as new instances, so they are non-null before Serialize has run.
	/// </summary>
	public CharacterPublic character = new CharacterPublic();
	public Fleet.BasicFleetInfo fleetInfo = new Fleet.BasicFleetInfo();
	public string lang;
	public string timezone;
	public string locale;
	public bool fleet_eligible;
	public Friend.Status friendStatus = new Friend.Status();
	public OnlineStatus onlineStatus = new OnlineStatus();
	
	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("dbid", ref dbid);
		s.Serialize("lang", ref lang);
		s.Serialize("timezone", ref timezone);
		s.Serialize("locale", ref locale);

		s.Serialize<CharacterPublic>("character", ref character);
		s.Serialize<Fleet.BasicFleetInfo>("fleet", ref fleetInfo);
		s.Serialize("fleet_eligible", ref fleet_eligible);
		s.Serialize<Friend.Status>("friend_status", ref friendStatus);
		s.Serialize<OnlineStatus>("online_status", ref onlineStatus);
	}
}

[Serializable]
public class PlayerBrief : ISerializable
{
	public int id;
	public long dbid;
	public string displayName;
	/// <summary>
	/// Unlike the nested records in PlayerPublic, crewAvatar has no initializer and stays null
	/// until serialized.
	/// </summary>
	public CrewAvatar crewAvatar;
	
	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("dbid", ref dbid);
		s.Serialize("display_name", ref displayName);
		s.Serialize<CrewAvatar>("crew_avatar", ref crewAvatar);
	}
}
