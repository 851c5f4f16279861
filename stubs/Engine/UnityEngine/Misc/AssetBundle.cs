// Stand-in for the Unity engine: AssetBundle, AssetBundleRequest, AssetBundleManifest, Hash128 and Caching. No bundle
// file is on this machine: a bundle holds blank placeholder assets (a data asset whose JSON file ships under Resources/
// reads its data from it), its manifest lists no dependencies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Hash128 : IEquatable<Hash128>
	{
		uint m_U32_0;
		uint m_U32_1;
		uint m_U32_2;
		uint m_U32_3;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			m_U32_0 = u32_0;
			m_U32_1 = u32_1;
			m_U32_2 = u32_2;
			m_U32_3 = u32_3;
		}

		public bool isValid
		{
			get { return m_U32_0 != 0 || m_U32_1 != 0 || m_U32_2 != 0 || m_U32_3 != 0; }
		}

		public static Hash128 Parse(string hashString)
		{
			var hex = (hashString ?? "").PadRight(32, '0');
			return new Hash128(ParseWord(hex, 0), ParseWord(hex, 8), ParseWord(hex, 16), ParseWord(hex, 24));
		}

		static uint ParseWord(string hex, int at)
		{
			uint value;
			return uint.TryParse(hex.Substring(at, 8), System.Globalization.NumberStyles.HexNumber, null, out value) ? value : 0u;
		}

		internal static Hash128 Of(string text)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
			{
				var bytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text ?? ""));
				return new Hash128(BitConverter.ToUInt32(bytes, 0), BitConverter.ToUInt32(bytes, 4), BitConverter.ToUInt32(bytes, 8), BitConverter.ToUInt32(bytes, 12));
			}
		}

		public override string ToString()
		{
			return m_U32_0.ToString("x8") + m_U32_1.ToString("x8") + m_U32_2.ToString("x8") + m_U32_3.ToString("x8");
		}

		public bool Equals(Hash128 other)
		{
			return m_U32_0 == other.m_U32_0 && m_U32_1 == other.m_U32_1 && m_U32_2 == other.m_U32_2 && m_U32_3 == other.m_U32_3;
		}

		public override bool Equals(object obj)
		{
			return obj is Hash128 && Equals((Hash128)obj);
		}

		public override int GetHashCode()
		{
			return (int)(m_U32_0 ^ m_U32_1 ^ m_U32_2 ^ m_U32_3);
		}

		public static bool operator ==(Hash128 a, Hash128 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Hash128 a, Hash128 b)
		{
			return !a.Equals(b);
		}
	}

	public static class Caching
	{
		static readonly HashSet<string> sCached = new HashSet<string>();

		static Caching()
		{
			EngineLoop.onReset += () => sCached.Clear();
		}

		public static bool enabled
		{
			get { return true; }
		}

		public static bool ready
		{
			get { return true; }
		}

		public static long maximumAvailableDiskSpace = long.MaxValue;
		public static int expirationDelay = 150 * 24 * 3600;

		public static long spaceOccupied
		{
			get { return 0; }
		}

		internal static void MarkCached(string url, Hash128 hash)
		{
			sCached.Add(url + "#" + hash);
		}

		public static bool IsVersionCached(string url, Hash128 hash)
		{
			return sCached.Contains(url + "#" + hash);
		}

		public static bool IsVersionCached(string url, int version)
		{
			return sCached.Contains(url + "#" + version);
		}

		public static bool ClearCache()
		{
			sCached.Clear();
			return true;
		}

		[Obsolete]
		public static bool CleanCache()
		{
			return ClearCache();
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}

		public Object[] allAssets
		{
			get { return m_Asset == null ? new Object[0] : new[] { m_Asset }; }
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;

		public AssetBundle assetBundle
		{
			get { return m_Bundle; }
		}
	}

	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
		internal bool m_Unloaded;

		internal AssetBundle()
		{
		}

		internal AssetBundle(string name)
		{
			this.name = name;
		}

		public bool isStreamedSceneAssetBundle
		{
			get { return false; }
		}

		/// <summary>
		/// Returns true for any name while the bundle is loaded; Unity returns true only for assets
		/// the bundle actually holds.
		/// </summary>
		public bool Contains(string name)
		{
			return !m_Unloaded;
		}

		public string[] GetAllAssetNames()
		{
			return new List<string>(m_Assets.Keys).ToArray();
		}

		public string[] GetAllScenePaths()
		{
			return new string[0];
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)LoadAsset(name, typeof(T));
		}

		public Object LoadAsset(string name, Type type)
		{
			if (m_Unloaded)
			{
				return null;
			}
			type = SceneManagement.SceneTable.KindIn(this.name, type);
			var key = type.FullName + ":" + name;
			Object asset;
			// A name the bundle does not hold still yields a newly built blank asset where
			// BlankAsset can make one, where Unity returns null; the result is kept under its type
			// and name until it is destroyed or the bundle unloads.
			if (!m_Assets.TryGetValue(key, out asset) || !asset)
			{
				asset = BlankAsset(name, type);
				SceneManagement.SceneTable.FillFromBundle(this.name, asset);
				m_Assets[key] = asset;
			}
			return asset;
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var request = new AssetBundleRequest();
			// The request is already complete when it is returned, whereas Unity finishes an async
			// load on a later frame.
			request.m_Asset = LoadAsset(name, type);
			request.Complete();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (var asset in m_Assets.Values)
				{
					if (asset)
					{
						asset.m_Destroyed = true;
					}
				}
			}
			m_Assets.Clear();
			m_Unloaded = true;
		}

		internal static Object BlankAsset(string name, Type type)
		{
			Object asset;
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				asset = Placeholders.MakePrefab(name);
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				asset = Placeholders.MakePrefab(name).GetComponent(type);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				asset = ScriptableObject.CreateInstance(type);
				var file = Resources.FindFileByName(name);
				if (file != null)
				{
					JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(file), asset);
				}
			}
			else if (!type.IsAbstract && type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				asset = (Object)Activator.CreateInstance(type, true);
			}
			else
			{
				return null;
			}
			if (asset != null)
			{
				asset.name = name;
			}
			return asset;
		}
	}

	public class AssetBundleManifest : Object
	{
		internal AssetBundleManifest()
		{
		}

		public string[] GetAllAssetBundles()
		{
			return new string[0];
		}

		public string[] GetAllAssetBundlesWithVariant()
		{
			return new string[0];
		}

		public string[] GetAllDependencies(string assetBundleName)
		{
			return new string[0];
		}

		public string[] GetDirectDependencies(string assetBundleName)
		{
			return new string[0];
		}

		/// <summary>
		/// The hash is an MD5 of the bundle name, so a given name always gets the same hash, unlike
		/// the build hash Unity returns.
		/// </summary>
		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			return Hash128.Of(assetBundleName);
		}
	}
}
