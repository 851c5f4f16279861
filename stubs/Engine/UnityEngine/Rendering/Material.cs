// Stand-in for the Unity engine: Material, Shader and MaterialPropertyBlock; properties are kept per name, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> sGlobals = new Dictionary<string, object>();
		static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();

		public int maximumLOD = 600;

		public static int globalMaximumLOD = 600;

		internal Shader()
		{
		}

		public bool isSupported
		{
			get { return true; }
		}

		/// <summary>
		/// Any name gives a shader in this stub: an unknown name makes a new one and caches it,
		/// where Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!sShaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				sShaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!sIds.TryGetValue(name, out id))
			{
				id = sIds.Count + 1;
				sIds[name] = id;
			}
			return id;
		}

		internal static string IdToName(int id)
		{
			foreach (var pair in sIds)
			{
				if (pair.Value == id)
				{
					return pair.Key;
				}
			}
			return "#" + id;
		}

		public static void SetGlobalFloat(string name, float value)
		{
			sGlobals[name] = value;
		}

		public static void SetGlobalColor(string name, Color value)
		{
			sGlobals[name] = value;
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
			sGlobals[name] = value;
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			sGlobals[name] = value;
		}

		public static float GetGlobalFloat(string name)
		{
			object value;
			return sGlobals.TryGetValue(name, out value) && value is float ? (float)value : 0f;
		}

		public static Color GetGlobalColor(string name)
		{
			object value;
			return sGlobals.TryGetValue(name, out value) && value is Color ? (Color)value : new Color(0f, 0f, 0f, 0f);
		}

		public static void EnableKeyword(string keyword)
		{
			sGlobals["keyword:" + keyword] = true;
		}

		public static void DisableKeyword(string keyword)
		{
			sGlobals.Remove("keyword:" + keyword);
		}

		public static bool IsKeywordEnabled(string keyword)
		{
			return sGlobals.ContainsKey("keyword:" + keyword);
		}
	}

	public class Material : Object
	{
		[NonSerialized] Dictionary<string, object> m_Props = new Dictionary<string, object>();
		[NonSerialized] HashSet<string> m_Keywords = new HashSet<string>();
		[NonSerialized] Dictionary<string, string> m_Tags = new Dictionary<string, string>();
		Shader m_Shader;
		int m_RenderQueue = -1;

		internal Material()
		{
			m_Shader = Shader.Find("Standard");
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader == null ? "" : shader.name;
		}

		public Material(Material source)
		{
			CopyPropertiesFromMaterial(source);
			m_Shader = source.m_Shader;
			name = source.name;
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		/// <summary>
		/// With no override (-1) this stub returns a fixed 2000, where Unity returns the render
		/// queue of the material's shader.
		/// </summary>
		public int renderQueue
		{
			get { return m_RenderQueue < 0 ? 2000 : m_RenderQueue; }
			set { m_RenderQueue = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		public string[] shaderKeywords
		{
			get { return new List<string>(m_Keywords).ToArray(); }
			set { m_Keywords = new HashSet<string>(value ?? new string[0]); }
		}

		/// <summary>
		/// Fixed at 1 in this stub; Unity returns the pass count of the shader.
		/// </summary>
		public int passCount
		{
			get { return 1; }
		}

		T Get<T>(string name, T fallback)
		{
			object value;
			return m_Props.TryGetValue(name, out value) && value is T ? (T)value : fallback;
		}

		/// <summary>
		/// True only once a value has been set on this material; Unity instead asks whether the
		/// shader declares the property.
		/// </summary>
		public bool HasProperty(string name)
		{
			return m_Props.ContainsKey(name);
		}

		public bool HasProperty(int nameID)
		{
			return HasProperty(Shader.IdToName(nameID));
		}

		public void SetFloat(string name, float value)
		{
			m_Props[name] = value;
		}

		public void SetFloat(int nameID, float value)
		{
			SetFloat(Shader.IdToName(nameID), value);
		}

		public float GetFloat(string name)
		{
			object value;
			if (m_Props.TryGetValue(name, out value) && value is int)
			{
				return (int)value;
			}
			return Get(name, 0f);
		}

		public float GetFloat(int nameID)
		{
			return GetFloat(Shader.IdToName(nameID));
		}

		public void SetInt(string name, int value)
		{
			m_Props[name] = value;
		}

		public void SetInt(int nameID, int value)
		{
			SetInt(Shader.IdToName(nameID), value);
		}

		public int GetInt(string name)
		{
			object value;
			if (m_Props.TryGetValue(name, out value) && value is float)
			{
				return (int)(float)value;
			}
			return Get(name, 0);
		}

		public int GetInt(int nameID)
		{
			return GetInt(Shader.IdToName(nameID));
		}

		public void SetColor(string name, Color value)
		{
			m_Props[name] = value;
		}

		public void SetColor(int nameID, Color value)
		{
			SetColor(Shader.IdToName(nameID), value);
		}

		public Color GetColor(string name)
		{
			return Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
		}

		public Color GetColor(int nameID)
		{
			return GetColor(Shader.IdToName(nameID));
		}

		public void SetVector(string name, Vector4 value)
		{
			m_Props[name] = value;
		}

		public void SetVector(int nameID, Vector4 value)
		{
			SetVector(Shader.IdToName(nameID), value);
		}

		public Vector4 GetVector(string name)
		{
			return Get(name, Vector4.zero);
		}

		public Vector4 GetVector(int nameID)
		{
			return GetVector(Shader.IdToName(nameID));
		}

		public void SetMatrix(string name, Matrix4x4 value)
		{
			m_Props[name] = value;
		}

		public void SetMatrix(int nameID, Matrix4x4 value)
		{
			SetMatrix(Shader.IdToName(nameID), value);
		}

		public Matrix4x4 GetMatrix(string name)
		{
			return Get(name, Matrix4x4.identity);
		}

		public void SetTexture(string name, Texture value)
		{
			m_Props[name] = value;
		}

		public void SetTexture(int nameID, Texture value)
		{
			SetTexture(Shader.IdToName(nameID), value);
		}

		public Texture GetTexture(string name)
		{
			return Get<Texture>(name, null);
		}

		public Texture GetTexture(int nameID)
		{
			return GetTexture(Shader.IdToName(nameID));
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			m_Props[name + "_ST.offset"] = value;
		}

		public Vector2 GetTextureOffset(string name)
		{
			return Get(name + "_ST.offset", Vector2.zero);
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			m_Props[name + "_ST.scale"] = value;
		}

		public Vector2 GetTextureScale(string name)
		{
			return Get(name + "_ST.scale", Vector2.one);
		}

		public void EnableKeyword(string keyword)
		{
			m_Keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			m_Keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return m_Keywords.Contains(keyword);
		}

		public void SetOverrideTag(string tag, string val)
		{
			m_Tags[tag] = val;
		}

		public string GetTag(string tag, bool searchFallbacks)
		{
			return GetTag(tag, searchFallbacks, "");
		}

		/// <summary>
		/// searchFallbacks is ignored and only tags set through SetOverrideTag are found; Unity
		/// also reads the tags declared by the shader and its fallbacks.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks, string defaultValue)
		{
			string value;
			return m_Tags.TryGetValue(tag, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Always reports success and sets up nothing, unlike Unity, which activates the pass for
		/// drawing.
		/// </summary>
		public bool SetPass(int pass)
		{
			return true;
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Props = new Dictionary<string, object>(mat.m_Props);
			m_Keywords = new HashSet<string>(mat.m_Keywords);
			m_Tags = new Dictionary<string, string>(mat.m_Tags);
			m_RenderQueue = mat.m_RenderQueue;
		}

		public void Lerp(Material start, Material end, float t)
		{
			foreach (var pair in end.m_Props)
			{
				object from;
				start.m_Props.TryGetValue(pair.Key, out from);
				if (pair.Value is float && from is float)
				{
					m_Props[pair.Key] = Mathf.Lerp((float)from, (float)pair.Value, t);
				}
				else if (pair.Value is Color && from is Color)
				{
					m_Props[pair.Key] = Color.Lerp((Color)from, (Color)pair.Value, t);
				}
				else if (pair.Value is Vector4 && from is Vector4)
				{
					m_Props[pair.Key] = Vector4.Lerp((Vector4)from, (Vector4)pair.Value, t);
				}
				else
				{
					m_Props[pair.Key] = t < 1f && from != null ? from : pair.Value;
				}
			}
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

		public bool isEmpty
		{
			get { return m_Props.Count == 0; }
		}

		public void Clear()
		{
			m_Props.Clear();
		}

		public void SetFloat(string name, float value)
		{
			m_Props[name] = value;
		}

		public void SetFloat(int nameID, float value)
		{
			SetFloat(Shader.IdToName(nameID), value);
		}

		public float GetFloat(string name)
		{
			object value;
			return m_Props.TryGetValue(name, out value) && value is float ? (float)value : 0f;
		}

		public void SetColor(string name, Color value)
		{
			m_Props[name] = value;
		}

		public void SetColor(int nameID, Color value)
		{
			SetColor(Shader.IdToName(nameID), value);
		}

		public Color GetColor(string name)
		{
			object value;
			return m_Props.TryGetValue(name, out value) && value is Color ? (Color)value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetVector(string name, Vector4 value)
		{
			m_Props[name] = value;
		}

		public Vector4 GetVector(string name)
		{
			object value;
			return m_Props.TryGetValue(name, out value) && value is Vector4 ? (Vector4)value : Vector4.zero;
		}

		public void SetTexture(string name, Texture value)
		{
			m_Props[name] = value;
		}

		public Texture GetTexture(string name)
		{
			object value;
			return m_Props.TryGetValue(name, out value) ? value as Texture : null;
		}
	}
}
