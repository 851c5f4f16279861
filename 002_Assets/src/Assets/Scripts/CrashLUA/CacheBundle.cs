/*
 * Declares a two-member enum that chooses between Always and AsNeeded.
 */
namespace CrashLUA
{
	public enum CacheBundle
	{
		Always,
		AsNeeded
	}
}
