// Stands in for the JsonFx library: the game names its namespace JsonFx.Json in `using` lines only and calls none of it.
namespace JsonFx.Json
{
	// a namespace reaches another assembly only through a type declared in it
	internal static class NamespaceAnchor
	{
	}
}
