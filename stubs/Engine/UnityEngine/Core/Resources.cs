// Stand-in for the Unity engine: UnityEngine.Resources and TextAsset. Text files are read from the game's
// Resources/ folders (copied to the output's Resources/), and a data asset (ScriptableObject) from its JSON file there;
// a prefab loaded by path is a blank placeholder that answers GetComponent<T>() by adding T; missing art is a blank asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_Bytes = Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_Bytes); }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

		// a new run loads afresh what the last one loaded
		static Resources()
		{
			EngineLoop.onReset += () => sLoaded.Clear();
		}

		static string FindFile(string path)
		{
			var root = Path.Combine(AppContext.BaseDirectory, "Resources");
			var dir = Path.GetDirectoryName(Path.Combine(root, path));
			if (!Directory.Exists(dir))
			{
				return null;
			}
			var name = Path.GetFileName(path);
			foreach (var file in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(file) == name || Path.GetFileName(file) == name)
				{
					return file;
				}
			}
			return null;
		}

		internal static string FindFileByName(string name)
		{
			var root = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (!Directory.Exists(root))
			{
				return null;
			}
			foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
			{
				if (Path.GetFileNameWithoutExtension(file) == name)
				{
					return file;
				}
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			var key = systemTypeInstance.FullName + ":" + path;
			Object loaded;
			if (sLoaded.TryGetValue(key, out loaded) && loaded)
			{
				return loaded;
			}
			var name = Path.GetFileName(path);
			var file = FindFile(path);
			if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				loaded = new TextAsset(File.ReadAllBytes(file));
			}
			else if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
			{
				loaded = Placeholders.MakePrefab(name);
			}
			else if (typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				loaded = Placeholders.MakePrefab(name).GetComponent(systemTypeInstance);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && file != null)
			{
				loaded = ScriptableObject.CreateInstance(systemTypeInstance);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), loaded);
				Placeholders.FillAsset((ScriptableObject)loaded, Placeholders.Depth);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
			{
				return null;
			}
			else if (systemTypeInstance != typeof(TextAsset) && !systemTypeInstance.IsAbstract)
			{
				loaded = (Object)Activator.CreateInstance(systemTypeInstance, true);
			}
			else
			{
				return null;
			}
			loaded.name = name;
			sLoaded[key] = loaded;
			return loaded;
		}

		/// <summary>
		/// This does nothing here and leaves the object cached in sLoaded, whereas Unity removes
		/// the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>
		/// This frees nothing and returns an operation that is already complete; in Unity it
		/// unloads assets that nothing references, finishing over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}
