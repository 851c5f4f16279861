// Stands in for Google FlatBuffers for C# (FlatBuffers): the game only names its namespace in a using line.
namespace FlatBuffers
{
	internal static class FlatBuffersNamespace
	{
	}
}
