/*
 * Shows the ways to obtain one equipment archetype for a crew slot. Open stores the panel context,
 * archetype and crafting flag, then calls Populate. Populate sets the featured item and the owned
 * count, then rebuilds the list: an admin-only cheat row first, then one row per archetype source,
 * all sharing one EquipSourceContext. Back and cheat success both call Close, which clears the
 * list and nulls the stored context and archetype, so Open must run again before Populate. Each
 * exit refreshes or reopens the equip item panel of CrewDetailsPanel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen that lets the player acquire some item.
/// </summary>
public class EquipGetPanel : UIReactionRoot
{
	public Button			btnBack;
	public RectTransform	listRoot;
	public EquipQuestListItem questListItemPrefab;
	public EquipListItemPrefab equipListItem;
	public ItemDisplay		featuredItem;

	#region Member Variables
	private EquipPanelContext		_context;
	private EquipmentArchetype		_archetype;
	private Boolean					_fromCrafting;

	#endregion Member Variables
	
	/// <summary>
	/// Open the panel to the given equipment screen
	/// </summary>
	public void Open( EquipPanelContext context, EquipmentArchetype archetype, Boolean fromCrafting = false )
	{
		_context = context;
		_archetype = archetype;
		_fromCrafting = fromCrafting;
		Entered = true;

		Populate();
	}
    
	void Start() {
        btnBack.onClick.AddListener(OnBack);
    }
	private void OnBack()
	{
        // Close nulls _context and _archetype, but the steps below only need CrewDetailsPanel and
        // _fromCrafting.
        Close();
            var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
            // Cleanup does not reset _fromCrafting, so it still holds the value passed to the last
            // Open.
            if (_fromCrafting) {
                panel.equipItemPanel.DimAndDisable (true);
            }
            panel.equipItemPanel.PopulateEquipItems();
		
		
        gameObject.SetActive(false);
    }

    private void Close() {
        Entered = false;
		Cleanup ();
    }

	/// <summary>
	/// Fill in quest sources, and ingredients if this is a craftable item.
	/// </summary>
	public void Populate()
	{
		featuredItem.Set( _archetype, -1, UIConfig.UIColor.RedIncomplete );

		UpdateAvailable();

		// The old rows are cleared before new ones are added, so calling Populate again does not
		// stack duplicate rows.
		listRoot.ClearChildren();

		if( Account.Instance.HasAdmin() )
		{
			var it = Instantiate ( questListItemPrefab );
			it.transform.SetParent( listRoot, false );
			
			it.questNameTxt.text = "Cheat It To Me";
			it.questDescriptionTxt.text = "Give item via a cheat";
			it.actionTxt.text = "Cheat!";
			it.lockedTxt.text = string.Empty;
			
			it.actionBtn.onClick.AddListener( GiveItemCheat );
		}
		
		var sources = _archetype.sources;
		// One source context wraps the stored panel context and is handed to every source row.
		var sourceContext = new EquipSourceContext( _context );
		for( int i = 0; i < sources.Count; i++ )
		{
			AddSource( sources[i], sourceContext );
		}
	}

	public void Cleanup()
	{
		listRoot.ClearChildren();
        _context = null;
		_archetype = null;
	}

	private void AddSource( ItemSource source, ItemSourceContext sourceContext )
	{
		EquipQuestListItem it = Instantiate ( questListItemPrefab );
		it.transform.SetParent( listRoot, false );

		it.SetSource( source, sourceContext );
	}
	
	/// <summary>
	/// Update the featured item's inventory count.
	/// </summary>
	private void UpdateAvailable()
	{
		var character = Account.Instance.character;
		// The owned count goes to equipListItem's display, not to featuredItem.
		int count = character.GetItemCount( _archetype.id );

		equipListItem.itemDisplay.amount = count;
	}
	
	private void GiveItemCheat()
	{
		// The panel is reopened only after the server confirms the grant; failures go to the
		// standard error panel.
		AdminMessages.GiveItemById( _archetype.id,
									(NetMsg.Response request) => {
									var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
           							// _context is read here before Close nulls it, so this call
           							// must stay ahead of Close.
           							panel.equipItemPanel.Open( _context );
                        			Close();

										},
									 ErrorPanel.DoStandardError );
	}
	#region Quest Actions
	
	/// <summary>
	/// Sticks all quest open logic and state in one place.
	/// </summary>
	private class EquipSourceContext : ItemSourceContext
	{
		private readonly EquipPanelContext _context;
		
		public EquipSourceContext( EquipPanelContext context )
		{
			_context = context;
		}
		
		/// <summary>
		/// Closes this panel, clears the equip item panel's Entered flag, then closes the whole
		/// crew details panel.
		/// </summary>
		public void Close()
		{
			var panel = UIMgr.Instance.FindPanel< CrewDetailsPanel >();
			
			panel.equipGetPanel.Close();
			panel.equipItemPanel.Entered = false;
			panel.Close();
		}
		
		public ConflictContext CreateConflictContext()
		{
			return new EquipConflictContext( _context );
		}
	}
	
	#endregion Quest Actions
}
