/*
 * Drives a store tile for the Dabo wheel. Set wires the buttons and labels, then Populate fetches
 * the wheel data and, only once it arrives, subscribes UpdateTimer to the once-per-second
 * notification. UpdateTimer shows the refresh countdown; when that completes it unsubscribes and
 * calls Populate again, which refetches the wheel and resubscribes. OnDestroy drops the
 * subscription.
 */
using System;
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DaboStorePrefab : StoreContentPrefab
{
    //Shared fields
    private DaboWheel _dabo;
    public TextMeshProUGUI DaboTimerText;

    public RectTransform videoContainer;
    //Video Buy Button
    public BuyButton watchVideoBtn;


    public override void Set (StoreLayoutGrid incGrid, string parentLayoutName, int index = 0, Action reopen = null)
    {
        // The countdown stays hidden until the first UpdateTimer tick, because that tick needs the
        // fetched wheel data.
        if (DaboTimerText != null)
            DaboTimerText.enabled = false;

        // The video row is always hidden, although its button is still wired and labelled below.
        var showVideoButton = false;
        videoContainer.gameObject.SetActive(showVideoButton);

        watchVideoBtn.button.onClick.AddListener(OnWatchVideo);
        ImageRef videoIcon = new ImageRef("video_icon", "atlas_stt_icons_info");
        watchVideoBtn.SetManual(LanguageManager.Get("DaboSpin"), LanguageManager.Get("WarpWatchVideo"), videoIcon);

        _index = index;
        reOpenAction = reopen;
        _parentLayoutName = parentLayoutName;
        _grid = incGrid;

        SetImages();
        SetText();
        SetInfoText();

        if (_grid != null && _grid.primary_content != null)
            storeButtons[0].buyBtn.SetManual(_grid.primary_content.info);

        // The primary buy button only opens the wheel panel; it does no purchase itself.
        storeButtons[0].buyBtn.button.onClick.AddListener(OnOpenClick);
        Populate();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Notification.exists is checked first so teardown does not reach for an instance that is
        // already gone.
        if (Notification.exists)
            Notification.instance.EverySecond -= UpdateTimer;
    }

    //load Dabo Wheel
    private void Populate()
    {
        var character = Account.Instance.character;

        character.FindOrFetchDabo(dabo =>
        {
            _dabo = dabo;

            //have to wait for found dabo before starting the UpdateTimer
            Notification.instance.EverySecond += UpdateTimer;
        });
    }

    /// <summary>
    /// Only writes a log line; nothing else happens when the video button is clicked.
    /// </summary>
    private void OnWatchVideo()
    {
        //dabo wheel does not get activatede until the stored video is watched
        Debug.Log("Watch video first then spin the wheel");
    }
    
    private void OnOpenClick()
    {
        UIMgr.Instance.GotoPanel(typeof (DaboWheelPanel));
    }

    private void UpdateTimer()
    {
        if (DaboTimerText != null)
        {
            DaboTimerText.enabled = true;
            DaboTimerText.text = LanguageManager.Get("DaboRefreshTime",
                _dabo.secondsToReset.FormatSecondsFromNow());

            //when countup is over
            if (_dabo.secondsToReset.IsComplete)
            {
                // Removing the handler before Populate matters because Populate adds it again when
                // the new data arrives, so each refresh cycle keeps exactly one subscription.
                Notification.instance.EverySecond -= UpdateTimer;

                Populate();
            }
        }
    }
}
