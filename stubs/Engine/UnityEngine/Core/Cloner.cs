// Stand-in for the Unity engine: Unity's serialization rules, as used by Instantiate (clone a hierarchy with its
// components, references inside the clone pointing at the clone's own objects) and by the placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		/// <summary>
		/// Plain serializable classes are copied only 7 levels deep here, while Unity's serializer
		/// goes down to 10.
		/// </summary>
		const int MaxDepth = 7;
		static readonly Dictionary<Type, List<FieldInfo>> sFields = new Dictionary<Type, List<FieldInfo>>();

		static bool IsStandIn(Type type)
		{
			var asm = type.Assembly;
			return asm == typeof(Object).Assembly || asm.GetName().Name == "Libraries";
		}

		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> fields;
			if (sFields.TryGetValue(type, out fields))
			{
				return fields;
			}
			fields = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsLiteral)
					{
						continue;
					}
					if (IsStandIn(t))
					{
						fields.Add(f);
					}
					else if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && IsSerializable(f.FieldType, true))
					{
						fields.Add(f);
					}
				}
			}
			sFields[type] = fields;
			return fields;
		}

		internal static bool IsSerializable(Type type, bool allowCollection)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return allowCollection && type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), false);
			}
			if (type.IsGenericType)
			{
				return allowCollection && type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0], false);
			}
			if (typeof(UnityEventBase).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsValueType)
			{
				return IsStandIn(type) || type.IsSerializable;
			}
			return type.IsSerializable && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type);
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			var source = original as GameObject;
			if (source == null && original is Component)
			{
				source = ((Component)original).gameObject;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			if (source == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map, MaxDepth);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var root = CloneTree(source, map);
			foreach (var pair in map)
			{
				CopyFields(pair.Key, pair.Value, map, MaxDepth);
			}
			root.name = source.name + "(Clone)";
			var t = root.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			else
			{
				root.m_Scene = SceneManagement.SceneManager.GetActiveScene();
			}
			if (worldSpace && !position.HasValue)
			{
				t.position = source.transform.position;
				t.rotation = source.transform.rotation;
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			EngineLoop.Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name);
			clone.m_ActiveSelf = source.m_ActiveSelf;
			clone.m_AutoAdd = source.m_AutoAdd;
			clone.m_FillDepth = source.m_FillDepth;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			foreach (var c in source.m_Components)
			{
				if (c.m_Destroyed)
				{
					continue;
				}
				map[c] = c is Transform ? clone.transform : EngineLoop.CreateComponent(clone, c.GetType());
			}
			foreach (var child in source.transform.m_Children)
			{
				var childClone = CloneTree(child.gameObject, map);
				childClone.transform.m_Parent = clone.transform;
				clone.transform.m_Children.Add(childClone.transform);
			}
			return clone;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			if (source is GameObject)
			{
				return;
			}
			foreach (var f in SerializedFields(source.GetType()))
			{
				f.SetValue(target, Convert(f.GetValue(source), map, depth));
			}
		}

		static object Convert(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value.GetType().IsValueType)
			{
				return value;
			}
			var obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			var type = value.GetType();
			if (value is UnityEventBase)
			{
				// A UnityEvent comes back empty here, losing its persistent listeners, which
				// Unity's Instantiate copies into the clone.
				return Activator.CreateInstance(type, true);
			}
			if (type.IsArray)
			{
				var source = (Array)value;
				var array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					array.SetValue(Convert(source.GetValue(i), map, depth), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
				{
					list.Add(Convert(item, map, depth));
				}
				return list;
			}
			if (depth > 0 && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				var copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map, depth - 1);
				return copy;
			}
			return value;
		}
	}
}
