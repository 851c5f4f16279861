// Stand-in for Unity UI: UnityEngine.UI.Toggle (isOn fires onValueChanged on a change) and ToggleGroup (one toggle on).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		// Not [SerializeField], so that no placeholder makes a group of its own for each toggle.
		ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value); }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Unity's Toggle does no such lookup on enable; here a toggle with no group on an
			// m_AutoAdd object takes a placeholder group.
			if (m_Group == null && gameObject.m_AutoAdd)
			{
				m_Group = PlaceholderGroup();
			}
			SetToggleGroup(m_Group, false);
		}

		// A placeholder toggle joins the one placeholder group on its parent or beside it, as the prefab would have it.
		ToggleGroup PlaceholderGroup()
		{
			var parent = transform.parent;
			if (parent == null)
			{
				return null;
			}
			var found = (ToggleGroup)parent.gameObject.FindComponent(typeof(ToggleGroup));
			if (found != null)
			{
				return found;
			}
			foreach (Transform sibling in parent)
			{
				var group = sibling.gameObject.m_AutoAdd ? (ToggleGroup)sibling.gameObject.FindComponent(typeof(ToggleGroup)) : null;
				if (group != null)
				{
					if (found != null)
					{
						return null;
					}
					found = group;
				}
			}
			return found;
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			if (setMemberValue)
			{
				m_Group = newGroup;
			}
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (m_IsOn)
				{
					newGroup.NotifyToggleOn(this);
				}
			}
		}

		/// <summary>
		/// Shows or hides no checkmark graphic, unlike Unity's Toggle, which fades its graphic on
		/// each change.
		/// </summary>
		void Set(bool value)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}
			onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
			{
				return;
			}
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		[NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		/// <summary>
		/// Accepts any toggle, unlike Unity, which throws ArgumentException when the toggle is not
		/// registered in this group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in m_Toggles.ToArray())
			{
				if (t != toggle)
				{
					t.isOn = false;
				}
			}
		}

		public void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
			{
				m_Toggles.Add(toggle);
			}
		}

		public bool AnyTogglesOn()
		{
			return m_Toggles.Find(t => t.isOn) != null;
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			return m_Toggles.FindAll(t => t.isOn);
		}

		public void SetAllTogglesOff()
		{
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (var t in m_Toggles.ToArray())
			{
				t.isOn = false;
			}
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}
}
