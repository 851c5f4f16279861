namespace ShipBattle
{
	// The first three match CondensedStatType: a penalty on them is applied as that condensed stat.
	public enum PenaltyType
	{
		Attack,
		Evasion,
		Accuracy,
		ShieldRegen,
		COUNT
	}
}
