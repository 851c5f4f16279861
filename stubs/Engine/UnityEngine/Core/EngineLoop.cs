// Stand-in for the Unity engine: the player's frame loop (not a Unity API). The Player and the tests drive it;
// it calls the MonoBehaviour messages by name, runs coroutines, Invoke, scene loads, web requests and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Drives a simulated frame loop over the registered objects. Each Frame advances the clocks,
	/// polls pending requests and scene loads, then calls Start (once, on awake and active
	/// behaviours), Update, coroutines, Invoke entries, LateUpdate and end-of-frame coroutines in
	/// that order, and finally carries out due destroys. GameObject and Object call its internal
	/// methods for registration, activation, enable changes, destruction and lookups, and Reset
	/// clears all of it between runs.
	/// </summary>
	public static class EngineLoop
	{
		/// <summary>
		/// Each frame advances the clocks by this fixed step, or by the stretched step Run sets.
		/// The realtime clock follows the same steps rather than the wall clock, unlike a Unity
		/// player, whose frame times come from the real clock.
		/// </summary>
		public const float FrameTime = 1f / 30f;
		// a wait runs at most ten minutes' worth of frames; a longer one stretches each frame to fit, as a device slow to draw
		const int MaxFramesPerRun = 18000;

		internal interface IPending
		{
			bool Poll();
		}

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float rate;
			public int frame;
		}

		sealed class DestroyEntry
		{
			public Object target;
			public double due;
		}

		static readonly List<GameObject> sGameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
		static readonly List<DestroyEntry> sDestroyQueue = new List<DestroyEntry>();
		static readonly List<IPending> sPending = new List<IPending>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> sMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		public static event Action onReset;
		public static readonly List<string> openedUrls = new List<string>();
		public static bool quitRequested;
		public static RuntimePlatform devicePlatform = RuntimePlatform.LinuxPlayer;

		internal static int sFrameCount;
		internal static double sTime;
		internal static double sUnscaledTime;
		internal static double sRealtime;
		internal static float sTimeScale = 1f;
		internal static double sLevelLoadTime;
		internal static float sFrameDelta = FrameTime;

		public static int PendingRequests
		{
			get { return sPending.Count; }
		}

		internal static List<GameObject> GameObjects
		{
			get { return new List<GameObject>(sGameObjects); }
		}

		public static void Frame()
		{
			sFrameCount++;
			sTime += sFrameDelta * sTimeScale;
			sUnscaledTime += sFrameDelta;
			sRealtime += sFrameDelta;

			PollPending();
			SceneManager.ProcessLoads();

			var behaviours = sBehaviours.ToArray();
			foreach (var mb in behaviours)
			{
				if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled && !mb.m_Destroyed)
				{
					mb.m_Started = true;
					var result = Call(mb, "Start");
					var routine = result as IEnumerator;
					if (routine != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
			foreach (var mb in behaviours)
			{
				if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed)
				{
					Call(mb, "Update");
				}
			}
			RunCoroutines(false);
			RunInvokes();
			foreach (var mb in behaviours)
			{
				if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed)
				{
					Call(mb, "LateUpdate");
				}
			}
			RunCoroutines(true);
			RunDestroyQueue();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Frame();
			}
		}

		public static void Run(float seconds)
		{
			int frames = Mathf.CeilToInt(seconds / FrameTime - 0.0001f);
			if (frames <= MaxFramesPerRun)
			{
				Frames(Math.Max(frames, 1));
				return;
			}
			sFrameDelta = seconds / MaxFramesPerRun;
			try
			{
				Frames(MaxFramesPerRun);
			}
			finally
			{
				sFrameDelta = FrameTime;
			}
		}

		// The app in the background for that long, as a device sends it there: OnApplicationPause(true), no frames
		// while the clocks run on (the engine's, and the device's own that DateTime.Now reads), then
		// OnApplicationPause(false).
		public static void Background(float seconds)
		{
			SendToAll("OnApplicationPause", true);
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
			sRealtime += seconds;
			SendToAll("OnApplicationPause", false);
		}

		public static void RunUntilIdle(float maxSeconds)
		{
			var deadline = DateTime.UtcNow.AddSeconds(maxSeconds);
			do
			{
				Frame();
				if (sPending.Count > 0)
				{
					System.Threading.Thread.Sleep(1);
				}
			}
			while ((sPending.Count > 0 || SceneManager.LoadsPending) && DateTime.UtcNow < deadline);
			Frame();
		}

		public static void Reset()
		{
			foreach (var go in sGameObjects)
			{
				go.m_Destroyed = true;
				foreach (var c in go.m_Components)
				{
					c.m_Destroyed = true;
				}
			}
			sGameObjects.Clear();
			sBehaviours.Clear();
			sCoroutines.Clear();
			sInvokes.Clear();
			sDestroyQueue.Clear();
			sPending.Clear();
			sFrameCount = 0;
			sTime = sUnscaledTime = sRealtime = sLevelLoadTime = 0;
			sTimeScale = 1f;
			sFrameDelta = FrameTime;
			openedUrls.Clear();
			quitRequested = false;
			devicePlatform = RuntimePlatform.LinuxPlayer;
			SceneManager.ResetScenes();
			Random.InitState(0);
			Application.ForgetPersistentDataPath();
			PlayerPrefs.Reload();
			if (onReset != null)
			{
				onReset();
			}
		}

		internal static void AddPending(IPending pending)
		{
			sPending.Add(pending);
		}

		static void PollPending()
		{
			foreach (var p in sPending.ToArray())
			{
				if (p.Poll())
				{
					sPending.Remove(p);
				}
			}
		}

		internal static void Register(GameObject go)
		{
			sGameObjects.Add(go);
		}

		internal static Component CreateComponent(GameObject go, Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = go;
			go.m_Components.Add(component);
			var mb = component as MonoBehaviour;
			if (mb != null && !go.m_IsAsset)
			{
				sBehaviours.Add(mb);
			}
			return component;
		}

		internal static void Awaken(Component component)
		{
			var mb = component as MonoBehaviour;
			if (mb == null || mb.m_Destroyed)
			{
				return;
			}
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.m_Enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (var c in go.m_Components.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				Awaken(c);
			}
			foreach (var child in go.transform.m_Children.ToArray())
			{
				Activate(child.gameObject);
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					Call(mb, "OnDisable");
				}
				mb.StopAllCoroutines();
			}
			foreach (var child in go.transform.m_Children.ToArray())
			{
				if (child.gameObject.m_ActiveSelf)
				{
					Deactivate(child.gameObject);
				}
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			var mb = behaviour as MonoBehaviour;
			if (mb == null || mb.m_Destroyed || !mb.m_Awoken || !mb.gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.m_Enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Call(mb, "OnEnable");
			}
			else if (!mb.m_Enabled && mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void ScheduleDestroy(Object target, float delay)
		{
			sDestroyQueue.Add(new DestroyEntry { target = target, due = sTime + delay });
		}

		static void RunDestroyQueue()
		{
			foreach (var entry in sDestroyQueue.ToArray())
			{
				if (entry.due <= sTime)
				{
					sDestroyQueue.Remove(entry);
					if (entry.target)
					{
						DestroyNow(entry.target);
					}
				}
			}
		}

		internal static void DestroyNow(Object target)
		{
			var go = target as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy)
				{
					Deactivate(go);
				}
				DestroyTree(go);
				var parent = go.transform.m_Parent;
				if (parent != null)
				{
					parent.m_Children.Remove(go.transform);
				}
				return;
			}
			var component = target as Component;
			if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted.");
					return;
				}
				var mb = component as MonoBehaviour;
				if (mb != null)
				{
					if (mb.m_OnEnableCalled)
					{
						mb.m_OnEnableCalled = false;
						Call(mb, "OnDisable");
					}
					DestroyBehaviour(mb);
				}
				component.m_Destroyed = true;
				component.gameObject.m_Components.Remove(component);
				return;
			}
			target.m_Destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null)
				{
					DestroyBehaviour(mb);
				}
				c.m_Destroyed = true;
			}
			foreach (var child in go.transform.m_Children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			go.m_Destroyed = true;
			sGameObjects.Remove(go);
		}

		static void DestroyBehaviour(MonoBehaviour mb)
		{
			mb.StopAllCoroutines();
			CancelInvoke(mb, null);
			if (mb.m_Awoken && !mb.m_Destroyed)
			{
				Call(mb, "OnDestroy");
			}
			mb.m_Destroyed = true;
			sBehaviours.Remove(mb);
		}

		internal static List<Object> FindObjects(Type type, bool all)
		{
			var result = new List<Object>();
			foreach (var go in sGameObjects)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (var c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
					{
						result.Add(c);
						if (!all)
						{
							return result;
						}
					}
				}
				if (!all && result.Count > 0)
				{
					return result;
				}
			}
			return result;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name.Contains("/"))
			{
				var path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				var rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (var go in sGameObjects)
				{
					if (go.transform.m_Parent == null && go.name == rootName && go.activeInHierarchy)
					{
						var t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			foreach (var go in sGameObjects)
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal static List<GameObject> Roots(Scene scene)
		{
			var result = new List<GameObject>();
			foreach (var go in sGameObjects)
			{
				if (go.transform.m_Parent == null && go.m_Scene == scene)
				{
					result.Add(go);
				}
			}
			return result;
		}

		internal static int RootIndex(Transform t)
		{
			return Roots(t.gameObject.m_Scene).IndexOf(t.gameObject);
		}

		internal static void AddCoroutine(Coroutine coroutine)
		{
			sCoroutines.Add(coroutine);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in sCoroutines.ToArray())
			{
				if (c.Ready(endOfFrame))
				{
					c.Step();
				}
			}
			sCoroutines.RemoveAll(c => c.m_Done);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
		{
			sInvokes.Add(new InvokeEntry { owner = owner, method = method, due = sTime + delay, rate = rate, frame = sFrameCount });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			sInvokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return sInvokes.Exists(e => e.owner == (object)owner && e.method == method);
		}

		static void RunInvokes()
		{
			foreach (var entry in sInvokes.ToArray())
			{
				if (entry.owner.m_Destroyed)
				{
					sInvokes.Remove(entry);
					continue;
				}
				if (entry.frame >= sFrameCount || sTime < entry.due)
				{
					continue;
				}
				if (entry.rate > 0f)
				{
					entry.due += entry.rate;
				}
				else
				{
					sInvokes.Remove(entry);
				}
				try
				{
					InvokeByName(entry.owner, entry.method, null);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!sMethods.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo>();
				sMethods[type] = methods;
			}
			MethodInfo method;
			if (!methods.TryGetValue(name, out method))
			{
				for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
				{
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract)
						{
							method = m;
							break;
						}
					}
					if (method != null)
					{
						break;
					}
				}
				methods[name] = method;
			}
			return method;
		}

		internal static object InvokeByName(Object target, string name, object argument)
		{
			var method = FindMethod(target.GetType(), name);
			if (method == null)
			{
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
				return null;
			}
			try
			{
				var parameters = method.GetParameters().Length == 0 ? null : new object[] { argument };
				return method.Invoke(target, parameters);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		internal static object Call(Object target, string message, params object[] args)
		{
			var method = FindMethod(target.GetType(), message);
			if (method == null || method.GetParameters().Length != args.Length)
			{
				return null;
			}
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return null;
		}

		public static void SendToAll(string message, params object[] args)
		{
			foreach (var mb in sBehaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.isActiveAndEnabled)
				{
					Call(mb, message, args);
				}
			}
		}
	}
}
