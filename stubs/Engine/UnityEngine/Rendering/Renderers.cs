// Stand-in for the Unity engine: Renderer and its kinds (mesh, skinned, line, trail, sprite), Light, LODGroup and
// ReflectionProbe; settings and materials are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = new Material[0];
		[NonSerialized] bool[] m_Instanced = new bool[0];
		[SerializeField] bool m_Enabled = true;

		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public int sortingOrder;
		public int sortingLayerID;
		public string sortingLayerName = "Default";
		public int lightmapIndex = -1;
		public Vector4 lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
		public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
		Transform m_ProbeAnchor;
		[NonSerialized] MaterialPropertyBlock m_Block;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Transform probeAnchor
		{
			get { return m_ProbeAnchor; }
			set { m_ProbeAnchor = value; }
		}

		/// <summary>
		/// Only checks enabled and active in this stub; Unity reports whether any camera currently
		/// renders it.
		/// </summary>
		public bool isVisible
		{
			get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		/// <summary>
		/// A zero-size box at the transform's position in this stub, rather than Unity's
		/// world-space box around the drawn geometry; renderers that don't override it, such as
		/// SkinnedMeshRenderer, get this.
		/// </summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public Material sharedMaterial
		{
			get
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new[] { new Material { name = "Default-Material" } };
				}
				return m_Materials[0];
			}
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
				MarkShared(0);
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				m_Instanced = new bool[m_Materials.Length];
			}
		}

		public Material material
		{
			get
			{
				var shared = sharedMaterial;
				if (!Instanced(0) && shared != null)
				{
					m_Materials[0] = new Material(shared) { name = shared.name + " (Instance)" };
					MarkInstanced(0);
				}
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
				{
					if (!Instanced(i) && m_Materials[i] != null)
					{
						m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
						MarkInstanced(i);
					}
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		bool Instanced(int index)
		{
			return index < m_Instanced.Length && m_Instanced[index];
		}

		void MarkInstanced(int index)
		{
			if (m_Instanced.Length < m_Materials.Length)
			{
				Array.Resize(ref m_Instanced, m_Materials.Length);
			}
			m_Instanced[index] = true;
		}

		void MarkShared(int index)
		{
			if (index < m_Instanced.Length)
			{
				m_Instanced[index] = false;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_Block = properties;
		}

		/// <summary>
		/// Only clears dest: the block stored by SetPropertyBlock is never copied back, unlike
		/// Unity, which fills dest with the renderer's properties.
		/// </summary>
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
		}
	}

	public class MeshRenderer : Renderer
	{
		Mesh m_AdditionalVertexStreams;

		public Mesh additionalVertexStreams
		{
			get { return m_AdditionalVertexStreams; }
			set { m_AdditionalVertexStreams = value; }
		}

		/// <summary>
		/// The local box is moved to world space and its size scaled by lossyScale, so rotation is
		/// ignored; Unity returns the axis-aligned box enclosing the rotated one.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
				{
					return base.bounds;
				}
				var local = filter.sharedMesh.bounds;
				return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		Transform m_RootBone;
		public Transform[] bones = new Transform[0];
		public bool updateWhenOffscreen;
		public Bounds localBounds;
		[SerializeField] List<float> m_BlendShapeWeights = new List<float>();

		public Transform rootBone
		{
			get { return m_RootBone; }
			set { m_RootBone = value; }
		}

		public float GetBlendShapeWeight(int index)
		{
			return index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f;
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			while (m_BlendShapeWeights.Count <= index)
			{
				m_BlendShapeWeights.Add(0f);
			}
			m_BlendShapeWeights[index] = value;
		}
	}

	public enum LineAlignment
	{
		View,
		Local
	}

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[2];

		public float startWidth = 1f;
		public float endWidth = 1f;
		public float widthMultiplier = 1f;
		public AnimationCurve widthCurve;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public Gradient colorGradient;
		public bool useWorldSpace = true;
		public bool loop;
		public int numCornerVertices;
		public int numCapVertices;
		public LineAlignment alignment;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
		}

		[Obsolete]
		public int numPositions
		{
			get { return positionCount; }
			set { positionCount = value; }
		}

		[Obsolete]
		public void SetVertexCount(int count)
		{
			positionCount = count;
		}

		[Obsolete]
		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		[Obsolete]
		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return m_Positions[index];
		}

		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < m_Positions.Length; i++)
			{
				m_Positions[i] = positions[i];
			}
		}

		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(m_Positions, positions, n);
			return n;
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public float widthMultiplier = 1f;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public bool autodestruct;
		public bool emitting = true;
		public float minVertexDistance = 0.1f;

		public void Clear()
		{
		}
	}

	public enum SpriteDrawMode
	{
		Simple,
		Sliced,
		Tiled
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;
		public bool flipY;
		public SpriteDrawMode drawMode;
		public Vector2 size = Vector2.one;
	}

	public enum LightType
	{
		Spot,
		Directional,
		Point,
		Area
	}

	public enum LightShadows
	{
		None,
		Hard,
		Soft
	}

	public enum LightRenderMode
	{
		Auto,
		ForcePixel,
		ForceVertex
	}

	public sealed class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float bounceIntensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
		public float shadowStrength = 1f;
		public float shadowBias = 0.05f;
		public int cullingMask = -1;
		public LightRenderMode renderMode;
		public float cookieSize = 10f;
		Texture m_Cookie;
		Flare m_Flare;

		public Texture cookie
		{
			get { return m_Cookie; }
			set { m_Cookie = value; }
		}

		public Flare flare
		{
			get { return m_Flare; }
			set { m_Flare = value; }
		}
	}

	public sealed class Flare : Object
	{
		public Flare()
		{
		}
	}

	[Serializable]
	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public float fadeTransitionWidth;
		public Renderer[] renderers;

		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.fadeTransitionWidth = 0f;
			this.renderers = renderers;
		}
	}

	public class LODGroup : Component
	{
		[SerializeField] LOD[] m_LODs = new LOD[0];
		[SerializeField] bool m_Enabled = true;
		[NonSerialized] int m_Forced = -1;

		public Vector3 localReferencePoint;
		public float size = 1f;
		public bool animateCrossFading;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public int lodCount
		{
			get { return m_LODs.Length; }
		}

		public LOD[] GetLODs()
		{
			return (LOD[])m_LODs.Clone();
		}

		public void SetLODs(LOD[] lods)
		{
			m_LODs = (LOD[])lods.Clone();
		}

		/// <summary>
		/// The index is stored and never read in this stub; Unity forces that level to show.
		/// </summary>
		public void ForceLOD(int index)
		{
			m_Forced = index;
		}

		/// <summary>
		/// Empty in this stub; Unity recomputes localReferencePoint and size from the renderers.
		/// </summary>
		public void RecalculateBounds()
		{
		}
	}

	public sealed class ReflectionProbe : Behaviour
	{
		public ReflectionProbeType type;
		public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
		public ReflectionProbeRefreshMode refreshMode = ReflectionProbeRefreshMode.OnAwake;
		public ReflectionProbeTimeSlicingMode timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
		public ReflectionProbeClearFlags clearFlags = ReflectionProbeClearFlags.Skybox;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool hdr = true;
		public int resolution = 128;
		public int cullingMask = -1;
		public float intensity = 1f;
		public Vector3 size = new Vector3(10f, 10f, 10f);
		public Vector3 center;
		public bool boxProjection;
		public int importance = 1;
		Texture m_CustomBakedTexture;
		[NonSerialized] int m_RenderCount;

		public Texture customBakedTexture
		{
			get { return m_CustomBakedTexture; }
			set { m_CustomBakedTexture = value; }
		}

		/// <summary>
		/// Always the custom baked texture in this stub, whatever the mode, where Unity returns the
		/// texture the probe actually uses.
		/// </summary>
		public Texture texture
		{
			get { return m_CustomBakedTexture; }
		}

		public int RenderProbe()
		{
			return RenderProbe(null);
		}

		/// <summary>
		/// Renders nothing and ignores targetTexture; it only hands out increasing ids, and
		/// IsFinishedRendering reports every id as done.
		/// </summary>
		public int RenderProbe(RenderTexture targetTexture)
		{
			return ++m_RenderCount;
		}

		public bool IsFinishedRendering(int renderId)
		{
			return true;
		}
	}
}
