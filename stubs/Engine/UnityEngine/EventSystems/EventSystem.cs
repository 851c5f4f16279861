// Stand-in for Unity UI: UnityEngine.EventSystems.EventSystem (current is the last enabled one) and the event data.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> sSystems = new List<EventSystem>();

		[System.NonSerialized] GameObject m_CurrentSelected;

		static EventSystem()
		{
			EngineLoop.onReset += () => sSystems.Clear();
		}

		public static EventSystem current
		{
			get
			{
				for (int i = sSystems.Count - 1; i >= 0; i--)
				{
					if (sSystems[i] != null)
					{
						return sSystems[i];
					}
				}
				return null;
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selected == m_CurrentSelected)
			{
				return;
			}
			var previous = m_CurrentSelected;
			m_CurrentSelected = selected;
			// Only the previous object receives OnDeselect here, whereas Unity also sends OnSelect
			// to the ISelectHandler components on the new selection.
			if (previous != null)
			{
				foreach (var handler in previous.GetComponents<IDeselectHandler>())
				{
					handler.OnDeselect(pointer);
				}
			}
		}

		/// <summary>
		/// This is always false because no pointer is tracked, whereas Unity raycasts the current
		/// pointer position.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			sSystems.Add(this);
		}

		protected override void OnDisable()
		{
			sSystems.Remove(this);
			base.OnDisable();
		}
	}

	public class BaseEventData
	{
		readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
		public GameObject pointerDrag { get; set; }
	}
}
