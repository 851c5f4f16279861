// Stand-in for the Unity engine: Graphics, GL and Gizmos. Nothing is drawn; GL keeps its matrix stack balanced and
// Blit copies the size of what it is given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Graphics
	{
		public static RenderTexture activeColorBuffer
		{
			get { return RenderTexture.active; }
		}

		public static void Blit(Texture source, RenderTexture dest)
		{
			Blit(source, dest, null, -1);
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest, mat, -1);
		}

		/// <summary>
		/// Only hands the source to the material as _MainTex; nothing is copied into dest and
		/// RenderTexture.active is left alone, unlike Unity, which draws source into dest and makes
		/// dest the active target.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
		{
			if (mat != null)
			{
				mat.SetTexture("_MainTex", source);
			}
		}

		public static void Blit(Texture source, Material mat)
		{
			Blit(source, null, mat, -1);
		}

		public static void DrawTexture(Rect screenRect, Texture texture)
		{
		}

		public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
		{
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
		}

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}
	}

	public static class GL
	{
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		public const int LINES = 1;
		public const int LINE_STRIP = 2;

		static readonly Stack<Matrix4x4> sStack = new Stack<Matrix4x4>();
		static Matrix4x4 sModelView = Matrix4x4.identity;
		static int sMode = -1;

		public static bool wireframe;
		public static bool sRGBWrite;
		public static bool invertCulling;

		public static Matrix4x4 modelview
		{
			get { return sModelView; }
			set { sModelView = value; }
		}

		public static void PushMatrix()
		{
			sStack.Push(sModelView);
		}

		public static void PopMatrix()
		{
			if (sStack.Count > 0)
			{
				sModelView = sStack.Pop();
			}
		}

		public static void LoadIdentity()
		{
			sModelView = Matrix4x4.identity;
		}

		/// <summary>
		/// Only resets the modelview matrix; no projection is kept in this stub, so
		/// LoadProjectionMatrix is ignored too, unlike Unity, where these set the projection.
		/// </summary>
		public static void LoadOrtho()
		{
			sModelView = Matrix4x4.identity;
		}

		public static void LoadPixelMatrix()
		{
			sModelView = Matrix4x4.identity;
		}

		public static void LoadProjectionMatrix(Matrix4x4 mat)
		{
		}

		public static void MultMatrix(Matrix4x4 m)
		{
			sModelView = sModelView * m;
		}

		public static void Viewport(Rect pixelRect)
		{
		}

		public static void Begin(int mode)
		{
			sMode = mode;
		}

		public static void End()
		{
			sMode = -1;
		}

		public static void Vertex3(float x, float y, float z)
		{
		}

		public static void Vertex(Vector3 v)
		{
		}

		public static void TexCoord2(float x, float y)
		{
		}

		public static void TexCoord3(float x, float y, float z)
		{
		}

		public static void TexCoord(Vector3 v)
		{
		}

		public static void Color(Color c)
		{
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
		{
		}

		public static void Flush()
		{
		}

		public static void IssuePluginEvent(IntPtr callback, int eventID)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color = UnityEngine.Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawRay(Vector3 from, Vector3 direction)
		{
		}

		public static void DrawRay(Ray r)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawIcon(Vector3 center, string name)
		{
		}

		public static void DrawIcon(Vector3 center, string name, bool allowScaling)
		{
		}
	}
}
