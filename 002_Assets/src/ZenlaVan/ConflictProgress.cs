/*
 * Holds the state of one conflict run as read from the serializer: challenges, results, stages,
 * status and per-challenge difficulty modifiers. On load it links each challenge to itself and
 * sets each result's parent, so later lookups and difficulty queries resolve through this object.
 * OnModifierAdded fires only for modifiers that are new or changed compared with the values held
 * before the load. Reading a Started status fires a tutorial event. The crew array and the
 * skill-modifier source are looked up on first use and cached. ConflictCompleteResponse adds
 * jackpot progress to a quest response.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

namespace Conflict
{
	public class ConflictProgress : ChallengeContainer, ICrewSkillModifierSource, ISerializable
	{
		public string symbol;
		public int id;
		public int mission_id;
		public string title;
		public int[] crewIds;
		public List<Stage> stages = new List<Stage>();
		public int starting_challenge_id;
		public List<Challenge> challenges = new List<Challenge>();
		public List<ChallengeResult> results = new List<ChallengeResult>();
		public bool star_background;
		public string material_bundle;
		public ConflictStatus status;
		public string text;
		public int tired_crew_id;
		public Dictionary<string, int> difficulty_modifiers = new Dictionary<string, int>();
		public Rewards pendingRewards = new Rewards();
		public bool cadetChallenge;
		public string cadet_crew_select_info;
		public Quest.MasteryLevel mastery_level;

		/// <summary>
		/// Filled on the first read of crew and not cleared by Serialize.
		/// </summary>
		private Crew[] _crew;

		/// <summary>
		/// Resolved on the first call to GetCrewSkillModifier from this run's mission, then reused.
		/// </summary>
		private ICrewSkillModifierSource _modifierSource;

		public delegate void ModifierHandler(int challengeId, int modifier);

		public event ModifierHandler OnModifierAdded;

		public List<Stage> Stages {
			get { return stages; }
		}

		public List<Challenge> Challenges {
			get { return challenges; }
		}

		public Challenge StartingChallenge {
			get {
				return FindChallengeById(starting_challenge_id);
			}
		}

		public bool StarBackground {
			get { return star_background; }
		}

		public string MaterialBundle {
			get { return material_bundle; }
		}

		public Crew[] crew {
			get {
				if (_crew == null)
				{
					Character c = Account.Instance.character;
					_crew = new Crew[crewIds.Length];
					for (int i = 0; i < _crew.Length; i++)
					{
						_crew[i] = c.FindCrew(crewIds[i]);
					}
				}
				return _crew;
			}
		}

		/// <summary>
		/// Finds the largest grid_x plus one. Columns 0 and 2 give 3, and an empty list gives 0.
		/// </summary>
		public int GridWidth {
			get {
				int result = 0;
				for (int i = 0; i < challenges.Count; i++)
				{
					result = Math.Max(result, challenges[i].grid_x + 1);
				}

				return result;
			}
		}

		public int GridHeight {
			get {
				int result = 0;
				for (int i = 0; i < challenges.Count; i++)
				{
					result = Math.Max(result, challenges[i].grid_y + 1);
				}

				return result;
			}
		}

		public void Serialize( IStreamSerializer s )
		{
			// The modifiers are copied before loading so that, afterwards, only new or changed
			// entries are reported to OnModifierAdded.
			var oldModifiers = new Dictionary<string,int>(difficulty_modifiers);

			s.Serialize("symbol", ref symbol);
			s.Serialize("id", ref id);
			s.Serialize("mission_id", ref mission_id);
			s.Serialize("title", ref title);
			s.SerializeArray<int>("crew", ref crewIds);
			s.SerializeList<List<Stage>>("stages", ref stages);
			s.Serialize("starting_challenge_id", ref starting_challenge_id);
			s.SerializeList<List<Challenge>>("challenges", ref challenges);
			s.Serialize("star_background", ref star_background);
			s.Serialize("material_bundle", ref material_bundle);
			// The tutorial event fires only when SerializeEnum returns true for status and the
			// status is Started. The mission symbol is added only when the mission is found.
			if (s.SerializeEnum<ConflictStatus>("status", ref status))
			{
				if (status == ConflictStatus.Started)
				{
					Dictionary<String,String> dictionary = new Dictionary<string, string> ();
					dictionary["event"] = "ConflictStarted";
					dictionary["symbol"] = symbol;
					Mission mission = Account.Instance.character.GetMissionById(mission_id);
					if (mission != null)
					{
						dictionary["mission"] = mission.symbol;
					}
					TutorialStateMachineManager.Instance.FireEvent(dictionary);
				}
			}
			s.SerializeList<List<ChallengeResult>>("results", ref results);
			s.Serialize("text", ref text);
			s.Serialize("tired_crew_id", ref tired_crew_id);
			s.SerializeDictionary<int>("difficulty_modifiers", ref difficulty_modifiers);
			s.Serialize<Rewards>("pending_rewards", ref pendingRewards);
			s.Serialize("cadet", ref cadetChallenge);
			s.Serialize("cadet_crew_select_info", ref cadet_crew_select_info);
			s.SerializeEnum<Quest.MasteryLevel>("mastery_level", ref mastery_level);

			if (s.isLoading)
			{
				// Linking waits until the whole challenge list is loaded, because ConnectLinks
				// resolves child ids through FindChallengeById.
				for (int i = 0; i < challenges.Count; i++)
				{
					challenges[i].ConnectLinks(this);
				}

				for (int i = 0; i < results.Count; i++)
				{
					results[i].parent = this;
				}

				if (OnModifierAdded != null)
				{
					// For example, if the old modifiers were {"3": 2} and the new ones are {"3":
					// 2, "5": 4}, only (5, 4) is raised. A removed key raises nothing. Each key
					// must parse as an integer.
					foreach(var entry in difficulty_modifiers)
					{
						if (oldModifiers.ContainsKey(entry.Key))
						{
							if (oldModifiers[entry.Key] == entry.Value)
							{
								continue;
							}
						}
						OnModifierAdded(int.Parse(entry.Key), entry.Value);
					}
				}
			}
		}

		public float GetCrewSkillModifier(Crew crew)
		{
			if (_modifierSource == null)
			{
				Mission mission = Account.Instance.character.GetMissionById(mission_id);
				_modifierSource = ConflictUtil.FindModifierSource(mission);
			}
			return _modifierSource.GetCrewSkillModifier(crew);
		}

		public bool IsComplete()
		{
			return status == ConflictStatus.Succeeded || status == ConflictStatus.Failed;
		}

		public bool CanRepeat()
		{
			return !cadetChallenge;
		}

		public Stage FindStage(int x)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				if (stages[i].grid_x == x)
					return stages[i];
			}
			return null;
		}

		public Challenge FindChallengeById(int id)
		{
			for (int i = 0; i < challenges.Count; i++)
			{
				if (challenges[i].id == id)
					return challenges[i];
			}
			return null;
		}

		public ChallengeResult FindResultById(int id)
		{
			for (int i = 0; i < results.Count; i++)
			{
				if (results[i].id == id)
					return results[i];
			}
			return null;
		}

		/// <summary>
		/// Walks the results in order and returns the last one before the first result with crew 0.
		/// For crew ids 12, 9, 0, 4 it returns results[1]. It returns null when the list is empty
		/// or the first result has crew 0.
		/// </summary>
		public ChallengeResult GetLastCompletedResult()
		{
			if (results == null || results.Count == 0)
			{
				return null;
			}
			ChallengeResult result = results[0];
			if (result.crew == 0)
			{
				return null;
			}
			for (int i = 1; i < results.Count; i++)
			{
				if (results[i].crew == 0)
				{
					break;
				}
				result = results[i];
			}
			return result;
		}

		/// <summary>
		/// Returns the index of the first result with crew 0, so for crew ids 12, 9, 0, 4 it
		/// returns 2. It returns Count when every result has a crew, and -1 when there are no
		/// results.
		/// </summary>
		public int GetCurrentResultIndex()
		{
			if (results == null || results.Count == 0)
			{
				return -1;
			}
			for (int i = 0; i < results.Count; i++)
			{
				if (results[i].crew == 0)
				{
					return i;
				}
			}
			return results.Count;
		}

		/// <summary>
		/// The base value comes from the mastery array, and any modifier stored under the id string
		/// is added to it. For example, 40 at the level plus a modifier of 6 gives 46.
		/// </summary>
		public int GetTotalDifficulty(Challenge challenge, Quest.MasteryLevel level)
		{
			int total = challenge.difficulty_by_mastery[(int)level];
			if (difficulty_modifiers.ContainsKey(challenge.id.ToString()))
			{
				total += difficulty_modifiers[challenge.id.ToString()];
			}
			return total;
		}

		public int GetTotalDifficulty(Challenge challenge)
		{
			return GetTotalDifficulty(challenge, mastery_level);
		}
	}

	/// <summary>
	/// Adds jackpot completion before and after the run, at a given mastery level, to the base
	/// response.
	/// </summary>
	public class ConflictCompleteResponse : Rewards.EphemeralQuestResponse
	{
		public class CompletionProgress : ISerializable {
			public Quest.MasteryLevel level;
			public Timeline.Completion before;
			public Timeline.Completion after;

			public void Serialize(IStreamSerializer s)
			{
				s.SerializeEnum<Quest.MasteryLevel>("level", ref level);
				s.Serialize<Timeline.Completion>("before", ref before);
				s.Serialize<Timeline.Completion>("after", ref after);
			}
		}

		public CompletionProgress jackpotProgress;

		public ConflictCompleteResponse ()
		{

		}

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize<CompletionProgress>("jackpot_progress", ref jackpotProgress);
		}
	}
}
