/*
 * Switches to the dilemma panel and leaves the details panel a callback that refreshes it with the
 * voyage and log event on return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpenDilemmaCommand : UICommand {
	VoyageDetailsPanel panel;
	Action OnReturn;

	public OpenDilemmaCommand(VoyageDetailsPanel panel, NarrativeLog narrativeLogEvent) {
		this.panel = panel;

		// The active voyage is looked up when the command is built, not when it runs, so the
		// callback uses that snapshot.
		Voyage voyage = VoyageService.Instance.FindActive ();
		OnReturn = () => { this.panel.UpdateVoyageForEvents(voyage, narrativeLogEvent);	};
	}

	public IEnumerator Execute() {
		panel.OnReturnFromDilemma = () => {
			OnReturn.Invoke();
		};

		UIMgr.Instance.GotoPanel (typeof(VoyageDilemmaPanel));

		yield return null;
	}

}
