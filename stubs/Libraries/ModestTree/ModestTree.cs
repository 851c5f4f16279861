// Stands in for ModestTree, Zenject's helper library: the game names its namespace in `using` lines only and calls none of it.
namespace ModestTree
{
	// a namespace reaches another assembly only through a type declared in it
	internal static class NamespaceAnchor
	{
	}
}
