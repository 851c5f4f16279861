/*
 * Runs a crafting view for the equipment item that one slot of a gather adventure demands, built
 * around an embedded CraftingPanel. Open stores the context, takes the first breadcrumb as the
 * target and enters the panel. OnEnter opens the crafting panel and swaps its craft button handler
 * for CraftItem, which crafts with the chosen crew and an optional boost item. A success chance
 * comes from the crew's skill and traits and the item, plus any event bonus, and two sliders show
 * it. After each craft the panel closes once the owned stack meets the slot's demand, and
 * otherwise refreshes the chance and recipe.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;

public class SpecialistCraftPanelContext : CraftPanelContext
{
	public GatherPanelContext gatherPanelContext;
	public GatherAdventure adventure;
	public int slotIndex;

	/// <summary>
	/// Resumes the gather context before reopening the specialist crafting view on top of it.
	/// </summary>
	public override void Resume()
	{
		gatherPanelContext.Resume();
		GatherQuestPanel.OpenSpecialistCrafting (this);
	}
}

public class SpecialistCraftingPanel : UIReactionRoot
{
	public Button closeBtn;
	public CraftingPanel craftingPanel;
	public SpecialistCraftingCrewSlot crewBuff;
	public AnimatedSlider chanceSlider;
	public AnimatedSlider chanceSliderNormal;
	public ItemSlotControl itemSlotControl;
	public TextMeshProUGUI chanceText;
	public ItemDisplay jackpotItem;
	public TextMeshProUGUI jackpotsOwnedText;
	public TextMeshProUGUI standardOwnedText;
	public TextMeshProUGUI bonusText;
	public TextMeshProUGUI bonusTraitText;
	public Color bonusTraitColor;
	public GameObject applyBoost;
	public TextMeshProUGUI craftSubPanelHeaderText;

	private SpecialistCraftPanelContext _context;
	private EquipmentArchetype _target;

	/// <summary>
	/// Starts at -1 so the first assignment of any real percentage always writes the label.
	/// </summary>
	private int _chance = -1;

	public event Action OnClose;

	public int PercentChance
	{
		set
		{
			if(_chance != value)
			{
				_chance = value;

				if(chanceText != null)
				{
					chanceText.text = string.Format("{0}%", _chance);
				}
			}
		}

		get
		{
			return _chance;
		}
	}

	private void Start()
	{
        craftingPanel.useSpecialCookies = true;
        craftingPanel.OnCraftRoot += () =>
        {
            // Compares the owned stack with the count demanded by this adventure slot: owning 5 of
            // 5 closes the panel, while 3 of 5 refreshes the chance and repopulates the crafting
            // panel.
            int currentStack = Account.Instance.character.GetItemCount(_target.id);
            if (currentStack >= _context.adventure.demands[_context.slotIndex].count)
            {
                OnCloseClick();
            }
            else
            {
                UpdateChanceSlider(true);
                craftingPanel.Populate(true);
            }
        };

		craftingPanel.OnClose += OnCloseClick;

		if (itemSlotControl != null)
		{
			itemSlotControl.OnItemChanged += OnItemChanged;

			if (crewBuff != null)
			{
				// Opening either selector closes the other, so at most one picker is open at a
				// time.
				crewBuff.OnSelectPanelOpened += () =>
					{
						itemSlotControl.selectItemPanel.OnCloseClick();
					};
				itemSlotControl.OnSelectPanelOpened += () =>
					{
						crewBuff.selectCrewPanel.OnCloseClick();
					};
			}
		}
	}

	public void Open(SpecialistCraftPanelContext context)
	{
		_context = context;

		// Context and target are stored before Entered is set, because OnEnter reads both.
		_target = context.breadcrumbs [0];
		Entered = true;
	}

	protected override void OnEnter()
	{
		base.OnEnter();

		craftingPanel.Open(_context);

		// Removing all listeners drops the crafting panel's own handler so a click only goes
		// through CraftItem.
		craftingPanel.craftBtn.button.onClick.RemoveAllListeners();
		craftingPanel.craftBtn.button.onClick.AddListener(CraftItem);

		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(OnCloseClick);
		}

		if (crewBuff != null)
		{
			crewBuff.Set(_target.recipe);
			crewBuff.OnCrewChanged += OnCrewChanged;
		}

		if (itemSlotControl != null)
		{
			itemSlotControl.SetSelectedItem(null);
		}

		if (jackpotItem != null)
		{
			jackpotItem.Set(_target.recipe.jackpot.reward[0], true, null);
		}

		UpdateChanceSlider(false);
		UpdateInventoryLabels ();

		Character c = Account.Instance.character;
		// Paired with the unsubscribe in OnExit, so the owned counts track inventory changes only
		// while the panel is entered.
		c.ItemCountChanged += UpdateInventoryLabels;

		bonusText.text = _context.gatherPanelContext.GameEvent.bonus_text;
		UpdateTraitText();

		if(applyBoost != null)
		{
			var content = _context.gatherPanelContext.GameEvent.content as GameEvent.GatherEventContent;
			if (content != null)
			{
				applyBoost.SetActive(content.supports_boosts);
			}
		}

		craftSubPanelHeaderText.text = LanguageManager.Get("BuildWithContext", _context.adventure.name);
	}

	private void UpdateTraitText()
	{
		// Without trait bonuses on the target's recipe the trait line is hidden.
		if (!this.craftingPanel.TargetArchetype.HasRecipeTraitBonuses())
		{
			bonusTraitText.gameObject.SetActive(false);
			return;
		}

		bonusTraitText.gameObject.SetActive(true);
		Crew buffCrew = null;
		if (crewBuff != null)
		{
			buffCrew = crewBuff.crewCard.crew;
		}

		//go through trait bonuses
		var service = ConfigFromServer.Instance;
		string traitList = string.Empty;
		var recipe = this.craftingPanel.TargetArchetype.recipe;
		string[] traitNames = new string[recipe.jackpot.trait_bonuses.Count];
		recipe.jackpot.trait_bonuses.Keys.CopyTo(traitNames, 0);
		for (int i = 0; i < traitNames.Length; i++)
		{
			//get name
			string displayName = service.NameForTrait(traitNames[i]);
			//set color based on if crew has that bonus or not
			if (buffCrew != null && buffCrew.HasTrait(traitNames[i]))
			{
				// Traits the selected crew has are wrapped in a TextMeshPro colour tag written as
				// RGBA hex, so a colour of (255, 128, 0, 255) gives "<#FF8000FF>Name</color>".
				Color32 hexColor = (Color32)bonusTraitColor;
				displayName = string.Format("<#{0}{1}{2}{3}>{4}</color>", hexColor.r.ToString("X2"), hexColor.g.ToString("X2"), hexColor.b.ToString("X2"), hexColor.a.ToString("X2"), displayName);
			}

			traitList += displayName;
			if (i < traitNames.Length - 1)
			{
				traitList += ", ";
			}
		}
		bonusTraitText.text = LanguageManager.Get("GalaxyEvent_BonusTraitColon") + traitList;
	}

	private void UpdateInventoryLabels()
	{
		Character c = Account.Instance.character;

		jackpotsOwnedText.text = LanguageManager.Get("OwnedAmount", c.GetItemCount(_target.recipe.jackpot.reward[0].id));

		int standardCount = c.GetItemCount(_target.id);
		// Shown as owned over demanded, for example "3/5".
		string standardCurrent = string.Format("{0}/{1}", standardCount, _context.adventure.demands[_context.slotIndex].count);
		standardOwnedText.text = LanguageManager.Get("OwnedAmount", standardCurrent);
	}

	private void OnCrewChanged(Crew crew)
	{
		UpdateChanceSlider();
		UpdateTraitText();

		if (itemSlotControl != null)
		{
			Item item = itemSlotControl.GetSelectedItem();
			if (item != null && item.GetCraftingBonus(crewBuff.crewCard.crew, crewBuff.GetSkills()) > 0)
			{
				DisplayPercentChanceBonus();
			}
		}
	}

	private float CalculateSuccessChance()
	{
		float score = 0.0f;
		Item selectedItem = null;
		if (itemSlotControl != null && crewBuff != null)
		{
			selectedItem = itemSlotControl.GetSelectedItem();
		}
			
		// Reads the skill value before the null check above would matter, so crewBuff must be
		// assigned.
		float challengeScore = crewBuff.SkillValue();

		if (challengeScore > 0.0f)
		{
			// The skill is divided by the configured challenge rating and fed through the
			// configured curve, then capped at the maximum chance. For example, skill 50 against a
			// rating of 100 evaluates the curve at 0.5.
			float ratingRatio = challengeScore / ConfigFromServer.Instance.craftConfig.specialistChallengeRating;
			score = ConfigFromServer.Instance.craftConfig.specialistChanceFormula.Evaluate(ratingRatio);
			score = Mathf.Min(score, ConfigFromServer.Instance.craftConfig.specialistMaximumSuccessChance);
		}

        // Trait bonuses and the boost item's bonus are added only when the recipe has trait
        // bonuses and a crew is chosen.
        if (this.craftingPanel.TargetArchetype.HasRecipeTraitBonuses())
        {
            Crew buffCrew = crewBuff.crewCard.crew;
            if (buffCrew != null)
            {
                //add bonuses for traits that buffer has
                foreach (var trait in this.craftingPanel.TargetArchetype.recipe.jackpot.trait_bonuses)
                {
                    if (buffCrew.HasTrait(trait.Key))
                    {
                        score += trait.Value;
                    }
                }

                if (selectedItem != null)
                {
                    score += selectedItem.GetCraftingBonus(buffCrew, crewBuff.GetSkills());
                }
            }
        }

        // The sum is clamped to the range 0 to 1, so large bonuses cannot go past 100%.
        return Mathf.Clamp01(score);
	}

	private void CraftItem()
	{
		// An id of 0 is passed when no boost item is chosen.
		long itemId = 0;
		if (itemSlotControl != null)
		{
			Item selItem = itemSlotControl.GetSelectedItem();
			if (selItem != null)
			{
				itemId = selItem.id;
			}
		}

		craftingPanel.CraftItemWithBuff(crewBuff.crewCard.crew, itemId);
	}

	protected override void OnExit()
	{
		Character c = Account.Instance.character;
		c.ItemCountChanged -= UpdateInventoryLabels;

		if (closeBtn != null)
		{
			closeBtn.onClick.RemoveAllListeners();
		}

		craftingPanel.Entered = false;

		base.OnExit();
	}

	public void OnEscapePressed()
	{
		// Escape closes the crew picker first, then the item picker, and only then steps back one
		// level in the recipe tree.
		if (crewBuff.selectCrewPanel.Entered)
		{
			crewBuff.selectCrewPanel.Entered = false;
		}
		else if (itemSlotControl != null && itemSlotControl.selectItemPanel.Entered)
		{
			itemSlotControl.selectItemPanel.OnCloseClick();
		}
		else
		{
			craftingPanel.GoBackRecipeTree(1, false);
		}
	}

	/// <summary>
	/// Returns the current gather event's craft bonus, or 0 when there is no event or its content
	/// is not gather content.
	/// </summary>
	private float GetEventCraftBonus()
	{
		GameEvent evt = Account.Instance.character.GetCurrentEvent();
		if (evt != null)
		{
			var content = evt.content as GameEvent.GatherEventContent;
			if (content != null)
			{
				return content.craft_bonus;
			}
		}

		return 0f;
	}

	private void UpdateChanceSlider(bool animate = true)
	{
		float chance = CalculateSuccessChance();
		// The main slider shows the chance with the event bonus and the normal slider shows it
		// without. A chance of 0.42 with a 0.1 bonus gives 0.52; with a 0.7 bonus the sum clamps
		// to 1.
		float chanceIncludingEventBonus = Mathf.Clamp01(chance + GetEventCraftBonus());

		if (animate)
		{
			chanceSlider.AnimateToValue(chanceIncludingEventBonus);
			chanceSliderNormal.AnimateToValue(chance);

			// Tweens the integer percentage over 0.75 seconds through the PercentChance setter,
			// which rewrites the label on each change.
			DOTween.To(() => PercentChance, (int newChance) => {
				PercentChance = newChance;
			}, (int)(chanceIncludingEventBonus * 100), 0.75f);
		}
		else
		{
			chanceSlider.SetValue(chanceIncludingEventBonus);
			chanceSliderNormal.SetValue(chance);

			// The cast truncates, so 0.529 shows as 52%.
			PercentChance = (int)(chanceIncludingEventBonus * 100);
		}
	}

	public void OnCloseClick()
	{
		if (OnClose != null)
		{
			OnClose();
		}
	}

	private void OnItemChanged(Item item)
	{
		// Recomputes the chance whenever a boost item is picked or cleared.
		UpdateChanceSlider();

		if (item != null && item.GetCraftingBonus(crewBuff.crewCard.crew, crewBuff.GetSkills()) > 0)
		{
			DisplayPercentChanceBonus();
		}
	}

	private void DisplayPercentChanceBonus()
	{
	}
}
