/*
 * A UI slot that holds one crew member in a CrewCard. Clicking the slot opens the crew selection
 * panel, choosing a crew calls SetCrew and closes the panel, and the unequip button empties the
 * slot. SetCrew updates the empty-slot and unequip visuals and raises OnCrewChanged, while Set
 * lists the skills it is given. Subclasses can change the panel through SelectCrewBuilder and show
 * a bonus multiplier through ShowBonus and HideBonus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TelveVia.ItemUtils
{
	public class CrewSlot : MonoBehaviour
	{
		public Button btn;
		public Button unequipBtn;
		public CrewCard crewCard;
		public SelectCrewPanel selectCrewPanel;
		public CanvasGroup addCrewGroup;
		public TextMeshProUGUI skillsText;
		public SkillDisplay[] skillDisplays = new SkillDisplay[0];
		public CanvasGroup bonusGroup;
		public TextMeshProUGUI bonusText;
		public ParticleSystem bonusParticle;

		public event Action<Crew> OnCrewChanged;
		public event Action OnSelectPanelOpened;

		/// <summary>
		/// Guards Listen, so the button listeners are added once whether Awake or SetCrew runs
		/// first.
		/// </summary>
		private bool _listening;

		protected virtual void Awake()
		{
			Listen();
		}

		// each array is one way to fill the slot: its skills count together
		public void Set(List<string[]> skills)
		{
			var shown = new List<Skill>();
			var text = new StringBuilder();
			// Example: [[A, B], [C]] gives the text "A + B / C" in localized names and shows
			// displays for A, B and C. A skill repeated across arrays gets one display only.
			for (int i = 0; skills != null && i < skills.Count; i++)
			{
				if (text.Length > 0)
				{
					text.Append(" / ");
				}
				for (int j = 0; j < skills[i].Length; j++)
				{
					// Each string must name a Skill member exactly; Enum.Parse throws on any other
					// string, and on null.
					Skill skill = (Skill)Enum.Parse(typeof(Skill), skills[i][j]);
					if (j > 0)
					{
						text.Append(" + ");
					}
					text.Append(SkillUtil.ToLocalizedName(skill));
					if (!shown.Contains(skill))
					{
						shown.Add(skill);
					}
				}
			}
			if (skillsText != null)
			{
				skillsText.text = text.ToString();
			}
			for (int i = 0; i < skillDisplays.Length; i++)
			{
				if (skillDisplays[i] == null)
				{
					continue;
				}
				// Displays past the number of distinct skills are hidden, and skills beyond the
				// number of displays are not shown.
				skillDisplays[i].gameObject.SetActive(i < shown.Count);
				if (i < shown.Count)
				{
					skillDisplays[i].Set(shown[i]);
				}
			}
		}

		// a crew that was only pending in this slot is free again once it leaves it
		public virtual void SetCrew(Crew crew)
		{
			// Calling Listen here covers calls made before Awake has run.
			Listen();
			Crew previous = crewCard.crew;
			// Only a previous crew in a pending status is set back to Idle; a crew in any other
			// status keeps it. crewCard must be assigned.
			if (previous != null && previous != crew && IsPending(previous))
			{
				previous.activeLocation.status = CrewActiveStatus.Idle;
			}

			crewCard.crew = crew;
			if (addCrewGroup != null)
			{
				addCrewGroup.SetVisible(crew == null);
			}
			if (unequipBtn != null)
			{
				unequipBtn.gameObject.SetActive(crew != null);
			}

			if (OnCrewChanged != null)
			{
				OnCrewChanged(crew);
			}
		}

		protected virtual SelectCrewPanel.Builder SelectCrewBuilder()
		{
			return SelectCrewPanel.Build(selectCrewPanel)
				.CurrentCrew(crewCard.crew)
				.CurrentCrewIsSelected()
				.OnSelected(OnCrewSelected)
				.ShowActiveStatus()
				.ShowCloseButton();
		}

		protected void ShowBonus(float bonus)
		{
			if (bonusText != null)
			{
				// Example: 1.5 shows x1.5 and 2 shows x2. The format keeps at most two decimals
				// and uses the current culture's decimal separator.
				bonusText.text = "x" + bonus.ToString("0.##");
			}
			if (bonusGroup != null)
			{
				bonusGroup.SetVisible(true);
			}
			// Started only when not already playing, so repeated calls do not restart the
			// particle.
			if (bonusParticle != null && !bonusParticle.isPlaying)
			{
				bonusParticle.Play();
			}
		}

		protected void HideBonus()
		{
			if (bonusGroup != null)
			{
				bonusGroup.SetVisible(false);
			}
			if (bonusParticle != null)
			{
				bonusParticle.Stop();
			}
		}

		public void OnSlotClick()
		{
			SelectCrewBuilder().Show();
			if (OnSelectPanelOpened != null)
			{
				OnSelectPanelOpened();
			}
		}

		public void OnUnequipClick()
		{
			SetCrew(null);
		}

		private void OnCrewSelected(Crew crew)
		{
			SetCrew(crew);
			// SetCrew runs before the panel closes, so OnCrewChanged listeners see the new crew
			// first.
			selectCrewPanel.OnCloseClick();
		}

		private static bool IsPending(Crew crew)
		{
			return crew.activeLocation.status == CrewActiveStatus.PendingOnShuttle || crew.activeLocation.status == CrewActiveStatus.PendingOnVoyage;
		}

		private void Listen()
		{
			if (_listening)
			{
				return;
			}
			_listening = true;
			if (btn != null)
			{
				btn.onClick.AddListener(OnSlotClick);
			}
			if (unequipBtn != null)
			{
				unequipBtn.onClick.AddListener(OnUnequipClick);
			}
		}
	}
}
