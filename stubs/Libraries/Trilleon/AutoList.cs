// Stands in for the Trilleon automation framework: TrilleonAutomation.AutoList, the list helpers that test objects call by
// the class's name.
using System.Collections.Generic;
using UnityEngine;

namespace TrilleonAutomation
{
	public static class AutoList
	{
		public static List<T> ToList<T>(T[] items)
		{
			return new List<T>(items ?? new T[0]);
		}

		public static List<GameObject> GetChildren(GameObject obj)
		{
			return obj.GetChildren();
		}

		public static List<GameObject> GetChildren(Component component)
		{
			return component.GetChildren();
		}

		public static bool Any<T>(List<T> items)
		{
			return items != null && items.Count > 0;
		}

		public static T Random<T>(List<T> items)
		{
			return AutomationExtensions.Random(items);
		}

		public static T First<T>(List<T> items)
		{
			return AutomationExtensions.First(items);
		}
	}
}
