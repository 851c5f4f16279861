/*
 * Holds a character's public profile (id, name, level, location, ship, avatar and crew) and maps
 * it to and from the stream serializer. The battle stations roster is initialised but not
 * serialized here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]	
public class CharacterPublic : JsonSerializable.ISerializable 
{
    public int id;
    public string display_name;
	public int level = 1;
	
	public Location location = new Location();
	
	public BattleStations.Roster battleStations = new BattleStations.Roster();
	
	public CrewAvatar crewAvatar = null;
	public ShipInfo currentShip = null;
	public List<CrewInfo> crew = new List<CrewInfo>();
	
	#region Serialization

    /// <summary>
    /// battleStations has no key here, so it keeps its constructed empty roster.
    /// </summary>
    public void Serialize( JsonSerializable.IStreamSerializer s )
    {
        s.Serialize( "id", ref this.id );
        s.Serialize( "display_name", ref this.display_name );
		s.Serialize( "level", ref this.level );
		s.Serialize( "location", ref this.location );
		s.Serialize( "current_ship", ref this.currentShip );
        s.Serialize( "crew_avatar", ref this.crewAvatar );
		s.SerializeList( "crew", ref this.crew );
    }
	
	#endregion
	
	#region Data Interface
	
	/// <summary>
	/// A read-only view of the ship assigned by the "current_ship" key; it may be null.
	/// </summary>
	public ShipInfo CurrentShip
	{
		get 
		{
			return currentShip;
		}
	}
	
	#endregion
}
