// Stands in for the Trilleon automation framework: TrilleonAutomation.AutomationExtensions, the extension methods that tests
// and test objects use on objects, lists and strings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrilleonAutomation
{
	public static class AutomationExtensions
	{
		// Every object below this one (not the object itself), the inactive ones too unless told otherwise.
		public static List<GameObject> GetChildren(this GameObject obj, bool includeInactive = true)
		{
			var result = new List<GameObject>();
			if (obj == null)
			{
				return result;
			}
			foreach (var t in obj.GetComponentsInChildren<Transform>(includeInactive))
			{
				if (t.gameObject != obj)
				{
					result.Add(t.gameObject);
				}
			}
			return result;
		}

		public static List<GameObject> GetChildren(this Component component, bool includeInactive = true)
		{
			return GetChildren(component != null ? component.gameObject : null, includeInactive);
		}

		public static List<GameObject> GetChildren(this List<GameObject> objs, bool includeInactive = true)
		{
			var result = new List<GameObject>();
			foreach (var obj in objs)
			{
				result.AddRange(GetChildren(obj, includeInactive));
			}
			return result;
		}

		// Lists and arrays (more specific than System.Linq's sequences, so the two never clash where both are imported).
		// A missing list has nothing in it (the game's tests ask Any() of lists they pass as null).
		public static bool Any<T>(this List<T> items)
		{
			return items != null && items.Count > 0;
		}

		public static bool Any<T>(this T[] items)
		{
			return items != null && items.Length > 0;
		}

		public static T First<T>(this List<T> items)
		{
			return At(items, 0);
		}

		public static T First<T>(this T[] items)
		{
			return At(items, 0);
		}

		public static T Last<T>(this List<T> items)
		{
			return At(items, Count(items) - 1);
		}

		public static T Last<T>(this T[] items)
		{
			return At(items, Count(items) - 1);
		}

		public static List<T> ToList<T>(this T[] items)
		{
			return new List<T>(items);
		}

		public static T Random<T>(this List<T> items)
		{
			return At(items, UnityEngine.Random.Range(0, Count(items)));
		}

		public static T Random<T>(this T[] items)
		{
			return At(items, UnityEngine.Random.Range(0, Count(items)));
		}

		public static int FindIndexOf<T>(this List<T> items, T item)
		{
			return items.IndexOf(item);
		}

		public static List<GameObject> ToGameObjectList<T>(this List<T> components) where T : Component
		{
			return components.ConvertAll(x => x != null ? x.gameObject : null);
		}

		public static bool ContainsOrEquals(this string text, string value)
		{
			return text != null && value != null && (text == value || text.Contains(value));
		}

		public static List<T> ToComponenentList<T>(this List<GameObject> objs) where T : Component
		{
			var result = new List<T>();
			foreach (var obj in objs)
			{
				var component = obj != null ? Driver.Get<T>(obj) : null;
				if (component != null)
				{
					result.Add(component);
				}
			}
			return result;
		}

		public static List<GameObject> GetActiveAndVisibleObjectsInList(this List<GameObject> objs)
		{
			return objs.FindAll(x => Driver.IsShown(x, false));
		}

		// The items of this list that the other does not hold.
		public static List<T> GetUniqueObjectsBetween<T>(this List<T> items, List<T> others)
		{
			return items.FindAll(x => !others.Contains(x));
		}

		public static void AddIfNotDefault<T>(this List<T> items, T item)
		{
			if (!EqualityComparer<T>.Default.Equals(item, default(T)) && (!(item is UnityEngine.Object) || (item as UnityEngine.Object) != null))
			{
				items.Add(item);
			}
		}

		public static List<string> RemoveNullAndEmpty(this List<string> items)
		{
			return items.FindAll(x => !string.IsNullOrEmpty(x) && x.Trim().Length > 0);
		}

		public static List<V> ExtractListOfValuesFromKeyValList<K, V>(this List<KeyValuePair<K, V>> pairs)
		{
			return pairs.ConvertAll(x => x.Value);
		}

		// The first number a text shows, 0 when it shows none ("1,200 left" reads 1200, "3/5" reads 3).
		public static int ToInt(this string text)
		{
			var digits = new System.Text.StringBuilder();
			foreach (char c in text ?? string.Empty)
			{
				if (char.IsDigit(c))
				{
					digits.Append(c);
				}
				else if (digits.Length > 0 && c != ',')
				{
					break;
				}
			}
			int value;
			return int.TryParse(digits.ToString(), out value) ? value : 0;
		}

		static int Count<T>(IList<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			return items.Count;
		}

		static T At<T>(IList<T> items, int index)
		{
			if (index < 0 || index >= Count(items))
			{
				throw new InvalidOperationException("Sequence contains no elements");
			}
			return items[index];
		}
	}
}
