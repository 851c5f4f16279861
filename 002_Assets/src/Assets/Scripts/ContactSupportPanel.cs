/// <summary>
/// Panel with no behaviour of its own, shown on the inner popup layer.
/// </summary>
public class ContactSupportPanel : UIPanel
{
	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.PopupInner; }
	}
}
