/*
 * Models one gather adventure in a seasonal event and a helper that finds a rank bracket's
 * rewards. The adventure is read from JSON and must then be linked to its event and pool with
 * SetGameEvent. Complete and VictoryPointReward use that link to send a completion for the current
 * phase, or to look up the event-point reward.
 */
using System;
using System.Collections.Generic;

public class GatherAdventure : JsonSerializable.ISerializable
{
    public int id;
    public string name;
    public string description;
    public bool golden_octopus;

    public Demands demands = new Demands();

    public GameEvent gameEvent;
    public GameEvent.AdventurePool pool;

    public bool Satisfied{get{return demands.Satisfied;}}

    public void Serialize(JsonSerializable.IStreamSerializer s){
        s.Serialize("id", ref id);
        s.Serialize("name", ref name);
        s.Serialize("description", ref description);
        // Demands reads its fields from the same stream, so their keys sit at the adventure's own
        // level.
        demands.Serialize(s);
        s.Serialize("golden_octopus", ref golden_octopus);
    }

	/// <summary>
	/// Does nothing, and never calls the callback, when demands are unmet, no event is linked or
	/// the event has no current phase.
	/// </summary>
	public void Complete(NetMsg.CallbackDelegate callback){
		if (this.Satisfied && this.gameEvent != null) {
			GameEvent.Phase phase = this.gameEvent.CurrentPhase ();
			if (phase == null) {
				return;
			}

			GatherMessages.Complete (this.gameEvent.instance_id, phase.index, this.pool.id, this.id, callback, ErrorPanel.DoStandardErrorUnlockUI);
		}
	}

	/// <summary>
	/// Flattens the golden or the normal pool rewards, takes the first reward of type Event, and
	/// returns the value the flattening stored for it in the map. If no Event reward exists, it
	/// returns 0. The pool must be set first.
	/// </summary>
	public int VictoryPointReward () {
		Dictionary<Reward, int> rewardMap = new Dictionary<Reward, int> ();

		Reward [] rewards = null;
		if ( this.golden_octopus ) {
			rewards = Reward.FlattenAndSort (this.pool.golden_octopus_rewards, ref rewardMap);
		} else {
			rewards = Reward.FlattenAndSort (this.pool.rewards, ref rewardMap);
		}
		Reward reward = Array.Find (rewards, r => r.type == Reward.Type.Event);
		if (reward == null) {
			return 0;
		}

		return rewardMap [reward];
	}

	public void SetGameEvent( GameEvent parent, GameEvent.AdventurePool pool) {
		this.gameEvent = parent;
		this.pool = pool;
	}

}

public static class RankBracketExtensions
{
    /// <summary>
    /// The first bracket whose range contains the rank wins, and null means no bracket matched.
    /// </summary>
    public static Reward[] RewardsForRank (this GameEvent.RankBracket [] brackets, int rank){
        for (int i = 0; i < brackets.Length; i++) {
            GameEvent.RankBracket bracket = brackets [i];
            if (bracket.ContainsRank (rank)) {
                return bracket.rewards;
            }
        }
        return null;
    }
}
