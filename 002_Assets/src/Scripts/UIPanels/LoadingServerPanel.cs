/*
 * Shows a loading indicator while the UI is locked, driven by UIMgr.OnUILockedChanged while this
 * object is enabled. A lock opens the panel after 0.25 seconds, and an unlock cancels any pending
 * open and closes it, so locks shorter than the delay never show it.
 */
using UnityEngine;
using System.Collections;

public class LoadingServerPanel : UIPanel
{
    public LoadingServerPrefab loadingServerItem;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Confirmations; }
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        loadingServerItem.Play(true);
    }

    protected override void OnExit()
    {
        loadingServerItem.Stop();
        base.OnExit();
    }

    private void OnEnable()
    {
        UIMgr.Instance.OnUILockedChanged += OnUILocked;
    }

    private void OnDisable()
    {
        UIMgr.Instance.OnUILockedChanged -= OnUILocked;
    }

    private void OnUILocked(bool locked)
    {
        // Cancels a pending OpenAfterDelay, so a lock followed by an unlock inside the delay does
        // not open the panel later.
        StopAllCoroutines();
        if (locked)
        {
            StartCoroutine(OpenAfterDelay());
        }
        else
        {
            Close();
        }
    }

    IEnumerator OpenAfterDelay()
    {
        yield return Yielders.Seconds(0.25f);
        Open();
    }
}
