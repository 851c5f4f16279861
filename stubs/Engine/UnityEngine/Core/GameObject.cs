// Stand-in for the Unity engine: UnityEngine.GameObject, its components, activation and lookup.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a GameObject's components, active flag and scene, and passes activation changes,
	/// component creation and scene-wide searches on to EngineLoop.
	/// </summary>
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;
		[NonSerialized] internal bool m_IsAsset;
		[NonSerialized] internal bool m_AutoAdd;
		[NonSerialized] internal int m_FillDepth = Placeholders.Depth;
		[NonSerialized] internal Scene m_Scene;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			// Every object gets a RectTransform here, unlike Unity, which gives a plain GameObject
			// a Transform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset)
			{
				m_Scene = SceneManager.GetActiveScene();
				EngineLoop.Register(this);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf)
				{
					return false;
				}
				var parent = m_Transform.m_Parent;
				return parent == null ? !m_IsAsset : parent.gameObject.activeInHierarchy;
			}
		}

		[Obsolete]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (!was && now)
			{
				EngineLoop.Activate(this);
			}
			else if (was && !now)
			{
				EngineLoop.Deactivate(this);
			}
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
			{
				return m_Transform;
			}
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (var type in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
				{
					if (type != null && FindComponent(type) == null)
					{
						AddComponent(type);
					}
				}
			}
			var component = EngineLoop.CreateComponent(this, componentType);
			if (m_AutoAdd)
			{
				Placeholders.Fill(component, m_FillDepth);
			}
			if (activeInHierarchy)
			{
				EngineLoop.Awaken(component);
			}
			return component;
		}

		internal Component FindComponent(Type type)
		{
			for (int i = 0; i < m_Components.Count; i++)
			{
				var c = m_Components[i];
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			var found = FindComponent(type);
			// On a placeholder object a missing component is added and returned, unlike Unity,
			// where GetComponent never adds one and gives null.
			if (found == null && m_AutoAdd && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type))
			{
				found = AddComponent(type);
			}
			return found;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (var c in m_Components)
			{
				if (!c.m_Destroyed && c is T)
				{
					results.Add((T)(object)c);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		// A placeholder that holds none answers as GetComponent does (a scene file's button holds its label).
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			var found = FindInChildren(type, includeInactive);
			if (found == null && m_AutoAdd && (includeInactive || activeInHierarchy))
			{
				found = GetComponent(type);
			}
			return found;
		}

		Component FindInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return null;
			}
			var found = FindComponent(type);
			if (found != null)
			{
				return found;
			}
			foreach (var child in m_Transform.m_Children)
			{
				found = child.gameObject.FindInChildren(type, includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(includeInactive, results);
		}

		void CollectInChildren<T>(bool includeInactive, List<T> results)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (var c in m_Components)
			{
				if (!c.m_Destroyed && c is T)
				{
					results.Add((T)(object)c);
				}
			}
			foreach (var child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.CollectInChildren(includeInactive, results);
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (var t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				var found = t.gameObject.FindComponent(type);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static GameObject Find(string name)
		{
			return EngineLoop.FindGameObject(name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			var all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws for an
		/// undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in EngineLoop.GameObjects)
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
