/*
 * When an effect fires: never, per tick, at target, or on damage.
 */
namespace Royale
{
	public enum EffectMoment
	{
		None,
		OnTick,
		OnTargetReached,
		OnDamage
	}
}
