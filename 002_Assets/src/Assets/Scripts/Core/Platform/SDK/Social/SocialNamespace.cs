/*
 * Empty internal static class that only gives this namespace a type.
 */
namespace Core.Platform.SDK.Social
{
	internal static class SocialNamespace
	{
	}
}
