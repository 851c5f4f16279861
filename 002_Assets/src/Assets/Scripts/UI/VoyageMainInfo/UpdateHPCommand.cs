/*
 * Passes a new hit-point value to the panel's UpdateHP as a queueable command that ends after one
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DataVar;

public class UpdateHPCommand : UICommand {
	VoyageDetailsPanel panel;

	int newHP;

	public UpdateHPCommand(VoyageDetailsPanel panel, int newHP) {
		this.panel = panel;
		this.newHP = newHP;
	}

	public IEnumerator Execute() {
		panel.UpdateHP (newHP);

		yield return null;
	}

}
