using System.Collections.Generic;

namespace TelveVia
{
	public static class ListExtensions
	{
		// Plays every choice once, in random order, before any repeats: the list holds the ones not yet played.
		public static T Jukebox<T>(this List<T> remaining, T[] choices)
		{
			if (choices == null || choices.Length == 0)
			{
				return default(T);
			}
			if (remaining.Count == 0)
			{
				remaining.AddRange(choices);
			}
			int index = UnityEngine.Random.Range(0, remaining.Count);
			T picked = remaining[index];
			remaining.RemoveAt(index);
			return picked;
		}
	}
}
