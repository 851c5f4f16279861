// Stands in for the LitJSON library (LitJson): the game only names its namespace in a using line.
namespace LitJson
{
	internal static class LitJsonNamespace
	{
	}
}
