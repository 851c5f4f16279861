using System.Collections.Generic;

public static class ShuffleExtensions
{
	// In place, as the game's callers mean it; System.Linq's Shuffle (.NET 10) would return a shuffled copy and leave the list.
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swapped = list[i];
			list[i] = list[j];
			list[j] = swapped;
		}
	}
}
