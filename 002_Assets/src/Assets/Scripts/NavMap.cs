/*
 * Holds the sector map as the server sends it: a list of star systems and a list of places, where
 * each place names its system by symbol. Serialize reads or writes both lists. When loading, it
 * raises a change event for each list whose SerializeList call reported a change. Lookups go by
 * symbol and return null, or an empty list, when nothing matches. A system's faction can be
 * overridden on the client without touching the served value.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class NavMap : ISerializable
{
	public class System : ISerializable
	{
		public int id;
		public string symbol;
		public string displayName;
		public float x;
		public float y;
		public int star;
		public int decorator;
		public int scale;
		public string faction;
		public bool active;
		public string defaultPlace;
		/// <summary>
		/// This is a client-side link that Serialize neither reads nor writes, and the same holds
		/// for _factionOverride.
		/// </summary>
		public SectorMapStar starMapObj;

		private string _factionOverride;

		// a dispute paints the system in its own colours while it lasts
		public string FactionToUse
		{
			// A null override falls back to faction, so OverrideFaction(null) restores the served
			// value.
			get { return _factionOverride ?? faction; }
		}

		public void OverrideFaction(string overrideFaction)
		{
			_factionOverride = overrideFaction;
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("display_name", ref displayName);
			s.Serialize("x", ref x);
			s.Serialize("y", ref y);
			s.Serialize("star", ref star);
			s.Serialize("decorator", ref decorator);
			s.Serialize("scale", ref scale);
			s.Serialize("faction", ref faction);
			s.Serialize("active", ref active);
			s.Serialize("default_place", ref defaultPlace);
		}
	}

	public class ClientAsset : ISerializable
	{
		public string mapFile;
		public string mapImage;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("map_file", ref mapFile);
			s.Serialize("map_image", ref mapImage);
		}
	}

	public class Place : ISerializable
	{
		public int id;
		public string symbol;
		public string system;
		public string displayName;
		public bool visited;
		public ClientAsset clientAsset = new ClientAsset();

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("system", ref system);
			s.Serialize("display_name", ref displayName);
			s.Serialize("visited", ref visited);
			s.Serialize("client_asset", ref clientAsset);
		}
	}

	public List<System> systems = new List<System>();
	public List<Place> places = new List<Place>();

	public event Action OnSystemsChanged;
	public event Action OnPlacesChanged;

	public IEnumerable<Location> AllLocations
	{
		get
		{
			// Lazy: each enumeration walks places anew and yields fresh Location objects holding
			// the place's system and its own symbol.
			for (int i = 0; i < places.Count; i++)
			{
				var location = new Location();
				location.system = places[i].system;
				location.place = places[i].symbol;
				yield return location;
			}
		}
	}

	public void Serialize(IStreamSerializer s)
	{
		bool systemsChanged = s.SerializeList("systems", ref systems);
		bool placesChanged = s.SerializeList("places", ref places);
		if (!s.isLoading)
		{
			return;
		}
		// Both lists are serialized before either event fires, so a handler for one list already
		// sees the other updated.
		if (systemsChanged && OnSystemsChanged != null)
		{
			OnSystemsChanged();
		}
		if (placesChanged && OnPlacesChanged != null)
		{
			OnPlacesChanged();
		}
	}

	public System FindSystem(string symbol)
	{
		return systems.Find(system => system.symbol == symbol);
	}

	public Place FindPlace(string symbol)
	{
		return places.Find(place => place.symbol == symbol);
	}

	public List<Place> GetPlacesForSystem(System system)
	{
		// Places match on the system's symbol, not its id. A null system yields an empty list
		// rather than null.
		return system == null ? new List<Place>() : places.FindAll(place => place.system == system.symbol);
	}

	// the systems the player has found: all the server lists (the map draws the inactive ones greyed, without places)
	public List<System> GetKnownSystems()
	{
		// Returns a copy, so callers may sort or trim it without changing systems.
		return new List<System>(systems);
	}
}
