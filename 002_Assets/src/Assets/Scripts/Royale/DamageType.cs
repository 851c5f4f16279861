/*
 * Whether damage hits a single target or an area.
 */
namespace Royale
{
	public enum DamageType
	{
		Single,
		AreaOfEffect
	}
}
