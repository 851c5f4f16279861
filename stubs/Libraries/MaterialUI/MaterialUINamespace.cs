// Stands in for the MaterialUI asset (MaterialUI): the game only names its namespace in a using line.
namespace MaterialUI
{
	internal static class MaterialUINamespace
	{
	}
}
