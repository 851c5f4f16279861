// Stand-in for Unity UI: UnityEngine.UI.InputField; text fires onValueChanged and shows in its text component,
// ending the edit fires onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler, IDeselectHandler
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = "";
		Text m_TextComponent;
		[NonSerialized] bool m_Focused;

		public Graphic placeholder
		{
			get { return m_Placeholder; }
			set { m_Placeholder = value; }
		}

		public Text textComponent
		{
			get { return m_TextComponent; }
			set
			{
				m_TextComponent = value;
				UpdatePlaceholder();
			}
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public string text
		{
			get { return m_Text; }
			// Unlike Unity, applies no character limit or content-type check to the new text.
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (m_Text == value)
				{
					return;
				}
				m_Text = value;
				m_OnValueChanged.Invoke(m_Text);
				UpdatePlaceholder();
			}
		}

		void UpdatePlaceholder()
		{
			if (m_Placeholder != null)
			{
				m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			}
			if (m_TextComponent != null)
			{
				m_TextComponent.text = m_Text;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdatePlaceholder();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		/// <summary>
		/// Focuses at once in this stub, whereas Unity also needs a text component with a font and
		/// activates only on its next update.
		/// </summary>
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
			m_Focused = true;
		}

		public void DeactivateInputField()
		{
			if (!m_Focused)
			{
				return;
			}
			m_Focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				ActivateInputField();
			}
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
		}
	}
}
