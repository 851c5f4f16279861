// Stand-in for Unity UI: UnityEngine.UI.Image and RawImage; the sprite and fill amount keep their values.
using System;

namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[NonSerialized] Sprite m_OverrideSprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			// Only stores the sprite here; Unity's Image also marks itself dirty for layout and
			// redraw.
			set { m_Sprite = value; }
		}

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public override Texture mainTexture
		{
			get
			{
				var s = overrideSprite;
				if (s != null && s.texture != null)
				{
					return s.texture;
				}
				if (material != null && material.mainTexture != null)
				{
					return material.mainTexture;
				}
				return base.mainTexture;
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
	}
}
