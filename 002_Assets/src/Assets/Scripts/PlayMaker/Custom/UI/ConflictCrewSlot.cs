/*
 * Shows one crew member assigned to a conflict quest and lets the player pick or remove one. Init
 * stores the quest, fetches expedition content if the quest's mission is an expedition, then calls
 * SetCrew. A slot click opens the selection panel, which calls SetCrew with the pick. The unequip
 * button calls SetCrew with null.
 */
using DG.Tweening;
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConflictCrewSlot : MonoBehaviour
{
	public delegate void CrewHandler(Crew crew);

	public Button btn;

	public CrewCard crewCard;

	public Button unequipBtn;

	public CanvasGroup unequipGroup;

	public CanvasGroup addCrewGroup;

	public TextMeshProUGUI minLevelText;

	public SelectCrewPanel selectCrewPanel;

	public Image slotImage;

	public CanvasGroup eventBonusEffectGroup;

	public ParticleSystem bonusParticle;

	public TextMeshProUGUI bonusText;

	public CanvasGroup bonusTextGroup;

	public CanvasGroup debuffGroup;

	public ExpeditionCrewCardDecorator expeditionDecorator;

	private Conflict.ConflictQuest _quest;

	private GameEvent.ExpeditionContent _expedition;

	public ConflictCrewSlot.CrewHandler OnCrewChanged;

	private void Start()
	{
		this.btn.onClick.AddListener(new UnityAction(this.OnSlotClick));
		this.unequipBtn.onClick.AddListener(new UnityAction(this.OnUnequipClick));
	}

	public void Init(Conflict.ConflictQuest quest, Crew crew)
	{
		this._quest = quest;
		// Cleared first so a reused slot keeps no expedition content from a previous quest.
		this._expedition = null;
		if (this._quest != null)
		{
			Mission mission = this._quest.FindMission();
			if (mission != null && mission.IsExpedition)
			{
				this._expedition = mission.FindEventContentStrict<GameEvent.ExpeditionContent>();
			}
		}
		this.SetCrew(crew);
		this.expeditionDecorator.Init(this._expedition, this.crewCard);
	}

	public void SetCrew(Crew crew)
	{
		if (this.addCrewGroup != null)
		{
			this.addCrewGroup.alpha = ((crew == null) ? 1f : 0f);
			if (this.addCrewGroup.alpha == 1f)
			{
				this.crewCard.tiredBG.gameObject.SetActive(false);
			}
		}
		if (this.crewCard != null)
		{
			if (this._quest != null && this._quest.traits_used != null)
			{
				this.crewCard.HighlightTraits(this._quest.traits_used);
			}
			this.crewCard.crew = crew;
		}
		if (this.unequipGroup != null)
		{
			this.unequipGroup.SetVisible(crew != null);
		}
		// Bonus and debuff overlays are cleared only inside this branch, so they keep their state
		// when nothing subscribes to OnCrewChanged.
		if (this.OnCrewChanged != null)
		{
			this.OnCrewChanged(crew);
			this.HideBonus();
			this.debuffGroup.SetVisible(false);
		}
		this.selectCrewPanel.Entered = false;
		if (crew == null)
		{
			this.slotImage.color = UIConfig.UIColor.BlueHighlight;
		}
		// Runs after the clear above, so a special crew gets the bonus shown again.
		if (this._expedition != null && this._expedition.IsSpecial(crew))
		{
			this.ShowBonus();
		}
	}

	/// <summary>
	/// Picker values are the crew's skill times the quest's crew modifier, e.g. 40 × 1.5 gives 60;
	/// _quest must be set.
	/// </summary>
	private float EvaluateSkill(Crew crew, Skill skill)
	{
		return crew.GetSkillValue(skill, true) * this._quest.GetCrewSkillModifier(crew);
	}

	public void OnSlotClick()
	{
		SelectCrewPanel.Builder builder = SelectCrewPanel.Build(this.selectCrewPanel).CurrentCrew(this.crewCard.crew).OnSelected(new Action<Crew>(this.SetCrew)).ShowActiveStatus(true).ShowCloseButton().CrewSorter(new SelectCrewPanel.CrewSorter(Crew.CompareByRarity)).CardDecorator(new Action<CrewCard>(this.ExpeditionDecorator)).CrewSkillEvaluator(new SelectCrewPanel.CrewSkillEvaluator(this.EvaluateSkill));
		if (this._quest != null && this._quest.crew_requirements != null)
		{
			builder.CrewFilter(new SelectCrewPanel.CrewFilter(this._quest.crew_requirements.MeetsRequirements));
		}
		builder.Show();
	}

	/// <summary>
	/// Runs for each picker card so expedition specials are marked there too; cards without the
	/// decorator component are skipped.
	/// </summary>
	private void ExpeditionDecorator(CrewCard card)
	{
		ExpeditionCrewCardDecorator component = card.GetComponent<ExpeditionCrewCardDecorator>();
		if (component != null)
		{
			component.Init(this._expedition, card);
		}
	}

	public void OnUnequipClick()
	{
		this.SetCrew(null);
		this.slotImage.color = UIConfig.UIColor.BlueHighlight;
	}

	private void HideBonus()
	{
		this.eventBonusEffectGroup.alpha = 0f;
		this.bonusParticle.Stop();
	}

	/// <summary>
	/// If the particle is already playing, this hides the bonus instead, so repeated calls toggle
	/// it; the text fade only runs when starting.
	/// </summary>
	public void ShowBonus()
	{
		this.eventBonusEffectGroup.alpha = 1f;
		if (!this.bonusParticle.isPlaying)
		{
			this.bonusParticle.Play();
			this.bonusTextGroup.DOFade(1f, 0.2f);
		}
		else
		{
			this.HideBonus();
		}
	}
}
