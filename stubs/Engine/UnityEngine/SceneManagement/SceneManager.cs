// Stand-in for the Unity engine: UnityEngine.SceneManagement. A scene is made from the scene table that the
// Player fills at start-up (SceneTable.Register: scene name -> the game's component types at its root); each
// root gets its own object, its null serialized fields filled with placeholders, then Awake/OnEnable; like a
// placeholder, a root answers GetComponent<T>() for a component the scene file would have held by adding it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal int m_Handle;

		internal static readonly Scene DontDestroyOnLoadScene = new Scene { m_Handle = -1 };

		public string name
		{
			get { return SceneManager.NameOf(this); }
		}

		public bool isLoaded
		{
			get { return SceneManager.IsLoaded(this); }
		}

		public bool IsValid()
		{
			return m_Handle != 0;
		}

		public GameObject[] GetRootGameObjects()
		{
			return EngineLoop.Roots(this).ToArray();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.m_Handle == b.m_Handle;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.m_Handle != b.m_Handle;
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).m_Handle == m_Handle;
		}

		public override int GetHashCode()
		{
			return m_Handle;
		}
	}

	public static class SceneTable
	{
		internal static readonly Dictionary<string, Type[]> sScenes = new Dictionary<string, Type[]>();

		public static void Register(string sceneName, params Type[] rootComponents)
		{
			sScenes[sceneName] = rootComponents;
		}

		public static bool Contains(string sceneName)
		{
			return sScenes.ContainsKey(sceneName);
		}

		// What a scene file holds beyond its roots and their placeholders (objects below a root, a camera in its rig):
		// run once the roots are made and filled, before they wake; MakeObject makes the objects it adds.
		internal static readonly Dictionary<string, Action<GameObject[]>> sArrangements = new Dictionary<string, Action<GameObject[]>>();

		public static void Arrange(string sceneName, Action<GameObject[]> arrange)
		{
			sArrangements[sceneName] = arrange;
		}

		// An object as the scene being made holds it, under that parent (null: one more root of the scene), carrying
		// those components with their serialized fields filled with placeholders; it wakes with the scene.
		public static GameObject MakeObject(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name);
			go.m_ActiveSelf = false;
			go.m_AutoAdd = true;
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			else
			{
				SceneManager.AddRoot(go);
			}
			foreach (var type in components)
			{
				go.AddComponent(type);
			}
			if (parent != null)
			{
				go.SetActive(true);
			}
			return go;
		}

		// A field that the scene file points at a prefab file, not at an object of the scene: its placeholder child gives
		// way to a prefab placeholder of the field's kind (a clone of it starts active, whatever the scene does).
		public static void PrefabField(Component owner, string field)
		{
			var f = owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			var old = f.GetValue(owner) as Object;
			var oldObject = old is Component ? ((Component)old).gameObject : old as GameObject;
			if (oldObject != null && oldObject.transform.parent == owner.transform)
			{
				Object.DestroyImmediate(oldObject);
			}
			var prefab = Placeholders.MakePrefab(field);
			Object value = prefab;
			if (f.FieldType == typeof(Transform) || f.FieldType == typeof(RectTransform))
			{
				value = prefab.transform;
			}
			else if (typeof(Component).IsAssignableFrom(f.FieldType))
			{
				value = prefab.GetComponent(f.FieldType);
			}
			f.SetValue(owner, value);
		}

		// What a scene or prefab file sets in a component of that kind beyond its placeholders (values made in the editor,
		// such as a list its editor script builds): run when such a component is made and filled.
		internal static readonly Dictionary<Type, Action<Component>> sSets = new Dictionary<Type, Action<Component>>();

		public static void Sets(Type owner, Action<Component> set)
		{
			sSets[owner] = set;
		}

		internal static void ApplySets(Component component)
		{
			for (var t = component.GetType(); t != null; t = t.BaseType)
			{
				Action<Component> set;
				if (sSets.TryGetValue(t, out set))
				{
					set(component);
					return;
				}
			}
		}

		// A component field that points at a component on the owner's own object in the scene or prefab file, not on a child.
		internal static readonly HashSet<string> sOwnObjectFields = new HashSet<string>();

		public static void OnOwnObject(Type owner, string field)
		{
			sOwnObjectFields.Add(owner.FullName + "." + field);
		}

		internal static bool IsOnOwnObject(Type owner, string field)
		{
			return Holds(sOwnObjectFields, owner, field);
		}

		// A component field that the scene or prefab file leaves empty (the code sets it at run time).
		internal static readonly HashSet<string> sEmptyFields = new HashSet<string>();

		public static void LeftEmpty(Type owner, string field)
		{
			sEmptyFields.Add(owner.FullName + "." + field);
		}

		internal static bool IsLeftEmpty(Type owner, string field)
		{
			return Holds(sEmptyFields, owner, field);
		}

		static bool Holds(HashSet<string> fields, Type owner, string field)
		{
			for (var t = owner; t != null; t = t.BaseType)
			{
				if (fields.Contains(t.FullName + "." + field))
				{
					return true;
				}
			}
			return false;
		}

		// Fields' objects that the scene or prefab file holds under another field's object of the same component or
		// serializable class (content under the group that shows and hides it), rather than beside it; no fields named:
		// all the other objects it names. The container may be a field of a serializable class field ("group.header").
		internal static readonly List<KeyValuePair<Type, string[]>> sUnder = new List<KeyValuePair<Type, string[]>>();

		public static void Under(Type owner, string container, params string[] fields)
		{
			var entry = new List<string> { container };
			entry.AddRange(fields);
			sUnder.Add(new KeyValuePair<Type, string[]>(owner, entry.ToArray()));
		}

		internal static void ApplyUnder(object owner)
		{
			foreach (var entry in sUnder)
			{
				var container = entry.Key.IsInstanceOfType(owner) ? ObjectAt(owner, entry.Value[0]) : null;
				if (container == null)
				{
					continue;
				}
				foreach (var f in owner.GetType().GetFields(Fields))
				{
					var item = entry.Value.Length == 1 || Array.IndexOf(entry.Value, f.Name, 1) > 0 ? ObjectOf(owner, f) : null;
					if (item != null && item != container && !container.transform.IsChildOf(item.transform))
					{
						item.transform.SetParent(container.transform, false);
					}
					// a list field named: each of its objects (of a serializable class: each of theirs)
					var list = Array.IndexOf(entry.Value, f.Name, 1) > 0 ? f.GetValue(owner) as Array : null;
					foreach (var element in list ?? new object[0])
					{
						var own = element as Component;
						if (own != null)
						{
							own.transform.SetParent(container.transform, false);
							continue;
						}
						foreach (var part in element == null ? new System.Reflection.FieldInfo[0] : element.GetType().GetFields(Fields))
						{
							var partObject = ObjectOf(element, part);
							if (partObject != null && !container.transform.IsChildOf(partObject.transform))
							{
								partObject.transform.SetParent(container.transform, false);
							}
						}
					}
				}
			}
		}

		// A field's object that the scene or prefab file holds hidden until the code shows it: inactive, or (fadedOut) a
		// canvas group at alpha 0.
		internal static readonly Dictionary<string, bool> sHiddenFields = new Dictionary<string, bool>();

		public static void StartsHidden(Type owner, string field, bool fadedOut = false)
		{
			sHiddenFields[owner.FullName + "." + field] = fadedOut;
		}

		internal static void Hide(object owner, System.Reflection.FieldInfo field)
		{
			bool fadedOut;
			if (!sHiddenFields.TryGetValue(owner.GetType().FullName + "." + field.Name, out fadedOut))
			{
				return;
			}
			if (fadedOut)
			{
				var group = (CanvasGroup)field.GetValue(owner);
				group.alpha = 0f;
				group.interactable = false;
				group.blocksRaycasts = false;
			}
			else
			{
				ObjectOf(owner, field).SetActive(false);
			}
		}

		const System.Reflection.BindingFlags Fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

		static GameObject ObjectAt(object owner, string path)
		{
			var names = path.Split('.');
			for (int i = 0; i < names.Length - 1 && owner != null; i++)
			{
				owner = owner.GetType().GetField(names[i], Fields).GetValue(owner);
			}
			return owner == null ? null : ObjectOf(owner, owner.GetType().GetField(names[names.Length - 1], Fields));
		}

		static GameObject ObjectOf(object owner, System.Reflection.FieldInfo field)
		{
			var value = field == null ? null : field.GetValue(owner) as Object;
			return value is Component ? ((Component)value).gameObject : value as GameObject;
		}

		// What the asset bundles whose names start with a prefix hold: an asset asked for by its name alone is a blank one of that kind.
		internal static readonly Dictionary<string, Type> sBundleKinds = new Dictionary<string, Type>();

		public static void BundleHolds(string bundlePrefix, Type kind)
		{
			sBundleKinds[bundlePrefix] = kind;
		}

		// What such an asset holds beyond its blank fields (an atlas's sprites): run when its bundle makes it.
		internal static readonly Dictionary<string, Action<Object>> sBundleContents = new Dictionary<string, Action<Object>>();

		public static void BundleHolds(string bundlePrefix, Type kind, Action<Object> content)
		{
			BundleHolds(bundlePrefix, kind);
			sBundleContents[bundlePrefix] = content;
		}

		internal static void FillFromBundle(string bundleName, Object asset)
		{
			foreach (var pair in sBundleContents)
			{
				if (asset != null && bundleName != null && bundleName.StartsWith(pair.Key, StringComparison.Ordinal) && sBundleKinds[pair.Key].IsInstanceOfType(asset))
				{
					pair.Value(asset);
				}
			}
		}

		internal static Type KindIn(string bundleName, Type asked)
		{
			if (asked != typeof(Object) || bundleName == null)
			{
				return asked;
			}
			foreach (var pair in sBundleKinds)
			{
				if (bundleName.StartsWith(pair.Key, StringComparison.Ordinal))
				{
					return pair.Value;
				}
			}
			return asked;
		}

		// A list field (array or List) of objects that a scene or prefab file fills: that kind's field holds that many placeholders.
		internal static readonly Dictionary<string, int> sListLengths = new Dictionary<string, int>();

		public static void ListLength(Type owner, string field, int count)
		{
			sListLengths[owner.FullName + "." + field] = count;
		}

		internal static int ListLengthOf(Type owner, string field)
		{
			for (var t = owner; t != null; t = t.BaseType)
			{
				int count;
				if (sListLengths.TryGetValue(t.FullName + "." + field, out count))
				{
					return count;
				}
			}
			return 0;
		}
	}

	public static class SceneManager
	{
		sealed class LoadRequest
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation operation;
		}

		static readonly List<Scene> sLoaded = new List<Scene>();
		static readonly Dictionary<int, string> sNames = new Dictionary<int, string>();
		static readonly List<LoadRequest> sRequests = new List<LoadRequest>();
		static int sNextHandle = 1;
		static Scene sActive;

		static SceneManager()
		{
			ResetScenes();
		}

		internal static void ResetScenes()
		{
			sLoaded.Clear();
			sNames.Clear();
			sRequests.Clear();
			sActive = NewScene("");
			sNames[DontDestroyOnLoadScene.m_Handle] = "DontDestroyOnLoad";
		}

		static Scene DontDestroyOnLoadScene
		{
			get { return Scene.DontDestroyOnLoadScene; }
		}

		static Scene NewScene(string name)
		{
			var scene = new Scene { m_Handle = sNextHandle++ };
			sNames[scene.m_Handle] = name;
			sLoaded.Add(scene);
			return scene;
		}

		internal static string NameOf(Scene scene)
		{
			string name;
			return sNames.TryGetValue(scene.m_Handle, out name) ? name : null;
		}

		internal static bool IsLoaded(Scene scene)
		{
			return sLoaded.Contains(scene);
		}

		internal static bool LoadsPending
		{
			get { return sRequests.Exists(r => r.operation.allowSceneActivation); }
		}

		public static int sceneCount
		{
			get { return sLoaded.Count; }
		}

		public static Scene GetActiveScene()
		{
			return sActive;
		}

		public static Scene GetSceneAt(int index)
		{
			return sLoaded[index];
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (var scene in sLoaded)
			{
				if (NameOf(scene) == name)
				{
					return scene;
				}
			}
			return new Scene();
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!SceneTable.Contains(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var request = new LoadRequest { name = sceneName, mode = mode, operation = new AsyncOperation() };
			request.operation.m_Progress = 0.9f;
			sRequests.Add(request);
			return request.operation;
		}

		internal static void ProcessLoads()
		{
			while (sRequests.Count > 0 && sRequests[0].operation.allowSceneActivation)
			{
				var request = sRequests[0];
				sRequests.RemoveAt(0);
				Load(request.name, request.mode);
				request.operation.Complete();
			}
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var scene in sLoaded.ToArray())
				{
					foreach (var root in EngineLoop.Roots(scene))
					{
						Object.DestroyImmediate(root);
					}
				}
				sLoaded.Clear();
			}
			var loaded = NewScene(sceneName);
			if (mode == LoadSceneMode.Single)
			{
				sActive = loaded;
				EngineLoop.sLevelLoadTime = EngineLoop.sTime;
			}
			var roots = new List<GameObject>();
			foreach (var type in SceneTable.sScenes[sceneName])
			{
				var go = new GameObject(type.Name);
				go.m_Scene = loaded;
				go.m_ActiveSelf = false;
				var component = EngineLoop.CreateComponent(go, type);
				Placeholders.Fill(component, Placeholders.Depth);
				go.m_AutoAdd = true;
				roots.Add(go);
			}
			Action<GameObject[]> arrange;
			if (SceneTable.sArrangements.TryGetValue(sceneName, out arrange))
			{
				sMaking = loaded;
				sMadeRoots = roots;
				try
				{
					arrange(roots.ToArray());
				}
				finally
				{
					sMadeRoots = null;
				}
			}
			foreach (var go in roots)
			{
				go.SetActive(true);
			}
		}

		static Scene sMaking;
		static List<GameObject> sMadeRoots;

		// A root that a scene's arrangement adds: it belongs to the scene being made and wakes with its roots.
		internal static void AddRoot(GameObject go)
		{
			if (sMadeRoots == null)
			{
				throw new InvalidOperationException("SceneTable.MakeObject makes a root only while a scene is being made.");
			}
			go.m_Scene = sMaking;
			sMadeRoots.Add(go);
		}
	}
}
