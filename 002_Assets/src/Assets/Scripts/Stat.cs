/// <summary>
/// Three stat names: core, minimum of range, maximum of range.
/// </summary>
public enum Stat
{
	core,
	range_min,
	range_max
}
