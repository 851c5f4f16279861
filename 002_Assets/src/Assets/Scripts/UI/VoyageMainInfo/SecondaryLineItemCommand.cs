/*
 * Builds one secondary log entry from the panel's prefab, fills it with the given type, time, text
 * and skill check, and places it under the panel's narrative root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DataVar;


public class SecondaryLineItemCommand : UICommand {
	protected VoyageDetailsPanel panel;
	protected VoyageItem.LineItemType lineItemType;
	protected string text;
	protected string eventTime;
	protected SkillCheck skillCheck;

	public SecondaryLineItemCommand(VoyageDetailsPanel panel, VoyageItem.LineItemType type, string text, string eventTime, SkillCheck skillCheck) {
		this.panel = panel;
		this.lineItemType = type;
		this.text = text;
		this.eventTime = eventTime;
		this.skillCheck = skillCheck;
	}

	public virtual IEnumerator Execute() {
		// Hazard text and damage banners hide the recall button; every other entry type shows it.
		if (lineItemType == VoyageItem.LineItemType.HazardText || lineItemType == VoyageItem.LineItemType.DamageBanner) {
			panel.recallButton.gameObject.SetActive (false);
		} else {
			panel.recallButton.gameObject.SetActive (true);
		}


		GameObject vItem = GameObject.Instantiate(panel.voyageItem);
		var voyageItemBehaviour = vItem.GetComponent<VoyageItem>();

		voyageItemBehaviour.SetSecondaryItemText(lineItemType, eventTime, text, skillCheck);
		voyageItemBehaviour.SetStyle(false);

		// Text and style are applied before parenting, so the item appears already set up.
		vItem.transform.SetParent(panel.narrativeRoot.transform);

		vItem.transform.Reset();

		yield return null;
	}
}
