using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of global quest / tutorials progress, used for the timeline UI.
/// </summary>
[SerializedName( "AvatarTimeline" )]
public sealed class Timeline : JsonSerializable.ISerializable
{
	public Int32 id;
	public List< ReplayableQuest > quests;
	
	
	/// <summary>
	/// Overall timeline progress.
	/// </summary>
	public Timeline.Completion Progress
	{
		get
		{
			// Raw counts are summed before dividing, so quests are weighted by goal size. For
			// example, 1/1 plus 0/3 gives 1/4, which is 25%, not 50%.
			var result = new Timeline.Completion( 0, 0 );
			
			for ( Int32 i = 0; i < quests.Count; ++i )
			{
				result += quests[i].Progress;
			}

			return result;
		}
	}

	/// <summary>
	/// Percent (0-100%) complete.
	/// </summary>
	public Single PercentComplete { get { return Progress.PercentComplete; } }

	/// <summary>
	/// If all quests are complete.
	/// </summary>
	public Boolean Complete { get { return PercentComplete == 100f; } }


	public void Serialize( JsonSerializable.IStreamSerializer s )
	{
		s.Serialize( "id", ref id );
		s.SerializeList( "quests", ref quests );
	}


	/// <summary>
	/// The data client sees.
	/// </summary>
	public class ReplayableQuest : JsonSerializable.ISerializable
	{
		public Int32 id;
		public String symbol;
		public Quest.QuestType questType;
		public String name;
		public String action;
		public String unlockText;
		public List< QuestMastery > masteryLevels;
		public Boolean locked;
		public ImageRef timeline_icon;

		/// <summary>
		/// Overall quest progress.
		/// </summary>
		public Timeline.Completion Progress
		{
			get
			{
				var result = new Timeline.Completion( 0, 0 );
			
				for ( Int32 i = 0; i < masteryLevels.Count; ++i )
				{
					result += masteryLevels[i].progress;
				}

				return result;
			}
		}
		
		/// <summary>
		/// Percent (0-100%) complete.
		/// </summary>
		public Single PercentComplete { get { return Progress.PercentComplete; } }

		/// <summary>
		/// If all missions are complete.
		/// </summary>
		public Boolean Complete { get { return PercentComplete == 100f; } }
		
		/// <summary>
		/// How many stars the player earned for the given mastery level.
		/// </summary>
		public Int32 Stars( Quest.MasteryLevel mastery, Int32 maxStars )
		{
			// mastery is used as an index into masteryLevels, so the list needs an entry at that
			// position. The cast truncates: 3 stars at 0.5 gives 1.
			return (Int32) ( maxStars * masteryLevels[(Int32) mastery].progress.NormPercentComplete );
		}


		/// <summary>
		/// Which kinds of quests can be replayed?
		/// </summary>
		public Boolean isReplayableType()
		{
			return questType == Quest.QuestType.QuestMission || questType == Quest.QuestType.ShipBattleQuest;
		}


		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "id", ref id );
			s.Serialize( "symbol", ref symbol );
			s.Serialize( "name", ref name );
			s.SerializeEnum( "quest_type", ref questType );
			s.Serialize( "action", ref action );
			s.Serialize( "unlock_text", ref unlockText );
			s.Serialize( "locked", ref locked );
			s.SerializeList( "mastery_levels", ref masteryLevels );
			s.Serialize( "timeline_icon", ref timeline_icon );
		}
		
		#region Mission
		
		/// <summary>
		/// Not serialized. It holds whatever SetMission last stored.
		/// </summary>
		private Mission _mission;
	
		public void SetMission( Mission mission )
		{
			_mission = mission; 
		}
	
		public Mission GetMission()
		{
			return _mission;
		}
	
		#endregion
		
	}


	/// <summary>
	/// Stats about quest completion.
	/// </summary>
	public class Completion : JsonSerializable.ISerializable
	{
		/// <summary>
		/// Progress made so far toward the goal.
		/// </summary>
		public Int32 progress;
		
		/// <summary>
		/// Total needed until completion.
		/// </summary>
		public Int32 goal;
		
		
		/// <summary>
		/// Starts at 0/0. A goal of 0 reports 0% and never counts as complete.
		/// </summary>
		public Completion() {}
		
		public Completion( Int32 progress, Int32 goal )
		{
			this.progress = progress;
			this.goal = goal;
		}
		
		
		/// <summary>
		/// Percent complete, as 0-100%
		/// </summary>
		public Single PercentComplete { get { return NormPercentComplete * 100; } }
		
		/// <summary>
		/// Percent complete, as 0-1.0
		/// </summary>
		public Single NormPercentComplete { get { return goal == 0 ? 0 : (Single) progress / (Single) goal; } }
		
		/// <summary>
		/// Add two completions together (such that we compute percentages at an aggregate level)
		/// </summary>
		public static Completion operator + ( Completion c1, Completion c2 )
		{
			// Returns a new instance and leaves both operands unchanged. Both operands must be
			// non-null.
			return new Completion( c1.progress + c2.progress, c1.goal + c2.goal );
		}


		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "goal_progress", ref progress );
			s.Serialize( "goals", ref goal );
		}
	}
}
