/*
 * Full-screen panel that holds references to close and continue buttons and one reward display.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiRewardsPanel : UIPanel
{
    public Button closeBtn;
    public Button continueBtn;
    public ItemDisplay oneRewardItem;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }
}
