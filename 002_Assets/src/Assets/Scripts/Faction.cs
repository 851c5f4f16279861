/*
 * Faction data and lookups built on the current character. Serialize maps every field; when
 * loading, it runs AfterLoad and raises FactionChanged if a tracked field changed. The helpers
 * derive the reputation label from the faction config and find the home place on the nav map. They
 * also find the character event whose shuttle content covers this faction's token, and fetch
 * shuttle rewards from the server when the field is still unset.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class Faction : NetMsg.RootObject, ISerializable
{
	public sealed class EventWinnerRewards : ISerializable
	{
		public int event_instance_id;
		public Timestamp expires_in;
		public Reward[] rewards = new Reward[0];

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("event_instance_id", ref event_instance_id);
			s.SerializeTimestamp("expires_in", ref expires_in);
			s.SerializeArray("rewards", ref rewards);
		}
	}

	public int id;
	public string name;
	public int reputation;
	public bool discovered;
	public string home_system;
	public string shop_layout;
	public int shuttle_token_id;
	public Item shuttle_token_preview_item;
	public ImageRef icon;
	public ImageRef representative_icon;
	public ImageRef representative_full_body;
	public ImageRef reputation_icon;
	public ImageRef reputation_item_icon;
	public Reward[] shuttle_mission_rewards;
	public EventWinnerRewards[] event_winner_rewards;

	public event Action FactionChanged;

	public override string GetObjectTypeName()
	{
		return "faction";
	}

	public void Serialize(IStreamSerializer s)
	{
		bool changed = s.Serialize("id", ref id);
		changed |= s.Serialize("name", ref name);
		changed |= s.Serialize("reputation", ref reputation);
		changed |= s.Serialize("discovered", ref discovered);
		changed |= s.Serialize("home_system", ref home_system);
		changed |= s.Serialize("shop_layout", ref shop_layout);
		changed |= s.Serialize("shuttle_token_id", ref shuttle_token_id);
		// The preview item and the five image refs are mapped but not OR-ed into changed, so a
		// change only to them raises no FactionChanged.
		s.Serialize("shuttle_token_preview_item", ref shuttle_token_preview_item);
		s.Serialize("icon", ref icon);
		s.Serialize("representative_icon", ref representative_icon);
		s.Serialize("representative_full_body", ref representative_full_body);
		s.Serialize("reputation_icon", ref reputation_icon);
		s.Serialize("reputation_item_icon", ref reputation_item_icon);
		changed |= s.SerializeArray("shuttle_mission_rewards", ref shuttle_mission_rewards);
		changed |= s.SerializeArray("event_winner_rewards", ref event_winner_rewards);
		// When writing, the method stops after mapping the fields; AfterLoad and the event run
		// only on load.
		if (!s.isLoading)
		{
			return;
		}
		AfterLoad();
		if (changed && FactionChanged != null)
		{
			FactionChanged();
		}
	}

	public string GetReputationLabel()
	{
		var bucket = ConfigFromServer.Instance.factionConfig.FindReputationBucket(reputation);
		// A reputation with no matching bucket gives an empty label.
		return bucket != null ? bucket.name : string.Empty;
	}

	// the faction's home is its home system's default place
	public NavMap.Place FindHomePlace()
	{
		NavMap map = Account.Instance.character.navMap;
		NavMap.System system = map.FindSystem(home_system);
		if (system == null)
		{
			return null;
		}
		NavMap.Place home = map.FindPlace(system.defaultPlace);
		if (home != null)
		{
			return home;
		}
		// If the system's default place is missing, falls back to the system's first place, or
		// returns null when the system has no places.
		List<NavMap.Place> places = map.GetPlacesForSystem(system);
		return places.Count > 0 ? places[0] : null;
	}

	// the running event that overrides this faction's shuttle missions
	public GameEvent FindGameEventForShuttleTokens()
	{
		List<GameEvent> events = Account.Instance.character.events;
		for (int i = 0; events != null && i < events.Count; i++)
		{
			// Only events whose content is ShuttleEventContent with an entry for this token
			// qualify, and the first one in list order wins.
			var content = events[i].content as GameEvent.ShuttleEventContent;
			if (content != null && content.ForToken(shuttle_token_id) != null)
			{
				return events[i];
			}
		}
		return null;
	}

	public GameEvent.ShuttleOverride FindGameEventShuttleDataForShuttleTokens()
	{
		GameEvent gameEvent = FindGameEventForShuttleTokens();
		// The cast holds because FindGameEventForShuttleTokens returns only events with shuttle
		// content.
		return gameEvent != null ? ((GameEvent.ShuttleEventContent)gameEvent.content).ForToken(shuttle_token_id) : null;
	}

	// the rewards come with the faction once the server has been asked for them
	public void GetShuttleRewards(Action<Reward[]> callback)
	{
		// A set field is passed to the callback at once. Otherwise RefreshFaction runs, and the
		// callback reads the field afterwards, falling back to an empty array if it is still null.
		// On error the standard error panel handles it and the callback is not called.
		if (shuttle_mission_rewards != null)
		{
			callback(shuttle_mission_rewards);
			return;
		}
		CharacterMessages.RefreshFaction(id,
			response => callback(shuttle_mission_rewards ?? new Reward[0]),
			ErrorPanel.DoStandardError);
	}
}
