/*
 * Dilemma data: id, text fields, icon, state, a resolution list and rewards. Serialize maps each
 * one to a key of the same name.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class Dilemma : ISerializable
{
	public enum State
	{
		unresolved,
		present,
		resolved
	}

	public long id;
	public string symbol;
	public string title;
	public string intro;
	public string icon;
	public State state;
	/// <summary>
	/// A new Dilemma starts with an empty resolution list and an empty Rewards, not null.
	/// </summary>
	public List<DilemmaResolution> resolutions = new List<DilemmaResolution>();
	public Rewards rewards = new Rewards();

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("title", ref title);
		s.Serialize("intro", ref intro);
		s.Serialize("icon", ref icon);
		s.SerializeEnum("state", ref state);
		s.SerializeList("resolutions", ref resolutions);
		s.Serialize("rewards", ref rewards);
	}
}
