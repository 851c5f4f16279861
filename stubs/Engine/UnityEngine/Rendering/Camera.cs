// Stand-in for the Unity engine: Camera. Nothing is rendered; settings are kept, and the projections between world,
// viewport and screen do the real perspective/orthographic math of a camera at its transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2,
		MotionVectors = 4
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3
	}

	public enum OpaqueSortMode
	{
		Default,
		FrontToBack,
		NoDistanceSort
	}

	public enum TransparencySortMode
	{
		Default,
		Perspective,
		Orthographic,
		CustomAxis
	}

	public sealed class Camera : Behaviour
	{
		public delegate void CameraCallback(Camera cam);

		public static CameraCallback onPreCull;
		public static CameraCallback onPreRender;
		public static CameraCallback onPostRender;

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public int eventMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		RenderTexture m_TargetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public DepthTextureMode depthTextureMode;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public bool allowHDR;
		public bool allowMSAA = true;
		public bool useOcclusionCulling = true;
		public float[] layerCullDistances = new float[32];
		public bool layerCullSpherical;
		public OpaqueSortMode opaqueSortMode;
		public TransparencySortMode transparencySortMode;
		public int targetDisplay;
		[NonSerialized] float m_Aspect = -1f;
		[NonSerialized] int m_RenderCount;

		public static Camera main
		{
			get
			{
				foreach (var cam in allCameras)
				{
					if (cam.gameObject.CompareTag("MainCamera"))
					{
						return cam;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Always null in this stub; Unity gives the camera being rendered while its render
		/// callbacks run.
		/// </summary>
		public static Camera current
		{
			get { return null; }
		}

		public static Camera[] allCameras
		{
			get
			{
				var result = new List<Camera>();
				foreach (var o in EngineLoop.FindObjects(typeof(Camera), true))
				{
					var cam = (Camera)o;
					if (cam.enabled)
					{
						result.Add(cam);
					}
				}
				result.Sort((a, b) => a.depth.CompareTo(b.depth));
				return result.ToArray();
			}
		}

		public static int allCamerasCount
		{
			get { return allCameras.Length; }
		}

		public static int GetAllCameras(Camera[] cameras)
		{
			var all = allCameras;
			int n = Math.Min(all.Length, cameras.Length);
			Array.Copy(all, cameras, n);
			return n;
		}

		[Obsolete]
		public bool hdr
		{
			get { return allowHDR; }
			set { allowHDR = value; }
		}

		public RenderTexture targetTexture
		{
			get { return m_TargetTexture; }
			set { m_TargetTexture = value; }
		}

		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); }
			set { m_Aspect = value; }
		}

		public void ResetAspect()
		{
			m_Aspect = -1f;
		}

		int TargetWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		int TargetHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
			set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		/// <summary>
		/// Always zero, unlike Unity, which reports how fast the camera moved.
		/// </summary>
		public Vector3 velocity
		{
			get { return Vector3.zero; }
		}

		public bool stereoEnabled
		{
			get { return false; }
		}

		Vector3 Position
		{
			get { return transform.position; }
		}

		Quaternion Rotation
		{
			get { return transform.rotation; }
		}

		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				var flip = Matrix4x4.identity;
				flip.m22 = -1f;
				return flip * Matrix4x4.TRS(Position, Rotation, Vector3.one).inverse;
			}
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return worldToCameraMatrix.inverse; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				var m = Matrix4x4.zero;
				float n = nearClipPlane;
				float f = farClipPlane;
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect);
					m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = cot / aspect;
					m.m11 = cot;
					m.m22 = -(f + n) / (f - n);
					m.m23 = -2f * f * n / (f - n);
					m.m32 = -1f;
				}
				return m;
			}
		}

		Vector3 ToLocal(Vector3 world)
		{
			return Quaternion.Inverse(Rotation) * (world - Position);
		}

		Vector3 ToWorld(Vector3 local)
		{
			return Position + Rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = ToLocal(position);
			float x;
			float y;
			if (orthographic)
			{
				x = local.x / (orthographicSize * aspect);
				y = local.y / orthographicSize;
			}
			else
			{
				float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				float z = Mathf.Abs(local.z) < 1e-7f ? 1e-7f : local.z;
				x = cot / aspect * local.x / z;
				y = cot * local.y / z;
			}
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float x = position.x * 2f - 1f;
			float y = position.y * 2f - 1f;
			float z = position.z;
			Vector3 local;
			if (orthographic)
			{
				local = new Vector3(x * orthographicSize * aspect, y * orthographicSize, z);
			}
			else
			{
				float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				local = new Vector3(x * z * tan * aspect, y * z * tan, z);
			}
			return ToWorld(local);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			var direction = orthographic ? Rotation * Vector3.forward : origin - Position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		/// <summary>
		/// Only counts the call; nothing is drawn and onPreCull, onPreRender and onPostRender are
		/// never invoked, unlike Unity, which renders the camera and raises those callbacks.
		/// </summary>
		public void Render()
		{
			m_RenderCount++;
		}

		public void RenderWithShader(Shader shader, string replacementTag)
		{
			m_RenderCount++;
		}

		/// <summary>
		/// Ignored: no replacement shader is stored, unlike Unity.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag)
		{
		}

		public void ResetReplacementShader()
		{
		}

		/// <summary>
		/// Reports success without drawing into the cubemap, unlike Unity, which renders its six
		/// faces.
		/// </summary>
		public bool RenderToCubemap(Cubemap cubemap)
		{
			return true;
		}

		public bool RenderToCubemap(RenderTexture cubemap)
		{
			return true;
		}

		public void ResetProjectionMatrix()
		{
		}

		public void ResetWorldToCameraMatrix()
		{
		}

		public void CopyFrom(Camera other)
		{
			if (other == null)
			{
				return;
			}
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			depth = other.depth;
			cullingMask = other.cullingMask;
			eventMask = other.eventMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			rect = other.rect;
			depthTextureMode = other.depthTextureMode;
			renderingPath = other.renderingPath;
			allowHDR = other.allowHDR;
			allowMSAA = other.allowMSAA;
			useOcclusionCulling = other.useOcclusionCulling;
			layerCullDistances = (float[])other.layerCullDistances.Clone();
			m_Aspect = other.m_Aspect;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}
	}
}
