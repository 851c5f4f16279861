// Stands in for the DoozyUI asset (DoozyUI): the game only names its namespace in a using line.
namespace DoozyUI
{
	internal static class DoozyUINamespace
	{
	}
}
