/*
 * One card in an equipment list. Set fills the title, description and item display, then picks one
 * action. Equip is chosen when the slot level is not above the crew level and at least one item is
 * owned. Otherwise Craft is chosen if the archetype is craftable, and Get if it is not. Each
 * action moves between the subpanels of CrewDetailsPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;




	public class EquipListItemPrefab : MonoBehaviour {
		public ItemDisplay 			itemDisplay;
		public TextMeshProUGUI 		titleTxt;
		public TextMeshProUGUI 		descriptionTxt;
		public Button 				actionBtn;
		public TextMeshProUGUI		actionTxt;

		public Button 				equipBtn;
		public TextMeshProUGUI		equipTxt;

	
		
		#region Member Variables
		
		public EquipPanelContext	_context;
		
		#endregion
		
		void DoEquip( EquipmentArchetype archetype )
		{
            var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
            // Panel flags are switched before the request is sent, and the success callback does
            // nothing further.
            panel.equipItemPanel.Entered = false;
            panel.selectCrewPanel.Entered = true;
			Character character = Account.Instance.character;
			// The smallest stack of this archetype is the item instance that gets equipped into
			// the slot at _context.index.
			Item item = character.FindSmallestStack( archetype.id );
			ItemMessages.Equip( _context.crew.id, item.id, _context.index,
                              (NetMsg.Response request) => {

								},
								ErrorPanel.DoStandardError );
		}
		
		void DoGet( EquipmentArchetype archetype )
		{
			var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
            panel.equipItemPanel.Entered = false;
            panel.equipGetPanel.Open(_context, archetype);
		}

		void DoCraft( EquipmentArchetype archetype )
        {
            var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
			panel.equipItemPanel.DimAndDisable (true);
            panel.craftingPanel.Open(_context, archetype);
        }
		
		public void Set( EquipmentArchetype archetype, int count, EquipPanelContext context)
		{
			titleTxt.text = archetype.name;
			descriptionTxt.text = archetype.BuildDescription();
		
			equipBtn.interactable = false;
			UnityEngine.Color nameColor = UIConfig.UIColor.RedIncomplete;
			
			_context = context;

			// With slot level 3 and crew level 5, count 2 takes the equip branch and turns the
			// name blue. Count 0 falls through to craft or get, and the name stays red.
			if( _context.slot.level <= _context.crew.level && count > 0)
			{
				// In the equip branch the action button is hidden, and only equipBtn is enabled.
				actionBtn.gameObject.SetActive(false);
				nameColor = UIConfig.UIColor.Blue;
				equipBtn.onClick.AddListener( () => DoEquip(archetype) );
				equipBtn.interactable = true;
			}
			else if( archetype.IsCraftable() )
			{
                actionTxt.text = LanguageManager.Get("CraftAction");
                  actionBtn.onClick.AddListener( () => DoCraft(archetype) );
			}
			else
			{
				actionTxt.text = LanguageManager.Get( "Get" );
				actionBtn.onClick.AddListener( () => DoGet(archetype) );
			}
			
			itemDisplay.Set(archetype, count, nameColor);
		}
	}
