// Stands in for the I2 Localization library: the game's scripts only name its namespace I2.Loc in a using line.
namespace I2.Loc
{
	// A namespace exists for another assembly only through a type in it.
	internal static class NamespaceMarker
	{
	}
}
