/*
 * Declares an accordion container that requires a toggle group, a vertical layout and a size
 * fitter, and stores a serialized transition mode (Instant by default) and a duration (0.3 seconds
 * by default). Each element is a Toggle that requires a RectTransform and a LayoutElement.
 */
using UnityEngine.UI;
using UnityEngine;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(ToggleGroup))]
	[RequireComponent(typeof(VerticalLayoutGroup))]
	[RequireComponent(typeof(ContentSizeFitter))]
	public class UIAccordion : MonoBehaviour
	{
		public enum Transition
		{
			Instant,
			Tween,
		}

		[SerializeField]
		private Transition m_Transition = Transition.Instant;
		[SerializeField]
		private float m_TransitionDuration = 0.3f;

		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(LayoutElement))]
	public class UIAccordionElement : Toggle
	{
	}
}
