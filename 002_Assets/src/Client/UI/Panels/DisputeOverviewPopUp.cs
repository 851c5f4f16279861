/*
 * Shows one dispute's crew portrait and description in a popup. Open stores the dispute on the
 * existing panel before opening it, because OnEnter reads that stored dispute. OnExit clears the
 * portrait, the text and the stored dispute.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DisputeOverviewPopUp : UIPanel
{
    public Button btnClose;

    public TextMeshProUGUI descriptionTxt;

    public WebSprite crewPortrait;

    private Dispute _dispute;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Popup; }
    }

    public static void Open(Dispute dispute)
    {
        var popUp = UIMgr.Instance.FindPanel<DisputeOverviewPopUp>();
        // A null dispute fails later in OnEnter when it reads `intro.portrait`.
        popUp._dispute = dispute;
        popUp.Open();
    }

    private void Start()
    {
        btnClose.onClick.AddListener(Close);
        descriptionTxt.text = String.Empty;
    }

    protected override void OnEnter()
    {
        crewPortrait.ImageRef = _dispute.intro.portrait;
        descriptionTxt.text = _dispute.description;
    }

    protected override void OnExit()
    {
        crewPortrait.ImageRef = null;
        descriptionTxt.text = String.Empty;
        _dispute = null;
    }
}
