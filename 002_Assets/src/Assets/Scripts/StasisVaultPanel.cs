/*
 * Full-screen panel that lists the character's cryo collections, sorted, each with a claim action,
 * plus a count of claimable milestones. OnEnter subscribes to OnMilestoneChanged and OnExit
 * unsubscribes, so the list is rebuilt whenever milestones change while the panel is open. A claim
 * locks the UI, asks the server, and rebuilds the list on success.
 */
using System;
using System.Collections.Generic;
using Assets.AlvaTra.Scripts.UI.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StasisVaultPanel : UIPanel
{
	public Button closeButton;
	public TextMeshProUGUI claimableTxt;
	public Transform collectionRoot;
	public CryoCollectionPrefab collectionPrefab;

	private Action _onClose;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	public static void OpenPanel(Action onClose)
	{
		UIMgr.Instance.EnsurePanel<StasisVaultPanel>(panel =>
		{
			panel._onClose = onClose;
			panel.Open();
		});
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		closeButton.onClick.AddListener(Close);
		Account.Instance.character.OnMilestoneChanged += ShowCollections;
		ShowCollections();
	}

	protected override void OnExit()
	{
		base.OnExit();
		closeButton.onClick.RemoveListener(Close);
		Account.Instance.character.OnMilestoneChanged -= ShowCollections;
		if (_onClose != null)
		{
			// The callback is cleared before it runs, so it fires at most once per OpenPanel, even
			// if it closes the panel again.
			Action onClose = _onClose;
			_onClose = null;
			onClose();
		}
	}

	private void ShowCollections()
	{
		// Sorting a copy leaves the character's own list in its order.
		var collections = new List<CryoCollection>(Account.Instance.character.cryoCollections);
		collections.Sort(CryoCollection.CollectionSorter);
		collectionRoot.ClearChildren();
		for (int i = 0; i < collections.Count; i++)
		{
			CryoCollectionPrefab item = Instantiate(collectionPrefab, collectionRoot, false);
			item.Set(collections[i], Claim);
		}
		claimableTxt.text = Account.Instance.character.ClaimableMilestones().ToString();
	}

	private void Claim(CryoCollection collection)
	{
		UIMgr.Instance.IsUILocked = true;
		CollectionMessages.ClaimMilestone(collection.typeId, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			ShowCollections();
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
