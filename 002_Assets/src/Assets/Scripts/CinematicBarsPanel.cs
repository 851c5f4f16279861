/// <summary>
/// A panel on the HUD layer that holds a fast forward button.
/// </summary>
public class CinematicBarsPanel : UIPanel
{
	public FastForwardButton fastForward;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.HudPanel; }
	}
}
