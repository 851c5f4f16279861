// Stand-in for the Unity engine: Mesh, MeshFilter and CombineInstance; the geometry is kept, bounds are computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;

		public Mesh()
		{
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])m_UV2.Clone(); }
			set { m_UV2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get
			{
				var result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = m_Colors[i];
				}
				return result;
			}
			set
			{
				m_Colors = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < m_Colors.Length; i++)
				{
					m_Colors[i] = value[i];
				}
			}
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		/// <summary>
		/// Always 1 and the setter is ignored, so every submesh argument in this stub
		/// (SetTriangles, GetTriangles) addresses the one index list; Unity keeps a count and a
		/// list per submesh.
		/// </summary>
		public int subMeshCount
		{
			get { return 1; }
			set { }
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public bool isReadable
		{
			get { return true; }
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = new Bounds();
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			vertices = inVertices.ToArray();
		}

		public void SetNormals(List<Vector3> inNormals)
		{
			normals = inNormals.ToArray();
		}

		public void SetColors(List<Color> inColors)
		{
			colors = inColors.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			if (channel == 0)
			{
				uv = uvs.ToArray();
			}
			else if (channel == 1)
			{
				uv2 = uvs.ToArray();
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			this.triangles = triangles;
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			this.triangles = triangles.ToArray();
		}

		public int[] GetTriangles(int submesh)
		{
			return triangles;
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			var min = m_Vertices[0];
			var max = m_Vertices[0];
			foreach (var v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			var result = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i];
				int b = m_Triangles[i + 1];
				int c = m_Triangles[i + 2];
				var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				result[a] += n;
				result[b] += n;
				result[c] += n;
			}
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = result[i].normalized;
			}
			m_Normals = result;
		}

		/// <summary>
		/// Empty in this stub: tangents stay as last assigned, whereas Unity computes them from
		/// positions, normals and UVs.
		/// </summary>
		public void RecalculateTangents()
		{
		}

		[Obsolete]
		public void Optimize()
		{
		}

		public void MarkDynamic()
		{
		}

		public void UploadMeshData(bool markNoLongerReadable)
		{
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			CombineMeshes(combine, true, true);
		}

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
			CombineMeshes(combine, mergeSubMeshes, true);
		}

		/// <summary>
		/// Only positions, indices and the first UV set are merged; normals, tangents, colors and
		/// uv2 keep their previous values and mergeSubMeshes is ignored, while Unity combines all
		/// vertex data.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new List<Vector3>();
			var tris = new List<int>();
			var uvs = new List<Vector2>();
			foreach (var ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				int offset = verts.Count;
				foreach (var v in ci.mesh.m_Vertices)
				{
					verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
				}
				foreach (var t in ci.mesh.m_Triangles)
				{
					tris.Add(t + offset);
				}
				uvs.AddRange(ci.mesh.m_UV);
			}
			m_Vertices = verts.ToArray();
			m_Triangles = tris.ToArray();
			m_UV = uvs.ToArray();
			RecalculateBounds();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
				}
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}
}
