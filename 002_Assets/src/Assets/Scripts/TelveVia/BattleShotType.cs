/*
 * The phases of a battle shot: intro, idle, combat and outro.
 */
namespace TelveVia
{
	public enum BattleShotType
	{
		Intro,
		Idle,
		Combat,
		Outro
	}
}
