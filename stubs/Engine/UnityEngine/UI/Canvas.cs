// Stand-in for Unity's UI module: UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RenderMode; they keep their values.

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace
	}

	public sealed class Canvas : Behaviour
	{
		[SerializeField] RenderMode m_RenderMode;
		// Not [SerializeField]: a screen-space canvas has no camera, so no placeholder camera is made for it.
		Camera m_Camera;
		[SerializeField] int m_SortingOrder;

		public RenderMode renderMode
		{
			get { return m_RenderMode; }
			set { m_RenderMode = value; }
		}

		public Camera worldCamera
		{
			get { return m_Camera; }
			set { m_Camera = value; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		/// <summary>
		/// Empty in this stub, whereas Unity brings layout and geometry up to date on every canvas
		/// before returning.
		/// </summary>
		public static void ForceUpdateCanvases()
		{
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public bool blocksRaycasts
		{
			get { return m_BlocksRaycasts; }
			set { m_BlocksRaycasts = value; }
		}

		public bool ignoreParentGroups
		{
			get { return m_IgnoreParentGroups; }
			set { m_IgnoreParentGroups = value; }
		}
	}

	public sealed class CanvasRenderer : Component
	{
		[SerializeField] float m_Alpha = 1f;

		public void SetAlpha(float alpha)
		{
			m_Alpha = alpha;
		}

		public float GetAlpha()
		{
			return m_Alpha;
		}
	}
}
