using System;

/// <summary>
/// Quests specific to a particular star system.
/// </summary>
[SerializedName( "SystemTimeline" )]
public sealed class SystemProgress : JsonSerializable.ISerializable
{
	/// <summary>
	/// The ID of the related system.
	/// </summary>
	public Int32 id;


	/// <summary>
	/// The completion progress for this timeline (all quests merged).
	/// </summary>
	public Timeline.Completion completion = new Timeline.Completion();

	/// <summary>
	/// Percent (0-100%) complete.
	/// </summary>
	public Single PercentComplete { get { return completion.PercentComplete; } }

	/// <summary>
	/// If this quest is complete.
	/// </summary>
	public Boolean Complete { get { return PercentComplete == 100f; } }


	public void Serialize( JsonSerializable.IStreamSerializer s )
	{
		s.Serialize( "id", ref id );
		// The completion fields (goal_progress, goals) are read from this object's level, not from
		// a nested key.
		completion.Serialize( s );
	}
}
