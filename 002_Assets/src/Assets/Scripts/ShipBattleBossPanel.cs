/// <summary>
/// A UI panel that always opens on the full-screen layer.
/// </summary>
public class ShipBattleBossPanel : UIPanel
{
	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}
}
