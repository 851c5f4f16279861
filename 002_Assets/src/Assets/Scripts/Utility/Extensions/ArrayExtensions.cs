using System;

namespace Utility.Extensions
{
	public static class ArrayExtensions
	{
		// a copy of the array without the element at the index; the array itself is left as it is
		public static T[] RemoveAt<T>(this T[] array, int index)
		{
			if (index < 0 || index >= array.Length)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			var result = new T[array.Length - 1];
			Array.Copy(array, 0, result, 0, index);
			Array.Copy(array, index + 1, result, index, array.Length - index - 1);
			return result;
		}
	}
}
