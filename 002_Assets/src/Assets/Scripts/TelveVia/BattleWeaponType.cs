/*
 * A weapon choice; Both lets SpaceShipModel alternate between phaser and torpedo shots.
 */
namespace TelveVia
{
	public enum BattleWeaponType
	{
		Phaser,
		Torpedo,
		Both
	}
}
