/*
 * Declares a UI panel on the hideable HUD layer that opens itself in Start and requires a
 * CanvasGroup.
 */
using UnityEngine;
using TalreRia.Logic.Maps;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class HUDHideable : UIPanel
{
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.HudHideable; }
    }

    void Start()
    {
        Open();
    }


}
