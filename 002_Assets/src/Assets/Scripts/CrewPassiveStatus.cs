/// <summary>
/// Normal equals None, 0, which PassiveIdle treats as idle.
/// </summary>
public enum CrewPassiveStatus
{
	None = 0,
	Normal = None,
	InBattleStation = 1
}
