/// <summary>
/// Exposes an owner's victory point total and the points already claimed.
/// </summary>
public interface ThresholdRewardOwner
{
	long VictoryPoints { get; }
	long ClaimedVictoryPoints { get; }
}
