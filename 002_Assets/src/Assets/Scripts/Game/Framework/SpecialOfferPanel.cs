/*
 * Store-layer panel that shows a named store layout. OpenLayout sets the layout name and opens the
 * panel. OnEnter builds the layout and wires the close button, and OnExit undoes both and has the
 * HUD recheck offers.
 */
using System;

using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SpecialOfferPanel : UIPanel {

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Store; } }

	public Button storeCloseButton;
	public TextMeshProUGUI headerText;
	public LayoutInsert storeLayout;
	public Vector2 gridSize;
	public int gutterSize;

	public string layoutName = "special_offer";

	public static IPanelFuture OpenLayout(string layout, Action callback = null) {
		return UIMgr.Instance.EnsurePanel<SpecialOfferPanel>(delegate (SpecialOfferPanel panel) {
			// An open panel is closed first so that Open runs OnEnter again with the new layout.
			if (panel.isActiveAndEnabled) {
				panel.Close();
			}
            panel.layoutName = layout;
            panel.Open();

            if(callback != null) {
	            callback();
            }
		});
	}

	protected override void OnEnter() {
		base.OnEnter();

		storeCloseButton.onClick.AddListener(Close);

		// ReOpen is passed to the layout as a callback and opens this same layout again.
		storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
		storeLayout.Open();
	}

	public void ReOpen() {
		OpenLayout(layoutName);
	}

	protected override void OnExit() {
		UIMgr.Instance.FindPanel<HUD>().CheckOffers(true);
		// Removing listeners here keeps the AddListener in OnEnter from stacking across openings.
		storeCloseButton.onClick.RemoveAllListeners();
		storeLayout.Close();
		base.OnExit();
	}
}
