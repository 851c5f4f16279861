/*
 * Appends a narrative event to the panel's virtualised log and keeps the view pinned to the bottom
 * if it was already there. It then waits for typing to finish before recording the event's index
 * as the last one shown. Subclasses may override Execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DataVar;


public class LineItemCommand : UICommand {
    protected VoyageDetailsPanel panel;
    protected NarrativeEvent narrativeEvent;


	public LineItemCommand(VoyageDetailsPanel panel, NarrativeEvent narrativeEvent) {
		this.panel = panel;
		this.narrativeEvent = narrativeEvent;
	}

	public virtual IEnumerator Execute() {
		// Hazard and hp_change events hide the recall button; every other encounter type shows it.
		if (narrativeEvent.encounterType == "hazard" || narrativeEvent.encounterType == "hp_change") {
			panel.recallButton.gameObject.SetActive (false);
		} else {
			panel.recallButton.gameObject.SetActive (true);
		}

        // Checked before the add: true when the list's end index equals the current item count,
        // meaning the newest item is in view.
        var onLastIndex = panel.narrativeEventsSource.Count == panel.logVirtualList.EndIndex;
        VoyageDetailsPanel.NarrativeEventToType = this.narrativeEvent;
        panel.narrativeEventsSource.Add(this.narrativeEvent);
        panel.logVirtualList.Invalidate();

        if (onLastIndex)
        {
            // Re-centres on the new count so the freshly added event stays in view.
            panel.logVirtualList.scrollRect.content.anchoredPosition = panel.logVirtualList.GetCenteredScrollPosition(panel.narrativeEventsSource.Count);
        }
        

        if (narrativeEvent.encounterType != "hazard" && narrativeEvent.encounterType != "hp_change") {
            // Any event that is not a hazard or hp_change restarts the per-event countdown from
            // the server setting.
            panel.timeLeft = ConfigFromServer.Instance.voyages_seconds_per_narrative_event;
        }

        while(VoyageDetailsPanel.Typing)
        {
            yield return null;
        }

        panel.lastShownIndex = narrativeEvent.index;
    }

	/// <summary>
	/// Calls SetStyle(false) on the last recorded item, then records the given item in its place.
	/// </summary>
	void SetPreviousItemAsSecondary(VoyageItem voyageItemBehaviour) {
		if (panel.previousVoyageItem != null) {
			panel.previousVoyageItem.SetStyle (false);
		}

		panel.previousVoyageItem = voyageItemBehaviour;
	}

}
