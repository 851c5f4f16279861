/*
 * Holds a replayable timeline quest and its mastery levels; their progress is summed for overall
 * completion and read one level at a time for stars. A mission set through SetMission decides
 * IsStandard and AllowWarp.
 */
using System;
using System.Collections.Generic;

namespace Timeline {
	public class ReplayableQuest : JsonSerializable.ISerializable {
		public int id;
		public string symbol;
		public Quest.QuestType questType;
		public string name;
		public string action;
		public string unlockText;
		public List<QuestMastery> masteryLevels;		
		public bool locked;
		public ImageRef timeline_icon;
		private Mission _mission;

		public ReplayableQuest() {}

		public Completion Progress {
			get {
				// Sums progress and goal over every mastery level, so 2 of 3 plus 1 of 3 gives 3
				// of 6.
				Completion progress = new Completion(0, 0);
				for (int index = 0; index < masteryLevels.Count; index++) {
					progress += masteryLevels[index].progress;
				}

				return progress;
			}
		}
		public float PercentComplete {
			get {
				return Progress.PercentComplete;
			}
		}
		public bool Complete {
			get {
				// True only when the summed progress exactly equals the summed goal. A zero total
				// goal gives 0, so it reads as incomplete.
				return PercentComplete == 100f;
			}
		}

		public int Stars(Quest.MasteryLevel mastery, int maxStars) {
			// The mastery value indexes masteryLevels directly, and the result truncates, so 3
			// stars at 1 of 2 gives 1.
			return (int)(maxStars * masteryLevels[((int)mastery)].progress.NormPercentComplete);
		}

		public bool isReplayableType(){
			return questType == Quest.QuestType.MissionQuest || questType == Quest.QuestType.ShipBattleQuest;
		}

		public bool IsStandard {
			get {
				return _mission == null || _mission.IsStandard;
			}
		}
		
		//NB: Logic behind whether a Mission is warpable isn't trivial, so it lives in Mission; without a mission the quest counts as standard
		public bool AllowWarp {
			get {
				// IsStandard is false only when _mission is set, so IsCadetChallenge is read only
				// with a mission present.
				return IsStandard || _mission.IsCadetChallenge;
			}
		}

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("name", ref name);
			s.SerializeEnum("quest_type", ref questType);
			s.Serialize("action", ref action);
			s.Serialize("unlock_text", ref unlockText);
			s.Serialize("locked", ref locked);
			s.SerializeList("mastery_levels", ref masteryLevels);
			s.Serialize("timeline_icon", ref timeline_icon);
		}

		public void SetMission(Mission mission) {
			_mission = mission;
		}

		public Mission GetMission() {
			return _mission;
		}
	}
}
