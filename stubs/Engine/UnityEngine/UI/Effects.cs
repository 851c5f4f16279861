// Stand-in for Unity UI: Mask, Shadow, Outline, IMeshModifier and VertexHelper; they keep their values and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Mask : UIBehaviour
	{
	}

	public interface IMeshModifier
	{
		void ModifyMesh(VertexHelper verts);
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		public Color effectColor
		{
			get { return m_EffectColor; }
			set { m_EffectColor = value; }
		}

		/// <summary>
		/// Adds no vertices in this stub, whereas Unity's Shadow appends an offset, tinted copy of
		/// the mesh and its Outline appends four.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh)
		{
		}
	}

	public class Outline : Shadow
	{
	}

	public class VertexHelper
	{
		readonly List<UIVertex> m_Vertices = new List<UIVertex>();

		public int currentVertCount
		{
			get { return m_Vertices.Count; }
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_Vertices[i];
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
			m_Vertices[i] = vertex;
		}
	}
}
