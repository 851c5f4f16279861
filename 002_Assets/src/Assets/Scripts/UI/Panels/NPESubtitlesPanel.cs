/*
 * Panel on the regular panel layer that holds one text field for narrative subtitles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NPESubtitlesPanel : UIPanel
{
    public TextMeshProUGUI narrativeText;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Panel; }
    }
}
