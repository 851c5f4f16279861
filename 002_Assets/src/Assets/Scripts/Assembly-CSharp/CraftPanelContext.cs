/*
 * Quest context for the crafting panel that carries a breadcrumb trail of archetypes, and
 * cancelling it resumes the context.
 */
using UnityEngine;

public abstract class CraftPanelContext : QuestContext
{
	public EquipmentArchetype[] breadcrumbs;


	public abstract void Resume();

	public void OnCancel()
	{
		Resume();
	}
}
