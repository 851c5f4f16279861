// Stand-in for the Unity engine: what a scene or prefab file would hold. A null serialized field of an Object type
// gets a blank placeholder (a child named after the field carrying the field's component type, filled the same way
// a few levels deep; a blank asset for sprites, materials, clips...); strings, arrays, lists and serializable
// classes start empty, as Unity's deserialization leaves them, but a list of objects that the scene table says the
// file fills (SceneTable.ListLength) holds that many placeholders; a field the table says the file points at the
// owner's own object (SceneTable.OnOwnObject) or leaves empty (SceneTable.LeftEmpty) is so. Fields a designer could not have set in the inspector
// ([HideInInspector], or a reference to another object of the owner's own kind) stay null; a field whose kind is
// already being filled further up, which a designer's scene would not nest inside itself, points at that component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Placeholders
	{
		internal const int Depth = 10;
		static readonly List<Type> sFilling = new List<Type>();

		internal static void Fill(Component component, int depth)
		{
			sFilling.Add(component.GetType());
			FillObject(component, component, depth);
			sFilling.RemoveAt(sFilling.Count - 1);
			SceneManagement.SceneTable.ApplySets(component);
		}

		internal static void FillAsset(ScriptableObject asset, int depth)
		{
			FillObject(asset, null, depth);
		}

		static void FillObject(object target, Component owner, int depth)
		{
			foreach (var f in Cloner.SerializedFields(target.GetType()))
			{
				if (f.DeclaringType.Assembly == typeof(Object).Assembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				{
					continue;
				}
				var value = f.GetValue(target);
				var type = f.FieldType;
				if (typeof(Object).IsAssignableFrom(type))
				{
					// a field the inspector hides, or one naming another object of the owner's own kind, is run-time state
					bool designed = !f.IsDefined(typeof(HideInInspector), true) && (owner == null || !type.IsAssignableFrom(owner.GetType()))
						&& !SceneManagement.SceneTable.IsLeftEmpty(target.GetType(), f.Name);
					// a field of an abstract kind that the owner's object or a parent already carries, or of the kind being
					// filled further up (a panel's part pointing back at its panel), points at that component
					var own = (type.IsAbstract || sFilling.Contains(type)) && owner != null && (value as Object) == null ? FindInParents(owner, type) : null;
					// a component the scene table says stands on the owner's own object (SceneTable.OnOwnObject)
					if (own == null && owner != null && (value as Object) == null && depth > 0 && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
						&& SceneManagement.SceneTable.IsOnOwnObject(target.GetType(), f.Name))
					{
						own = owner.gameObject.FindComponent(type);
						if (own == null)
						{
							own = EngineLoop.CreateComponent(owner.gameObject, type);
							Fill((Component)own, depth - 1);
						}
					}
					if (own != null && designed)
					{
						f.SetValue(target, own);
					}
					else if ((value as Object) == null && depth > 0 && designed)
					{
						var made = Make(type, f.Name, owner, depth);
						if (made != null)
						{
							f.SetValue(target, made);
							SceneManagement.SceneTable.Hide(target, f);
						}
					}
				}
				else if (value == null || AllNull(value) || Empty(value))
				{
					var made = MakeList(type, target.GetType(), f.Name, owner, depth) ?? (value == null ? MakeValue(type, owner, depth) : null);
					if (made != null)
					{
						f.SetValue(target, made);
					}
				}
				else if (depth > 0 && IsSerializableClass(type) && IsSerializableClass(value.GetType()))
				{
					// a serializable class the field starts with is read from the file as well, its own fields included
					FillObject(value, owner, depth - 1);
				}
			}
			SceneManagement.SceneTable.ApplyUnder(target);
		}

		static bool IsSerializableClass(Type type)
		{
			return type.IsClass && type.IsSerializable && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type)
				&& !typeof(UnityEventBase).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type);
		}

		static Component FindInParents(Component owner, Type type)
		{
			for (var t = owner.transform; t != null; t = t.parent)
			{
				var found = t.gameObject.FindComponent(type);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		// An array the code sizes (new T[n]) and the scene file fills.
		// an empty list that the code starts a field with: the scene file's list replaces it (SceneTable.ListLength)
		static bool Empty(object value)
		{
			var list = value as ICollection;
			return list != null && list.Count == 0;
		}

		static bool AllNull(object value)
		{
			var array = value as Array;
			if (array == null || array.Length == 0)
			{
				return false;
			}
			foreach (var item in array)
			{
				if (item != null)
				{
					return false;
				}
			}
			return true;
		}

		// A list of objects the scene file fills (SceneTable.ListLength): placeholders named after the field and their index
		// (of a serializable class: entries filled the same way).
		static object MakeList(Type type, Type targetType, string field, Component owner, int depth)
		{
			bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
			var element = type.IsArray ? type.GetElementType() : (isList ? type.GetGenericArguments()[0] : null);
			bool entries = element != null && !typeof(Object).IsAssignableFrom(element) && !element.IsValueType && element.IsSerializable && element != typeof(string);
			int count = element == null ? 0 : SceneManagement.SceneTable.ListLengthOf(targetType, field);
			if (count > 0 && element.IsValueType && type.IsArray)
			{
				// values the designer set (colours, numbers): that many, each the type's default
				return Array.CreateInstance(element, count);
			}
			if (element == null || (!entries && !typeof(Object).IsAssignableFrom(element)) || owner == null || depth <= 0)
			{
				return null;
			}
			if (count <= 0)
			{
				return null;
			}
			var items = new List<object>();
			for (int i = 0; i < count; i++)
			{
				var made = entries ? MakeValue(element, owner, depth) : Make(element, field + i, owner, depth);
				if (made != null)
				{
					items.Add(made);
				}
			}
			var array = Array.CreateInstance(element, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				array.SetValue(items[i], i);
			}
			if (!isList)
			{
				return array;
			}
			var list = (IList)Activator.CreateInstance(type);
			foreach (var item in array)
			{
				list.Add(item);
			}
			return list;
		}

		static object MakeValue(Type type, Component owner, int depth)
		{
			if (type == typeof(string))
			{
				return "";
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (typeof(UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract)
			{
				return Activator.CreateInstance(type, true);
			}
			if (depth > 0 && !type.IsValueType && !type.IsAbstract && type.IsSerializable && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				var value = Activator.CreateInstance(type, true);
				FillObject(value, owner, depth - 1);
				return value;
			}
			return null;
		}

		static Type Concrete(Type type)
		{
			if (!type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
			{
				return type;
			}
			Type found = null;
			foreach (var t in type.Assembly.GetTypes())
			{
				if (!t.IsAbstract && !t.ContainsGenericParameters && type.IsAssignableFrom(t) && (found == null || string.CompareOrdinal(t.Name, found.Name) < 0))
				{
					found = t;
				}
			}
			return found ?? type;
		}

		static Object Make(Type type, string name, Component owner, int depth)
		{
			// a field of an abstract component type holds one of its kinds in the scene file: the first by name
			type = Concrete(type);
			if (type.IsAbstract || type.IsInterface || sFilling.Contains(type))
			{
				return null;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				if (owner == null)
				{
					return null;
				}
				var child = new GameObject(name, owner.gameObject.m_IsAsset);
				child.m_ActiveSelf = false;
				child.transform.SetParent(owner.transform, false);
				Object result = child;
				if (typeof(Component).IsAssignableFrom(type))
				{
					var component = type == typeof(Transform) || type == typeof(RectTransform) ? child.transform : EngineLoop.CreateComponent(child, type);
					Fill(component, depth - 1);
					result = component;
				}
				child.m_AutoAdd = true;
				child.m_FillDepth = depth - 1;
				child.SetActive(true);
				return result;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var so = ScriptableObject.CreateInstance(type);
				so.name = name;
				FillAsset(so, depth - 1);
				return so;
			}
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return null;
			}
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		internal static GameObject MakeChild(Transform parent, string name)
		{
			return (GameObject)Make(typeof(GameObject), name, parent, parent.gameObject.m_FillDepth);
		}

				internal static GameObject MakePrefab(string name)
		{
			var prefab = new GameObject(name, true);
			prefab.m_AutoAdd = true;
			return prefab;
		}
	}
}
