/*
 * Inserts into and removes from a List kept in ascending order, using BinarySearch. The list must
 * already be sorted; a missing item yields ~index as the insertion point, and RemoveSorted returns
 * false.
 */
using System;
using System.Collections.Generic;

public static class SortedListExtensions
{
	public static void AddSorted<T>(this List<T> list, T item) where T : IComparable<T>
	{
		int index = list.BinarySearch(item);
		list.Insert(index < 0 ? ~index : index, item);
	}

	public static bool RemoveSorted<T>(this List<T> list, T item) where T : IComparable<T>
	{
		int index = list.BinarySearch(item);
		if (index < 0)
		{
			return false;
		}
		list.RemoveAt(index);
		return true;
	}
}
