// Stand-in for Unity UI: UnityEngine.UI.Selectable (interactable, respecting the CanvasGroups above it) and ColorBlock.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public Image image
		{
			get { return m_TargetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				// Unity's setter also refreshes the color transition here; this one only clears
				// the selection.
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// As the editor does when the component is added: the target graphic is the object's own graphic.
			if (m_TargetGraphic == null)
			{
				m_TargetGraphic = GetComponent<Graphic>();
			}
			if (m_TargetGraphic == null)
			{
				m_TargetGraphic = GetComponent<Image>();
			}
		}

		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			// Walks the parents on each call; Unity caches this and refreshes it when a
			// CanvasGroup changes.
			for (var t = transform; t != null; t = t.parent)
			{
				bool ignoreParents = false;
				foreach (var group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled)
					{
						continue;
					}
					if (!group.interactable)
					{
						return false;
					}
					ignoreParents |= group.ignoreParentGroups;
				}
				if (ignoreParents)
				{
					break;
				}
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		/// <summary>
		/// Picks the nearest active, interactable Selectable lower in world y; Unity's follows the
		/// navigation setting and scores by direction too.
		/// </summary>
		public Selectable FindSelectableOnDown()
		{
			var position = transform.position;
			Selectable best = null;
			float bestDistance = float.MaxValue;
			foreach (var s in FindObjectsOfType<Selectable>())
			{
				if (s == this || !s.IsActive() || !s.IsInteractable())
				{
					continue;
				}
				var delta = s.transform.position - position;
				if (delta.y >= 0f)
				{
					continue;
				}
				float distance = delta.sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = s;
				}
			}
			return best;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
		}
	}

	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_HighlightedColor;
		[SerializeField] Color m_PressedColor;
		[SerializeField] Color m_SelectedColor;
		[SerializeField] Color m_DisabledColor;
		[SerializeField] float m_ColorMultiplier;
		[SerializeField] float m_FadeDuration;

		public Color normalColor
		{
			get { return m_NormalColor; }
			set { m_NormalColor = value; }
		}

		public Color highlightedColor
		{
			get { return m_HighlightedColor; }
			set { m_HighlightedColor = value; }
		}

		public Color pressedColor
		{
			get { return m_PressedColor; }
			set { m_PressedColor = value; }
		}

		public Color selectedColor
		{
			get { return m_SelectedColor; }
			set { m_SelectedColor = value; }
		}

		public Color disabledColor
		{
			get { return m_DisabledColor; }
			set { m_DisabledColor = value; }
		}

		public float colorMultiplier
		{
			get { return m_ColorMultiplier; }
			set { m_ColorMultiplier = value; }
		}

		public float fadeDuration
		{
			get { return m_FadeDuration; }
			set { m_FadeDuration = value; }
		}

		public static ColorBlock defaultColorBlock
		{
			get
			{
				// selectedColor stays all zero here; Unity's default block sets it to (245, 245,
				// 245, 255).
				var c = new ColorBlock();
				c.m_NormalColor = new Color32(255, 255, 255, 255);
				c.m_HighlightedColor = new Color32(245, 245, 245, 255);
				c.m_PressedColor = new Color32(200, 200, 200, 255);
				c.m_DisabledColor = new Color32(200, 200, 200, 128);
				c.m_ColorMultiplier = 1f;
				c.m_FadeDuration = 0.1f;
				return c;
			}
		}
	}
}
