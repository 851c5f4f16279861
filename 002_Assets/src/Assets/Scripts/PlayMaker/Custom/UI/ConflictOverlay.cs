/*
 * A UI panel that always sits on the popup layer.
 */
using UnityEngine;

public class ConflictOverlay : UIPanel
{
	public override UIMgr.LayerNames Layer
	{
		get
		{
			return UIMgr.LayerNames.Popup;
		}
	}
}
