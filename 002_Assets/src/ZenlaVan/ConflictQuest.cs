/*
 * Describes a conflict as an offered quest rather than a run in progress. It plays the same
 * challenge-container role as ConflictProgress but keeps no results of its own, so result lookups
 * go to the character's active conflict only when the ids match. Its difficulty has no modifiers.
 * ConflictUtil and TiredModifierSource choose the crew skill multiplier: an expedition mission
 * supplies its event content, and anything else falls back to the tired coefficient. OpenUI sends
 * the player either to crew selection or to the running conflict. CrewRequirement, Stage and Intro
 * are plain data read by the serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JsonSerializable;

namespace Conflict
{
	public class TiredModifierSource : ICrewSkillModifierSource
	{
		/// <summary>
		/// A single shared instance, kept single by the private constructor.
		/// </summary>
		public static readonly TiredModifierSource Instance = new TiredModifierSource();

		public float GetCrewSkillModifier(Crew crew)
		{
			// A tired crew member gets the server's tired coefficient, and any other crew member
			// gets 1.
			return crew.Tired ? ConfigFromServer.Instance.conflict.tired_crew_coefficient : 1.0f;
		}

		private TiredModifierSource() { }
	}

	static class ConflictUtil
	{
		/// <summary>
		/// A null mission or a non-expedition mission gives the tired source. An expedition whose
		/// content lookup returns null also falls back to it through ??.
		/// </summary>
		internal static ICrewSkillModifierSource FindModifierSource(Mission mission)
		{
			ICrewSkillModifierSource source = null;
			if (mission != null && mission.IsExpedition)
			{
				source = mission.FindEventContentStrict<GameEvent.ExpeditionContent>();
			}
			return source ?? TiredModifierSource.Instance;
		}
	}

	public class ConflictQuest : Quest, ChallengeContainer, ICrewSkillModifierSource
	{
		public List<Stage> stages = new List<Stage>();
		public string description;
		public CrewRequirement crew_requirements;
		public List<string> traits_used;
		public List<Challenge> challenges = new List<Challenge>();
		public List<int> crew;
		public int starting_challenge_id;
		public bool locked;
		public bool star_background;
		public string material_bundle;
		public QuestMastery[] masteryLevels;
		public bool cadetChallenge;
		public string cadet_crew_select_info;
		public int missionId;

		private ICrewSkillModifierSource _modifierSource;

		public ConflictQuest() {}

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

		/// <summary>
		/// The base class fields are read or written first. AfterLoad runs after every call, both
		/// when saving and when loading.
		/// </summary>
		public override void Serialize( IStreamSerializer s )
		{
			base.Serialize(s);
			s.Serialize("description", ref description);
			s.Serialize<CrewRequirement>("crew_requirement", ref crew_requirements);
			s.SerializeList<List<string>>("traits_used", ref traits_used);
			s.Serialize<Intro>("intro", ref intro);
			s.SerializeList<List<int>>("crew", ref crew);
			s.SerializeList<List<Stage>>("stages", ref stages);
			s.Serialize("starting_challenge_id", ref starting_challenge_id);
			s.SerializeList<List<Challenge>>("challenges", ref challenges);
			s.Serialize("locked", ref locked);
			s.Serialize("star_background", ref star_background);
			s.Serialize("material_bundle", ref material_bundle);
			s.SerializeArray<QuestMastery>("mastery_levels", ref masteryLevels);
			s.Serialize("cadet", ref cadetChallenge);
			s.Serialize("cadet_crew_select_info", ref cadet_crew_select_info);
			s.Serialize("mission_id", ref missionId);

			// Linking waits until every challenge is loaded, because ConnectLinks resolves child
			// ids against this quest.
			if (s.isLoading)
			{
				for (int i = 0; i < challenges.Count; i++)
				{
					challenges[i].ConnectLinks(this);
				}
			}

			AfterLoad();
		}

		public float GetCrewSkillModifier(Crew crew)
		{
			if (_modifierSource == null)
			{
				_modifierSource = ConflictUtil.FindModifierSource(FindMission());
			}
			return _modifierSource.GetCrewSkillModifier(crew);
		}

		public Mission FindMission()
		{
			// The quest's own mission field is preferred, and the lookup by missionId is used only
			// when that field is null.
			return mission ?? Account.Instance.character.GetMissionById(missionId);
		}

		public override bool OpenUI(Quest.MasteryLevel mastery = Quest.MasteryLevel.Standard)
		{
			return OpenUI(MissionQuestContext.ForQuest(this), mastery);
		}

		/// <summary>
		/// The base gate is always checked at Standard mastery, and the requested mastery only
		/// reaches crew selection. With no active run, a run of another quest, or a run that is
		/// NotStarted or Completed, crew selection opens. Otherwise the running conflict panel
		/// opens.
		/// </summary>
		public bool OpenUI(QuestContext context, Quest.MasteryLevel mastery = MasteryLevel.Standard)
		{
			if (!base.OpenUI(Quest.MasteryLevel.Standard))
			{
				return false;
			}

			ConflictProgress progress = Account.Instance.character.activeConflict;

			if (progress == null || progress.id != this.id || progress.status == ConflictStatus.NotStarted || progress.status == ConflictStatus.Completed)
			{
				ConflictCrewSelectPanel.Open(this, context, mastery);
			}
			else
			{
				ConflictPanel.Open(progress, context);
			}
			return true;
		}

		public override void ShowIntro(Action next, bool force = false)
		{
			// Skips the confirm panel when there is no intro, or when the call is not forced and
			// the base gate refuses. Either way the base intro runs directly.
			if ((intro == null) || (!force && !base.OpenUI(Quest.MasteryLevel.Standard)))
			{
				base.ShowIntro(next, force);

				return;
			}

			var context = new MissionResponsePanel.ConfirmContext()
			{
				speakerImage = intro.portrait,
				speakerName = intro.speaker_name,
				text = intro.text,
				confirmText = intro.response,
				rewards = masteryLevels[(int)MasteryLevel.Standard].AllRewards,
			onConfirm = () =>
				{
					// The base intro continues only after the player confirms the panel.
					base.ShowIntro(next, force);
				},
				voiceOverBundle = intro.voice_over_bundle,
			};

			MissionResponsePanel.ShowConfirm(context);
		}

		public bool IsMissionActive()
		{
			// Non-cadet quests always count as active. Cadet quests need a schedule that lists
			// this mission.
			if (!cadetChallenge)
			{
				return true;
			}

			Cadet.Schedule cadetSchedule = Account.Instance.character.cadetSchedule;

			return (cadetSchedule != null && cadetSchedule.IsMissionActive( missionId ));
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
			// Results exist only on the character's active conflict, so this returns null unless
			// that run has this quest's id.
			if (Account.Instance.character.activeConflict != null && Account.Instance.character.activeConflict.id == this.id)
			{
				return Account.Instance.character.activeConflict.FindResultById(id);
			}
			return null;
		}

		public int GetTotalDifficulty(Challenge challenge, Quest.MasteryLevel mastery_level)
		{
			// Unlike ConflictProgress, no difficulty modifiers apply here.
			return challenge.difficulty_by_mastery[(int)mastery_level];
		}
	}

	public class CrewRequirement : ISerializable
	{
		public int minStars;
		/// <summary>
		/// A crew member passes the star check when their maxRarity is within minStars to maxStars
		/// inclusive. With the default upper bound of 5, only the minimum limits the range until
		/// data sets max_stars.
		/// </summary>
		public int maxStars = 5;
		public string[] traits;
		public string description;

		public CrewRequirement()
		{

		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("min_stars", ref minStars);
			s.Serialize("max_stars", ref maxStars);
			s.SerializeArray<string>("traits", ref traits);
			s.Serialize("description", ref description);
		}

		/// <summary>
		/// A null crew fails. Every listed trait is required. For example, with a range of 2 to 4
		/// stars, a crew member of maxRarity 5 fails before the traits are checked.
		/// </summary>
		public bool MeetsRequirements(Crew crew)
		{
			if (crew == null)
				return false;
			if (crew.maxRarity < minStars)
				return false;
			if (crew.maxRarity > maxStars)
				return false;
			if (traits != null)
			{
				for (int i = 0; i < traits.Length; i++)
				{
					if (!crew.HasTrait(traits[i]))
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// A label for a grid column. FindStage returns the first stage whose grid_x matches.
	/// </summary>
	public class Stage : ISerializable
	{
		public int grid_x;
		public string text;

		public Stage()
		{

		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("grid_x", ref grid_x);
			s.Serialize("text", ref text);
		}
	}

	public class Intro : ISerializable
	{
		public string text;
		public ImageRef portrait;
		public string speaker_name;
		public string response;
		public string voice_over_bundle;

		public Intro()
		{

		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("text", ref text);
			s.Serialize<ImageRef>("portrait", ref portrait);
			s.Serialize("speaker_name", ref speaker_name);
			s.Serialize("response", ref response);
			s.Serialize("voice_over_bundle", ref voice_over_bundle);
		}
	}
}
