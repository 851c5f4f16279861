/*
 * Tracks progress toward a goal as two counts and reports their ratio. Adding two Completions sums
 * both counts.
 */
namespace Timeline {
	public class Completion : JsonSerializable.ISerializable {
		public int progress;		// New server term: goal_progress
		public int goal;			// New server term: goals


		public Completion() {}

		public Completion(int progress, int goal) {
			this.progress = progress;
			this.goal = goal;
		}
		
		public float PercentComplete {
			get {
				return NormPercentComplete * 100f;
			}
		}

		public float NormPercentComplete {
			get {
				// A zero goal returns 0 instead of dividing. Otherwise 3 of 4 gives 0.75, or 75
				// from PercentComplete.
				if(goal == 0)
					return 0;

				return (float)progress/(float)goal;
			}
		}

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("goal_progress", ref progress);
			s.Serialize("goals", ref goal);
		}

		public static Completion operator +(Completion c1, Completion c2) {
			return new Completion(c1.progress + c2.progress, c1.goal + c2.goal);
		}
	}
}
