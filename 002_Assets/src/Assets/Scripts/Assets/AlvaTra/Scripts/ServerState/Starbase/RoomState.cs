/*
 * Lists the states a starbase room can be in, from donating to max level.
 */
namespace Assets.AlvaTra.Scripts.ServerState.Starbase
{
	public enum RoomState
	{
		Donating,
		ReadyForUpgradeMember,
		ReadyForUpgradeOfficer,
		ReadyForUpgradeBlocked,
		Upgrading,
		MaxLevel
	}
}
