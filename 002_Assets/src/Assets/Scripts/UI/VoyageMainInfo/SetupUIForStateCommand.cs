/*
 * Wraps the panel's SetupUIForState call as a queueable command that ends after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetupUIForStateCommand : UICommand {
	VoyageDetailsPanel panel;

	public SetupUIForStateCommand(VoyageDetailsPanel panel) {
		this.panel = panel;
	}

	public IEnumerator Execute() {
		panel.SetupUIForState ();

		yield return null;
	}

}
