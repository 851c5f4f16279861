/*
 * Spin wheel state: cost of the next spin, time until reset and the list of drops. Each Drop
 * copies its claimed flag into its reward and marks that reward as a jackpot.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class DaboWheel : ISerializable  {

	public int id;
	public Cost nextSpinCost;
	public Timestamp secondsToReset;

	public List<Drop> drops;

	public DaboWheel(){}

	public void Serialize(IStreamSerializer s) {

		s.Serialize("id", ref id);

		s.Serialize("next_spin_cost", ref nextSpinCost);

		s.SerializeTimestamp("seconds_to_reset", ref secondsToReset);

		s.SerializeList("drops", ref drops);

	}


	public class Drop : ISerializable
	{
		public int id;
		public Reward reward;
		public bool claimed;

		public Drop(){}

		public void Serialize(IStreamSerializer s) {

			s.Serialize("id", ref id);

			s.Serialize("reward", ref reward);

			s.Serialize("claimed", ref claimed);

			// Runs after reward has been read, so reward must be non-null here.
			reward.jackpot = true;
			reward.claimed = claimed;		//add a little hackery here to add the data in case we want it for display;
		}
	}
}
