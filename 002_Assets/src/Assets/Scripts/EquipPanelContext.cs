/// <summary>
/// Keeps a crew and an equipment slot index for equipping. The constructor copies the archetype at
/// that index of crew.equipment only when the crew, the array and the index are all valid;
/// otherwise equippedArchetype stays 0. Resume, which OnCancel also uses, opens CrewDetailsPanel,
/// clears four subpanels' Entered flags and opens its equip panel with this context.
/// </summary>
public class EquipPanelContext : QuestContext
{
	public Crew crew;
	public int index;
	public int equippedArchetype;

	public EquipPanelContext(Crew crew, int index)
	{
		this.crew = crew;
		this.index = index;
		if (crew != null && crew.equipment != null && index >= 0 && index < crew.equipment.Length)
		{
			equippedArchetype = crew.equipment[index];
		}
	}

	public EquipmentSlot slot
	{
		get { return crew.equipmentSlots[index]; }
	}

	public CraftPanelContext CreateCraftPanelContext(EquipmentArchetype archetype)
	{
		return new CrewQuartersCraftPanelContext
		{
			equipPanelContext = this,
			breadcrumbs = new EquipmentArchetype[] { archetype }
		};
	}

	public void Resume()
	{
		CrewDetailsPanel.Open(crew);
		UIMgr.Instance.EnsurePanel<CrewDetailsPanel>(panel =>
		{
			panel.craftingPanel.Entered = false;
			panel.itemGetPanel.Entered = false;
			panel.selectCrewPanel.Entered = false;
			panel.applyExpTrainingsPanel.Entered = false;
			panel.equipItemPanel.Open(this);
		});
	}

	public void OnCancel()
	{
		Resume();
	}
}
