/*
 * Holds one mission read from the server: its story fields, map marker, stars, state, kind,
 * replayable quests and current quest. Serialize reads or writes every field; when loading it also
 * links each quest back to this mission, rebuilds or updates the current quest, calls AfterLoad
 * and raises Changed if any tracked field changed. The remaining methods resume the current quest,
 * find the linked event and dispute, and add up completion and mastery stars over the replayable
 * quests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

public class Mission : NetMsg.RootObject, ISerializable
{
	public enum State
	{
		Unstarted,
		Started,
		Completed,
		RESOLVED
	}

	public enum Kind
	{
		Standard,
		CadetChallenge,
		Expedition
	}

	public int id;
	public string symbol;
	public string description;
	/// <summary>
	/// -1 is the default when the server sends no episode.
	/// </summary>
	public int episode = -1;
	public string episode_title;
	public ImageRef episode_portrait;
	public bool main_story;
	public bool exclude_from_timeline;
	public int dispute_id;
	public int event_id;
	public Vector2 marker;
	public ImageRef marker_icon;
	public int stars_earned;
	public int total_stars;
	public State state;
	public Kind kind;
	public List<Timeline.ReplayableQuest> quests;
	public Quest current_quest;

	public event Action Changed;

	public bool IsStandard { get { return kind == Kind.Standard; } }

	public bool IsCadetChallenge { get { return kind == Kind.CadetChallenge; } }

	public bool IsExpedition { get { return kind == Kind.Expedition; } }

	public override string GetObjectTypeName()
	{
		return "mission";
	}

	public void Serialize(IStreamSerializer s)
	{
		bool changed = s.Serialize("id", ref id);
		changed |= s.Serialize("symbol", ref symbol);
		changed |= s.Serialize("description", ref description);
		changed |= s.Serialize("episode", ref episode);
		changed |= s.Serialize("episode_title", ref episode_title);
		// The episode portrait and the marker icon are not counted as changes, so updates to them
		// alone raise no Changed.
		s.Serialize("episode_portrait", ref episode_portrait);
		changed |= s.Serialize("main_story", ref main_story);
		changed |= s.Serialize("exclude_from_timeline", ref exclude_from_timeline);
		changed |= s.Serialize("dispute_id", ref dispute_id);
		changed |= s.Serialize("event_id", ref event_id);
		changed |= s.Serialize("marker", ref marker);
		s.Serialize("marker_icon", ref marker_icon);
		changed |= s.Serialize("stars_earned", ref stars_earned);
		changed |= s.Serialize("total_stars", ref total_stars);
		changed |= s.SerializeEnum("state", ref state);
		changed |= s.SerializeEnum("type", ref kind);
		changed |= s.SerializeList("quests", ref quests);
		// Called with |= rather than ||, so the current quest is handled even when an earlier
		// field already changed.
		changed |= SerializeCurrentQuest(s);
		// Saving stops here, so quest linking, AfterLoad and Changed happen only on load.
		if (!s.isLoading)
		{
			return;
		}
		for (int i = 0; quests != null && i < quests.Count; i++)
		{
			// Each replayable quest is given its mission after the list is read, including quests
			// kept from an earlier load.
			quests[i].SetMission(this);
		}
		// AfterLoad runs on every load, before Changed and whether or not anything changed.
		AfterLoad();
		if (changed && Changed != null)
		{
			Changed();
		}
	}

	// the current quest's class follows its quest_type and knows the mission it belongs to
	private bool SerializeCurrentQuest(IStreamSerializer s)
	{
		if (s.isSaving)
		{
			// When saving, the quest is written as it stands, and saving never counts as a change.
			s.Serialize("current_quest", ref current_quest);
			return false;
		}
		// A missing key leaves the current quest untouched.
		if (!s.HasKey("current_quest"))
		{
			return false;
		}
		var raw = s.GetValue("current_quest") as IDictionary<string, object>;
		// A key whose value is not a dictionary, such as null, clears the quest and counts as a
		// change only if there was one.
		if (raw == null)
		{
			bool had = current_quest != null;
			current_quest = null;
			return had;
		}
		object rawId;
		raw.TryGetValue("id", out rawId);
		// A new quest object is made when there is none or the ids differ; an id matching the
		// current quest, or no id at all, reuses the existing object and updates it in place.
		// Convert.ToInt64 accepts whatever numeric type the JSON gave.
		if (current_quest == null || (rawId != null && Convert.ToInt64(rawId) != current_quest.id))
		{
			current_quest = Quest.QuestFactory(raw);
		}
		// If QuestFactory gives no quest, nothing is filled and no change is reported.
		if (current_quest == null)
		{
			return false;
		}
		// The mission is set before the fields are read, so the quest can refer to it while
		// deserializing.
		current_quest.mission = this;
		Deserialize(current_quest, raw, s.Mode);
		// Any present quest counts as a change, even when its values came back the same.
		return true;
	}

	public bool IsActive()
	{
		return state == State.Started;
	}

	// cadet challenges and expeditions run from their own panels, not from the map
	public bool ShowQuests()
	{
		return IsStandard;
	}

	public void Continue(Quest previous)
	{
		// Nothing happens when the current quest is the one just finished or is already complete;
		// otherwise it travels to its place and resumes, with no callback.
		if (current_quest != null && current_quest != previous && current_quest.status != Quest.Status.Completed)
		{
			current_quest.TravelAndResume(null);
		}
	}

	// once the ship reaches the current quest's place, the quest starts or resumes there
	public void AfterTravelToQuest()
	{
		if (current_quest != null && current_quest.status != Quest.Status.Completed)
		{
			current_quest.Resume(null);
		}
	}

	public T FindEventContentStrict<T>() where T : GameEvent.EventContent
	{
		// An event_id of 0 means no event; the result is null also when the event is not found or
		// its content is of another type.
		GameEvent gameEvent = event_id != 0 ? Account.Instance.character.FindEvent(event_id) : null;
		return gameEvent != null ? gameEvent.content as T : null;
	}

	public Dispute GetDispute()
	{
		List<Dispute> disputes = Account.Instance.character.disputes;
		// Null when no dispute on the character has this mission's dispute id.
		return disputes.Find(dispute => dispute.id == dispute_id);
	}

	/// <summary>
	/// Adds to the caller's counts instead of resetting them, so callers start both at zero; only
	/// replayable quests count.
	/// </summary>
	public void GetCompletion(ref int completed, ref int total)
	{
		for (int i = 0; quests != null && i < quests.Count; i++)
		{
			if (!quests[i].isReplayableType())
			{
				continue;
			}
			total++;
			if (quests[i].Complete)
			{
				completed++;
			}
		}
	}

	public float PercentComplete()
	{
		int completed = 0;
		int total = 0;
		GetCompletion(ref completed, ref total);
		// 3 of 4 replayable quests complete gives 75; a mission with none gives 0 rather than
		// dividing by zero.
		return total > 0 ? completed * 100f / total : 0f;
	}

	public void GetStarsForMastery(Quest.MasteryLevel mastery, ref int stars, ref int maxStars)
	{
		// The mastery enum value is used as an index into each quest's mastery levels; quests
		// without that level are skipped.
		int level = (int)mastery;
		for (int i = 0; quests != null && i < quests.Count; i++)
		{
			Timeline.ReplayableQuest quest = quests[i];
			if (!quest.isReplayableType() || quest.masteryLevels == null || level < 0 || level >= quest.masteryLevels.Count)
			{
				continue;
			}
			Timeline.Completion progress = quest.masteryLevels[level].progress;
			if (progress != null)
			{
				// Progress and goal are summed over quests, so two quests at 2 of 3 and 1 of 3
				// give 3 of 6 stars.
				stars += progress.progress;
				maxStars += progress.goal;
			}
		}
	}
}
