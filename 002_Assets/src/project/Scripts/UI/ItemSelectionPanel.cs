using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Panel used for selecting equipment items.
/// </summary>
public class ItemSelectionPanel : UIPanel
{
	public Button 			sortBtn;
	public Button 			closeBtn;
	public TextMeshProUGUI 	sortTxt;
	public RectTransform 	itemListRoot;
	public EquipListItemPrefab	itemCardPrefab;
	
	private SelectionCallback		onSelected;
	private List< EquipListItemPrefab >	itemCards = new List< EquipListItemPrefab >();

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

	void Start () 
	{
		if ( closeBtn != null )
		{
			// The close button is optional.
			closeBtn.onClick.AddListener( () => Close() );
		}
	}

	/// <summary>
	/// Show the valid options for a given item slot, and what to do when one is selected.
	/// </summary>
	public void SetOptions( List< EquipmentArchetype > options, SelectionCallback onSelectedCallback )
	{
		// Children are destroyed and the card list is cleared together, so the list matches what
		// is on screen.
		itemListRoot.DestroyAllChildren();
		itemCards.Clear();
		
		for ( Int32 i = 0; i < options.Count; ++i )
		{
			CreateOption( options[i] );
		}

		// The callback is added with +=, so each SetOptions call adds another handler alongside
		// those already registered.
		onSelected += onSelectedCallback;
	}
	
	private void CreateOption( EquipmentArchetype item )
	{
	}
}
