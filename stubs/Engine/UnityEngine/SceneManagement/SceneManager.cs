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
			foreach (var go in roots)
			{
				go.SetActive(true);
			}
		}
	}
}
