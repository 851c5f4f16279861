/*
 * A milestone's goal and reward list, mapped to the serializer keys "goal" and "rewards".
 */
using System.Collections.Generic;
using static JsonSerializable;

public class CryostasisMilestone : ISerializable
{
	public int goal;
	public List<Reward> rewards = new List<Reward>();

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("goal", ref goal);
		s.SerializeList("rewards", ref rewards);
	}
}
