// Stands in for the SimpleJSON library: the game only names its namespace in a using line.
namespace SimpleJSON
{
	internal static class SimpleJSONNamespace
	{
	}
}
