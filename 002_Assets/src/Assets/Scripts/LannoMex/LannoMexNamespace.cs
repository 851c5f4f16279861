/*
 * Declares the LannoMex namespace, holding only an empty internal static class.
 */
namespace LannoMex
{
	internal static class LannoMexNamespace
	{
	}
}
