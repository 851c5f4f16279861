/*
 * Declares a UI panel that the UI manager places on the HUD panel layer.
 */
using UnityEngine;

public class TopMenuPanel : UIPanel
{
	#region Properties
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.HudPanel; } }
	#endregion
}
