/*
 * Empty internal static class that only gives this namespace a type.
 */
namespace Core.Platform.SDK.Fleet
{
	internal static class FleetNamespace
	{
	}
}
