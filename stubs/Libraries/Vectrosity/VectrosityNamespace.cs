// Stands in for Vectrosity (asset store line-drawing library): the game only names its namespace in a using line.
namespace Vectrosity
{
	internal static class VectrosityNamespace
	{
	}
}
