/*
 * Describes a place where an item can be obtained. Factory chooses the subclass from the "type"
 * entry: shuttle tokens become TokenSource, conflict jackpots become JackpotSource, and every
 * other type, ship battles included, becomes QuestSource. PrepareSourceListForDisplay pairs each
 * source with its mission and quest overview, fetching unknown missions in a single call.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public abstract class ItemSource : ISerializable
{
	// the values are the server's source type numbers
	public enum Type
	{
		Quest = 0,
		ShuttleToken = 1,
		ShipBattle = 2,
		ConflictJackpot = 3
	}

	public sealed class DisplayRec
	{
		public ItemSource source;
		public Mission mission;
		public Timeline.ReplayableQuest questOverview;
	}

	public class QuestSource : ItemSource
	{
		public int mission;
		public int dispute = -1;
		public string place;
		public Quest.MasteryLevel mastery = Quest.MasteryLevel.Standard;

		public Dispute Dispute
		{
			// Each access searches the character's current dispute list by ID, so the result
			// follows later updates.
			get { return Account.Instance.character.disputes.Find(d => d.id == dispute); }
		}

		public Dispute.History DisputeHistory
		{
			get { return Account.Instance.character.disputeHistories.Find(h => h.id == dispute); }
		}

		// the quest's place is not on the player's map yet
		public bool PlaceUnknown
		{
			get { return place == null || Account.Instance.character.navMap.FindPlace(place) == null; }
		}

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("mission", ref mission);
			s.Serialize("dispute", ref dispute);
			s.Serialize("place", ref place);
			s.SerializeEnum("mastery", ref mastery);
		}
	}

	public sealed class JackpotSource : QuestSource
	{
	}

	public sealed class TokenSource : ItemSource
	{
		public bool HasTokens
		{
			// The source's ID is used as the item archetype ID when counting owned tokens.
			get { return Account.Instance.character.GetItemCount(id) > 0; }
		}
	}

	public Type type;
	public int id;
	public string name;
	public int chance_grade;

	public virtual void Serialize(IStreamSerializer s)
	{
		s.SerializeEnum("type", ref type);
		s.Serialize("id", ref id);
		s.Serialize("name", ref name);
		s.Serialize("chance_grade", ref chance_grade);
	}

	public static object Factory(IDictionary<string, object> data)
	{
		object rawType;
		data.TryGetValue("type", out rawType);
		// Only the type entry is copied into a probe, and the probe is deserialized so that the
		// enum is parsed the same way Serialize parses it.
		var probe = new Dictionary<string, object> { { "type", rawType } };
		var reader = new TypeProbe();
		Deserialize(reader, probe);
		switch (reader.type)
		{
			case Type.ShuttleToken:
				return new TokenSource();
			case Type.ConflictJackpot:
				return new JackpotSource();
			default:
				// This default also catches a missing or unrecognised type.
				return new QuestSource();
		}
	}

	// quest sources show with their mission and the quest's place in it, which may first have to be fetched
	public static void PrepareSourceListForDisplay(List<ItemSource> sources, Action<List<DisplayRec>> callback)
	{
		var displays = new List<DisplayRec>();
		var missionIds = new List<int>();
		for (int i = 0; sources != null && i < sources.Count; i++)
		{
			var questSource = sources[i] as QuestSource;
			// Mission IDs of 0 and repeated IDs are skipped, so each mission is asked for once.
			if (questSource != null && questSource.mission != 0 && !missionIds.Contains(questSource.mission))
			{
				missionIds.Add(questSource.mission);
			}
		}
		Account.Instance.character.FindOrFetchMissions(missionIds, missions => {
			for (int i = 0; sources != null && i < sources.Count; i++)
			{
				// Every source gets a record, in the original order. For example, the sources
				// [quest in mission 5 with ID 7, token 3, quest in mission 5 with ID 9] produce
				// three records, and the first and third share mission 5 with overviews 7 and 9.
				var display = new DisplayRec();
				display.source = sources[i];
				var questSource = sources[i] as QuestSource;
				if (questSource != null)
				{
					display.mission = Array.Find(missions, m => m != null && m.id == questSource.mission);
					if (display.mission != null && display.mission.quests != null)
					{
						// The quest overview is matched by the source's own ID.
						display.questOverview = display.mission.quests.Find(q => q.id == questSource.id);
					}
				}
				displays.Add(display);
			}
			callback(displays);
		});
	}

	private sealed class TypeProbe : ISerializable
	{
		public Type type;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeEnum("type", ref type);
		}
	}
}
