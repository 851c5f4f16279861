/*
 * Restores the crew equip screen. It reopens CrewDetailsPanel for the stored crew and its equip
 * item panel with the stored context, then clears Entered on four other subpanels. Cancel does the
 * same as Resume.
 */
using UnityEngine;

/// <summary>
/// A conflict context knows how to resume its conversation or encounter.
/// </summary>
public sealed class EquipConflictContext : ConflictContext
{
	private readonly EquipPanelContext _equipContext;

	public EquipConflictContext( EquipPanelContext equipContext )
	{
		_equipContext = equipContext;
	}
	
	public void Resume()
	{
		var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
		CrewDetailsPanel.Open( _equipContext.crew );
		panel.equipItemPanel.Open( _equipContext );
		
		panel.craftingPanel.Entered = false;
		panel.equipGetPanel.Entered = false;
		panel.selectCrewPanel.Entered = false;
		panel.applyExpTrainingsPanel.Entered = false;
	}
	
	public void OnCancel()
	{
		Resume();
	}
}
