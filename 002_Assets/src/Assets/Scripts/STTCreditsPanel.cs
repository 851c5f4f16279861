/*
 * A popup panel on the inner popup layer whose close button, wired in Start, closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class STTCreditsPanel : UIPanel
{
    public Button closeBtn;

    override public UIMgr.LayerNames Layer {
        get { return UIMgr.LayerNames.PopupInner; }
    }

    void Start()
    {
        closeBtn.onClick.AddListener(delegate{Close();});
    }

    void Update()
    {
    }
}
