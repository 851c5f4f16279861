// Stand-in for Unity UI: UnityEngine.UI.Graphic and MaskableGraphic; nothing is drawn, color and material keep their values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public virtual Texture mainTexture
		{
			get { return Texture2D.whiteTexture; }
		}

		public RectTransform rectTransform
		{
			get { return (RectTransform)transform; }
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				var renderer = GetComponent<CanvasRenderer>();
				return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		/// <summary>
		/// Sets the alpha at once and ignores duration and ignoreTimeScale, whereas Unity tweens
		/// the renderer's alpha over the duration.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer.SetAlpha(alpha);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
