/*
 * A panel listing the ways to obtain one equipment archetype. It shows the featured item with the
 * player's owned count, a cheat row, a replicate row, and then one row per item source, filled in
 * once the sources' missions are prepared. Open stores the context and archetype, then repopulates
 * at once if the panel is already entered. OnEnter and OnExit add and remove the close listener
 * and the item-count subscription in pairs. Every row forwards its follow request as
 * OnFollowSource.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemGetPanel : UIReactionRoot
{
	public event Action OnClose;
	public event Action OnFollowSource;

	public Button closeBtn;
	public ItemDisplay featuredItem;
	public CanvasGroup getListGroup;
	public RectTransform getListRoot;
	public EquipQuestListItem getListPrefab;
	public QuestDetailContainer questDetailContainer;

	private QuestContext _context;
	private EquipmentArchetype _archetype;

	public void Open(QuestContext context, EquipmentArchetype archetype)
	{
		// Both fields are stored before Entered changes, because entering populates from them.
		_context = context;
		_archetype = archetype;
		if (Entered)
		{
			Populate();
		}
		else
		{
			Entered = true;
		}
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(Close);
		}
		Account.Instance.character.ItemCountChanged += UpdateAvailable;
		Populate();
	}

	protected override void OnExit()
	{
		if (closeBtn != null)
		{
			closeBtn.onClick.RemoveListener(Close);
		}
		Account.Instance.character.ItemCountChanged -= UpdateAvailable;
		HideDetailPanel();
		base.OnExit();
	}

	public void Close()
	{
		Entered = false;
		// Cleanup clears the archetype, so source results still in flight for it are then dropped.
		Cleanup();
		if (OnClose != null)
		{
			OnClose();
		}
	}

	public void Cleanup()
	{
		getListRoot.ClearChildren();
		HideDetailPanel();
		_context = null;
		_archetype = null;
	}

	public void HideDetailPanel()
	{
		if (questDetailContainer)
		{
			questDetailContainer.Hide();
		}
	}

	private void Populate()
	{
		// Rows are cleared first so that repeated Populate calls do not duplicate them.
		getListRoot.ClearChildren();
		HideDetailPanel();
		if (_archetype == null)
		{
			return;
		}
		UpdateAvailable();
		if (getListGroup != null)
		{
			getListGroup.SetVisible(true);
		}

		// The archetype is captured locally so that the asynchronous callback can tell whether the
		// panel has moved on.
		EquipmentArchetype archetype = _archetype;
		EquipQuestListItem.AddCheatOption(getListRoot, getListPrefab, () => GiveItemCheat(archetype));

		EquipQuestListItem replicateItem = Instantiate(getListPrefab);
		replicateItem.transform.SetParent(getListRoot, false);
		replicateItem.SetReplicateSource(archetype, _context);
		replicateItem.OnFollow += InvokeFollow;

		ItemSource.PrepareSourceListForDisplay(archetype.sources, displays =>
		{
			// The result is ignored if the panel was cleaned up or reopened for another archetype
			// while missions were fetched.
			if (_archetype != archetype)
			{
				return;
			}
			for (int i = 0; i < displays.Count; i++)
			{
				AddSource(displays[i]);
			}
		});
	}

	private void AddSource(ItemSource.DisplayRec display)
	{
		EquipQuestListItem item = Instantiate(getListPrefab);
		item.transform.SetParent(getListRoot, false);
		item.SetSource(_archetype, display, _context, questDetailContainer);
		item.OnFollow += InvokeFollow;
	}

	private void UpdateAvailable()
	{
		if (_archetype == null || featuredItem == null)
		{
			return;
		}
		int count = Account.Instance.character.GetItemCount(_archetype.id);
		// An owned count of 0 turns the featured item red; any positive count shows it in white.
		featuredItem.Set(_archetype, count, count > 0 ? UIConfig.UIColor.White : UIConfig.UIColor.RedIncomplete);
	}

	private void InvokeFollow()
	{
		if (OnFollowSource != null)
		{
			OnFollowSource();
		}
	}

	private void GiveItemCheat(EquipmentArchetype archetype)
	{
		AdminMessages.GiveItemById(archetype.id, response =>
		{
			// The panel repopulates only if it still shows the archetype that was granted.
			if (_archetype == archetype)
			{
				Populate();
			}
		}, ErrorPanel.DoStandardError);
	}
}
