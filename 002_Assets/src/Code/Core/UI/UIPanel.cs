/*
 * Shows panels one at a time, in queue order. Openers wait in the queue until Start, then each one
 * runs when no panel is current. If an opener returns null, it is skipped and the next one runs at
 * once. Otherwise the queue waits for that panel's OnExited, unsubscribes and moves on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanelQueue {


    public delegate UIPanel PanelOpener();

    bool                            started;
    UIPanel                         currentPanel;
    Queue<PanelOpener>              queue               = new Queue<PanelOpener>();

    public void                     Start ()
    {
        if (started) {
            return;
        }

        started = true;
        ProcessNextInQueue();
    }

    public void                     Enqueue(Type panelType)
    {
        // Entries queued by type navigate through UIMgr and return the panel it finds, which may
        // be null.
        Enqueue(() => { UIMgr.Instance.GotoPanel(panelType); return UIMgr.Instance.FindPanel(panelType); });
    }

    public void                     Enqueue (PanelOpener panelOpener)
    {
        // Runs the opener immediately only when the queue is started and idle. Otherwise the
        // opener waits in the queue.
        if (started && currentPanel == null) {
            Process(panelOpener);
        }
        else {
            queue.Enqueue(panelOpener);
        }
    }

    void                            Process (PanelOpener opener)
    {
        currentPanel = opener();
        if (currentPanel != null) {
            currentPanel.OnExited += OnCurrentPanelExited;
        }
        else {
            ProcessNextInQueue();
        }
    }

    void                            ProcessNextInQueue ()
    {
        if (queue.Count > 0) {
            Process(queue.Dequeue());
        }
    }

    void                            OnCurrentPanelExited ()
    {
        currentPanel.OnExited -= OnCurrentPanelExited;
        currentPanel = null;
        ProcessNextInQueue();
    }
}
