/*
 * Drives a crafting screen that walks down a recipe tree for one equipment archetype. A stack of
 * archetypes holds the path from the root to the current item, and the breadcrumb row, recipe grid
 * and craft button are all rebuilt from it by Populate whenever that stack or the inventory
 * changes. Crafting checks direct and one-tap craftability, shows cost confirmations, sends the
 * craft request with the UI locked, then plays a fly-in animation and optional reward popups
 * before stepping back up the tree. Items that cannot be crafted show their sources and a
 * replicate entry instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Velrolia.UnityUtils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CraftingPanel : UIReactionRoot
{
	public event Action OnClose;
	public event Action OnFollowSource;
	public event Action OnCraftRoot;
	
	public Button closeBtn;
	public Button replicateButton;
	public BuyButton craftBtn;
	public ItemDisplay selectedItem;
	public ItemDisplay itemWithEmphasis;
	
	public CanvasGroup getListGroup;
	public RectTransform getListRoot;
	public EquipQuestListItem getListPrefab;
	
	public RectTransform tiersCanvas;
	public RectTransform componentsRoot;
	public ItemDisplay itemComponentPrefab;
	public ItemDisplay breadCrumbPrefab;
	
	public Sprite currencySprite;
	public QuestDetailContainer questDetailContainer;

	public TextMeshProUGUI replicateButtonText;

	/// <summary>
	/// Context passed to Open; DisplaySources rewrites its breadcrumbs array before handing it to
	/// list items.
	/// </summary>
	private CraftPanelContext _context;

	[Header("Particles")]
	public ParticleSystem craftingParticle;
	[HideInInspector]
	public bool useSpecialCookies;

	private int _itemCost;
	private string _costCurrency;
	private RectTransform _panelRect;
	/// <summary>
	/// Set in Start only when a parent UIPanel is found; OnCraftComplete uses it with _panelRect to
	/// place the fly-in target.
	/// </summary>
	private Camera _panelCamera;
	/// <summary>
	/// First loot entry of the last craft response, held between the item popup and the reward
	/// popup.
	/// </summary>
	private Reward _jackpot;

	/// <summary>
	/// Top of the stack is the archetype being shown; the bottom is the root the panel was opened
	/// for.
	/// </summary>
	private Stack<EquipmentArchetype> _breadcrumbs = new Stack<EquipmentArchetype>();
	
	/// <summary>
	/// Reading peeks the current node, and assigning pushes a new level rather than replacing the
	/// top.
	/// </summary>
	public EquipmentArchetype TargetArchetype
	{
		get { return _breadcrumbs.Peek(); }
		set { _breadcrumbs.Push(value); }
	}

	private void Start()
	{
		// The search starts at the parent, so a UIPanel on this object itself is not used.
		var panel = transform.parent.GetComponentInParent<UIPanel>();
		if (panel)
		{
			_panelRect = panel.gameObject.transform as RectTransform;
			_panelCamera = panel.ParticleCamera;
		}
	}

	public void Open(EquipPanelContext context, EquipmentArchetype archetype)
	{
		Open(context.CreateCraftPanelContext(archetype));
	}

	public void Open(CraftPanelContext context)
	{
		_context = context;
		// The Stack constructor pushes the array in order, so its last element becomes the current
		// target.
		_breadcrumbs = new Stack<EquipmentArchetype>(_context.breadcrumbs);
		Entered = true;
	}

	protected override void OnEnter()
	{
		base.OnEnter();

		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(OnCloseClick);
		}
	
		// These listeners are added on every enter, so OnExit must remove them or clicks would
		// fire more than once.
		craftBtn.button.onClick.AddListener(CraftItem);
		if (replicateButton != null)
		{
			replicateButton.onClick.AddListener(LaunchReplicatorPanel);
		}

		if (replicateButtonText != null)
		{
			replicateButtonText.text = LanguageManager.Get("ReplicateAction");
		}

		// Inventory changes rebuild the view without moving the selection highlight; OnExit
		// removes this handler.
		Account.Instance.character.ItemCountChanged += PopulateNoEmphasis;
		Populate(true);
	}

	protected override void OnExit()
	{
		if (closeBtn != null) {  closeBtn.onClick.RemoveAllListeners(); }
		if (questDetailContainer) { questDetailContainer.Hide(); }
		craftBtn.button.onClick.RemoveAllListeners();
		if (replicateButton != null)
		{
			replicateButton.onClick.RemoveAllListeners();
		}

		Account.Instance.character.ItemCountChanged -= PopulateNoEmphasis;

		tiersCanvas.ClearChildren();
		componentsRoot.ClearChildren();
		_craftabilityInventoryOffsetWorkBuffer.Clear();
		_craftabilityInventorySufficientWorkBuffer.Clear();
		_breadcrumbs.Clear();
		itemWithEmphasis = null;
		_jackpot = null;

		// Unhooking both popup handlers stops a pending reward chain from calling back into a
		// panel that has already exited.
		var sr = SpecialRewardPopup.Get();
		sr.PopupAnimationsComplete -= ShowJackpotSpecialCookie;
		sr.PopupAnimationsComplete -= FinishJackpotSpecialCookie;

		base.OnExit();
	}

	/// <summary>
	/// Checks Count first because Peek on an empty Stack throws.
	/// </summary>
	bool IsCurrentArchetype(EquipmentArchetype archetype) => _breadcrumbs.Count>0 && TargetArchetype == archetype;

	void LaunchReplicatorPanel()
	{
		// Might be an unlock popup, we want it to go back to this
		if (!ReplicatorPanel.CheckIfReplicationAllowed(InvokeFollow))
		{
			return;
		}
		
		// Otherwise open it
		ReplicatorPanel.Open(TargetArchetype, _context);

	}

	public void OnCloseClick()
	{
		Entered = false;
		gameObject.SetActive(false);
		if (OnClose != null)
			OnClose();
	}
	
	public void CraftItem()
	{
		CraftItemWithBuff(null, 0);
	}
	
	public void CraftItemWithBuff(Crew crewBuff, long consumableId)
	{
		// A value of 2 grants the item at once when it can't be crafted, and 1 offers a cheat
		// button on the missing-components popup.
		int godMode = Account.Instance.character.itemGodMode;
		var canCraftDirect = TargetArchetype.CanCraft(true);
		
		var archetypesToBuild = new Dictionary<int, int>();
		// Fills archetypesToBuild with archetype id to the number of each that must be built along
		// the way.
		var canCraftIndirect = Account.Instance.environment.oneTapCraftEnabled 
			&& ConfigFromServer.RecipeTree.CanCraftIndirectly(TargetArchetype.id, null, 1, archetypesToBuild);
		var doIndirect = !canCraftDirect && canCraftIndirect;
		
		// Can't craft right now
		if(!canCraftDirect && !canCraftIndirect)
		{
			if (godMode == 2)
			{
				GiveItemCheat(TargetArchetype);
				return;
			}
			var confPanel = ConfirmationPopupPanel.Build()
				.TTitle("MissingComponents")
				.TMessage("MissingComponentsMessage")
				.UseBigConfirm(true);

			if (godMode == 1)
			{
				confPanel.ConfirmText("Cheat?")
					.OnConfirm(() => { GiveItemCheat(TargetArchetype); });
			}
			confPanel.Show();
		
			return;
		}
		// Runs only after craftability passed, so a crew-required recipe without a crew gets its
		// own popup.
		if (TargetArchetype.recipe.RequiresCrew && crewBuff == null)
		{
			ConfirmationPopupPanel.Build()
				.TTitle("RequiredCrewMissing")
				.TMessage("RequiredCrewCrafting")
				.UseBigConfirm(true)
				.Show();
			return;
		}

		// -1 is sent when no crew is used.
		long crewBuffId = crewBuff == null ? -1 : crewBuff.id;

		// Captured now so the completion animation and popup show the item that was pressed even
		// if the stack changes meanwhile.
		var archetype = TargetArchetype;
		if (doIndirect)
		{
			var oneTapCrafArchetypeIds =
				new List<int>(archetypesToBuild.Keys);
			ItemArchetypeCache.Instance.WithArchetypes(oneTapCrafArchetypeIds, (equipment) =>
			{
				// Sums cost times count over every intermediate build, e.g. 2 at 50 plus 1 at 30
				// gives 130 non-premium currency.
				var oneTapCraftCostAmount = 0;
				for(var i=0; i<equipment.Length; i++)
				{
					var currArchetype = equipment[i];
					var amountToCraft = archetypesToBuild[currArchetype.id];
					oneTapCraftCostAmount += ConfigFromServer.Instance.craftConfig.CostToCraft(currArchetype).Amount
					                         * amountToCraft;
				}
				
				Cost oneTapCraftCost = new Cost(oneTapCraftCostAmount,Currency.Nonpremium);

				ConfirmationPopupPanel.Build()
					.Title(LanguageManager.Get("BuildAll") + "?")
					.Message(LanguageManager.Get("BuildAllConfirm") + " " + oneTapCraftCost.Amount + " "+ CurrencyUtils.ToLocalizedShortName(oneTapCraftCost.Currency) + "?")
					.ConfirmText(LanguageManager.Get("BuildAll"))
					.CancelText(LanguageManager.Get("Cancel"))
					.OnConfirm(() =>
					{
						PurchasePopupPanel.Build()
						.Cost(oneTapCraftCost)
						.OnCompletion(() => 
						{
							// The UI stays locked until OnCraftComplete or the error handler runs.
							UIMgr.Instance.IsUILocked = true;
							// The build-all path sends true in the fourth argument, the direct
							// path sends false.
							ItemMessages.Craft(TargetArchetype.id, 
								crewBuffId, 
								consumableId, 
								true,
								TargetArchetype.recipe.validityHash, 
								(response) => 
								{
									OnCraftComplete(response, archetype);
								}, 
								ErrorPanel.DoStandardErrorUnlockUI);
						})
						.Show();
					})
					.Show();
			});
		}else{
			// Direct craft: the purchase popup shows the archetype's own craft cost before the
			// request is sent.
			PurchasePopupPanel.Build()
				.Cost(TargetArchetype.CraftCost)
				.OnCompletion(() => 
					{
						UIMgr.Instance.IsUILocked = true;
						// Send to Server
						ItemMessages.Craft(TargetArchetype.id, 
							crewBuffId, 
							consumableId, 
							false,
							TargetArchetype.recipe.validityHash, 
							(response) => 
							{
								OnCraftComplete(response, archetype);
							}, 
							ErrorPanel.DoStandardErrorUnlockUI);
				})
				.Show();
		}
	}

	private void OnCraftComplete(NetMsg.Response response, EquipmentArchetype archetype)
	{
		
		UIMgr.Instance.IsUILocked = false;
		var ephemeral = new Rewards.EphemeralResponse();

		response.DeserializeInto(ephemeral);
		Vector3 putIntoIcon;
		putIntoIcon = new Vector3();

		// Converts the selected item's position to screen space and back into the panel's plane so
		// components fly to where the icon appears.
		var itemDisplayTargetLoc = RectTransformUtility.WorldToScreenPoint(_panelCamera, selectedItem.transform.position);
		RectTransformUtility.ScreenPointToWorldPointInRectangle(_panelRect, itemDisplayTargetLoc, _panelCamera, out putIntoIcon);

		// Each component moves and shrinks over 0.5s, started 0.5s after the previous one; three
		// components start at 0, 0.5 and 1.0 and the sequence ends at 1.5s.
		var itemAnim = DOTween.Sequence();
		var delay = 0f;
		foreach(Transform component in componentsRoot)
		{
			var s = DOTween.Sequence();
			s.Append(component.DOMove(putIntoIcon, .5f));
			s.Join(component.DOScale(0, .5f));
			itemAnim.Insert(delay, s);
			delay += .5f;
		}
		itemAnim.OnComplete(() => {
			if (craftingParticle != null)
			{
				craftingParticle.Play();		
			}
			if (useSpecialCookies)
			{
				var reward = SpecialRewardPopup.Get();
				reward.PopupAnimationsComplete += ShowJackpotSpecialCookie;
				// Popups chain through PopupAnimationsComplete: item popup, then
				// ShowJackpotSpecialCookie, then optionally the reward popup and
				// FinishJackpotSpecialCookie.
				_jackpot = ephemeral.HasRewards() ? ephemeral.rewards.loot[0] : null;
				
				reward.ShowItem(archetype, Vector3.one/2f, Vector3.one/2f, 1f);
			}
			else
			{
				GoBackRecipeTree(fromCraft:true);
			}
		} );
	}

	private void ShowJackpotSpecialCookie()
	{
		var sr = SpecialRewardPopup.Get();
		// Unsubscribes itself first so the next popup's completion doesn't run this step again.
		sr.PopupAnimationsComplete -= ShowJackpotSpecialCookie;
		if (_jackpot != null)
		{
			sr.PopupAnimationsComplete += FinishJackpotSpecialCookie;
			sr.ShowReward(_jackpot,Vector3.one/2f,Vector3.one/2f,1.0f,"JackpotReward", true);
		
		}
		else
		{
			GoBackRecipeTree(fromCraft:true);
		}
	}
	
	/// <summary>
	/// Last step of the reward chain; returns one level as a craft so the root raises OnCraftRoot.
	/// </summary>
	private void FinishJackpotSpecialCookie()
	{
		var sr = SpecialRewardPopup.Get();
		sr.PopupAnimationsComplete -= FinishJackpotSpecialCookie;
		GoBackRecipeTree(fromCraft:true);
	}

	/// <summary>
	/// Clears the highlight on the previously emphasized breadcrumb before moving it, so only one
	/// stays selected.
	/// </summary>
	private void SetSelected(EquipmentArchetype archetype, ItemDisplay itemToEmphasize)
	{	
		selectedItem.Set(archetype, true, null);
		if (itemWithEmphasis != null)
		{
			itemWithEmphasis.TriggerSelect(false);
		}

		itemWithEmphasis = itemToEmphasize;
		itemToEmphasize.TriggerSelect(true);


	}

	private void PopulateNoEmphasis()
	{
		Populate(false);
	}
	
	public void Populate(bool emphasizeLeaf = false)
	{
		
		ClearSources();
		DisplayBreadcrumbs(emphasizeLeaf);

		ClearSources();
		
		// Non-craftable items skip the recipe and show where the item can be obtained.
		if(TargetArchetype.IsCraftable()) 
		{
			craftBtn.SetColor(UIConfig.UIColor.DefaultOrange, UIConfig.UIColor.HighlightOrange);
			DisplayRecipe();
			// Orange with cost when craftable now, build-all with no cost when only one-tap
			// crafting works, otherwise blue with cost.
			if (TargetArchetype.CanCraft(true))
			{
				craftBtn.Set(LanguageManager.Get("CraftAction"), TargetArchetype.CraftCost);
			} else if (Account.Instance.environment.oneTapCraftEnabled
			           && TargetArchetype.CanCraft(false))
			{
				craftBtn.Set(LanguageManager.Get("BuildAll"));
			}else{
				craftBtn.Set(LanguageManager.Get("CraftAction"), TargetArchetype.CraftCost);
				craftBtn.SetColor(UIConfig.UIColor.DefaultBlue, UIConfig.UIColor.HighlightBlue);
			}
			
		} else { //NOT CRAFTABLE: Show item sources...
			DisplaySources();
		}
	}
	
	private void DisplayBreadcrumbs(bool emphasizeLeaf = false)
	{
		// Copying ToArray (top first) into a new Stack reverses it, so enumeration runs root to
		// current; pushed A, B, C gives A, B, C.
		tiersCanvas.ClearChildren();
		var level = 0;
		
		// Iterate the current state of the stack, which is ordered oldest breadcrumb to current breadcrumb
		var breadcrumbs = new Stack<EquipmentArchetype>(_breadcrumbs.ToArray());
		
		// Display breadcrumbs and selected node emphasis
		foreach (var ea in breadcrumbs) 
		{  
			var newBreadcrumb = Instantiate(breadCrumbPrefab);
			newBreadcrumb.transform.SetParent(tiersCanvas);
			newBreadcrumb.transform.localScale = Vector3.one;

			AttachBackCallback(newBreadcrumb, ea, level);

			newBreadcrumb.transform.Reset();
			level++;
			
			// Only the last crumb, the current target, can receive emphasis.
			if (level == breadcrumbs.Count && emphasizeLeaf)
			{
				SetSelected(ea, newBreadcrumb);
				
			} 
		}
	}
	/// <summary>
	/// Per component id: first the total demanded, later the inventory already shown on earlier
	/// recipe entries.
	/// </summary>
	Dictionary<int, int> _craftabilityInventoryOffsetWorkBuffer = new Dictionary<int, int>();
	/// <summary>
	/// Per component id, whether inventory covers the full summed demand across the recipe.
	/// </summary>
	Dictionary<int, bool> _craftabilityInventorySufficientWorkBuffer = new Dictionary<int, bool>();

	private void DisplayRecipe()
	{
		componentsRoot.ClearChildren();
		_craftabilityInventoryOffsetWorkBuffer.Clear();
		_craftabilityInventorySufficientWorkBuffer.Clear();

		var archetypeRecipe = TargetArchetype.CraftRecipe();
		var componentIds = new int[archetypeRecipe.recipe.Length];
		// A recipe may list one archetype more than once; entries X×2, Y×1, X×3 sum to X:5, Y:1.
		for (var i = 0; i < archetypeRecipe.recipe.Length; i++)
		{
			componentIds[i] = archetypeRecipe.recipe[i].archetypeId;
			_craftabilityInventoryOffsetWorkBuffer.TryGetValue(componentIds[i], out int offset);
			_craftabilityInventoryOffsetWorkBuffer[componentIds[i]] = offset + archetypeRecipe.recipe[i].count;
		}
		var character = Account.Instance.character;
		foreach(KeyValuePair<int, int> entry in _craftabilityInventoryOffsetWorkBuffer)
		{
			var offlineCraftable = character.GetItemCount(entry.Key) >= entry.Value;
			_craftabilityInventorySufficientWorkBuffer[entry.Key] = offlineCraftable;
		}
		// Emptied so SetComponent can reuse it as the running count of inventory given to earlier
		// entries.
		_craftabilityInventoryOffsetWorkBuffer.Clear();
		
		// prevent a delayed callback re-populating after the user has left
		var currentArchetype = TargetArchetype;
		ItemArchetypeCache.Instance.WithArchetypes(componentIds, (EquipmentArchetype[] archetypes) => {
			if(!Entered || currentArchetype != TargetArchetype) {
				return;
			}
			
			// Relies on the returned archetypes lining up with componentIds index by index.
			for (var i = 0; i < archetypeRecipe.recipe.Length; i++)
			{
				SetComponent(archetypeRecipe.recipe[i], archetypes[i]);
			}
		});
		
		//  Hackorama to force single archetypes to line up horizontally, DO NOT COPY UNLESS YOU MEAN IT!
		if (archetypeRecipe.recipe.Length == 1)
		{
			var placeHolder = new GameObject();
			placeHolder.AddComponent<LayoutElement>();
			placeHolder.transform.SetParent(componentsRoot, false);
		}
	}
	
	/// <summary>
	/// Builds one recipe cell and its click handler, which descends into that component.
	/// </summary>
	private void SetComponent(RecipeDemand demand, EquipmentArchetype archetype)
	{
		var newComponentDisplay = Instantiate(itemComponentPrefab);
		
		_craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetype.id, out int offset);
		var totalInventoryForThis = Account.Instance.character.GetItemCount(archetype.id);
		// When inventory is short, stock is shared out: with 4 held and entries X×2 then X×3, the
		// first shows 2 and stores 2, the second shows min(4−2, 3) = 2.
		if(!_craftabilityInventorySufficientWorkBuffer[archetype.id]) {
			totalInventoryForThis = Mathf.Min(totalInventoryForThis - offset, demand.count);
			_craftabilityInventoryOffsetWorkBuffer[archetype.id] = totalInventoryForThis;
		}
		// Green when the shown count covers demand, orange when one can be crafted indirectly, red
		// otherwise.
		var countColor = UIConfig.UIColor.RedIncomplete;
		if (totalInventoryForThis >= demand.count)
		{
			countColor = UIConfig.UIColor.Green;
		}else if (ConfigFromServer.RecipeTree.CanCraftIndirectly(archetype.id, null, 1))
		{
			countColor = UIConfig.UIColor.Orange;
		}
		
		newComponentDisplay.SetForCraft(archetype, totalInventoryForThis, demand.count, countColor, () => OnClickComponent(newComponentDisplay, archetype));
		newComponentDisplay.transform.SetParent(componentsRoot, false);
	}

	private void OnClickComponent(ItemDisplay component, EquipmentArchetype archetype)
	{
		
		PushComponent(archetype);
		
	}

	private void PushComponent(EquipmentArchetype archetype)
	{
		// Pushes the component as a new level and rebuilds with the new leaf emphasized.
		TargetArchetype = archetype;
		Populate(true);
	}

	private void AttachBackCallback(ItemDisplay newBreadcrumb, EquipmentArchetype ea, int level)
	{

		// In reverse order, display a button to return to each earlier breadcrumb & remove items after
		newBreadcrumb.Set(ea, false, () =>
		{
			// Count is read at click time; with three crumbs, clicking the root (level 0) goes
			// back 2 and clicking the current one goes back 0.
			GoBackRecipeTree(_breadcrumbs.Count - (level + 1));
		});
	}

	/// <summary>
	/// Zero only re-highlights the current crumb; otherwise pops the requested levels, or at the
	/// root raises OnCraftRoot after a craft and OnClose otherwise.
	/// </summary>
	public void GoBackRecipeTree(int levels = 1, bool fromCraft = false)
	{
		if (levels == 0)
		{
			// move highlight back to last child
			var children = tiersCanvas.GetComponentsInChildren<ItemDisplay>();
			if (children != null && children.Length > 0)
			{
				SetSelected(TargetArchetype, children[children.Length - 1]);
			}
			return;
		}

		if (_breadcrumbs.Count > 1)
		{
			// Clamped to the stack depth so Pop is never called on an empty stack.
			levels = Mathf.Min(levels, _breadcrumbs.Count);
			for (var i = 0; i < levels; i++)
			{
				_breadcrumbs.Pop();
			}
			Populate(true);
		}else if (fromCraft)
		{
			if(OnCraftRoot != null)
				OnCraftRoot();
		}else{
			if (OnClose != null)
				OnClose();
		}
	}

	/// <summary>
	/// Hides and empties the sources list and quest details before the view is rebuilt.
	/// </summary>
	private void ClearSources()
	{
		getListGroup.SetVisible(false);
		getListRoot.ClearChildren();

		if (questDetailContainer) { questDetailContainer.Hide(); }
	}

	private void InvokeFollow()
	{
		if(OnFollowSource != null)
			OnFollowSource();
	}

	private void DisplaySources()
	{
		getListGroup.SetVisible(true);

		if (questDetailContainer) { questDetailContainer.Hide(); }

		// Added before the replicate entry and the sources, so it appears first in the list.
		EquipQuestListItem.AddCheatOption(getListRoot, getListPrefab, () => { GiveItemCheat(TargetArchetype); });

		// If we get here via a replication, _context.breadcrumbs doesn't accurately contain what we want to show
		// since it was constructed for forward travel.  Copy the _breadcrumbs stack, reverse it, and make our
		// new breadcrumbs array
		_context.breadcrumbs = _breadcrumbs.ToArray();
		// Root A, B, current C: ToArray gives C, B, A, reversing gives A, B, C, and the resize
		// leaves A, B.
		Array.Reverse(_context.breadcrumbs);
		// And then remove the last element since we'll be replicating that specific item
		Array.Resize(ref _context.breadcrumbs, _context.breadcrumbs.Length - 1);

		var replicateButtonListItem = Instantiate(getListPrefab) as EquipQuestListItem;
		replicateButtonListItem.transform.SetParent(getListRoot, false);
		replicateButtonListItem.SetReplicateSource(TargetArchetype, _context);
		replicateButtonListItem.OnFollow += InvokeFollow;

		var currentArchetype = TargetArchetype;
		// Sources are prepared asynchronously, so the callback checks the stack still shows the
		// same archetype.
		ItemSource.PrepareSourceListForDisplay(TargetArchetype.sources, (displays) => {
			if(!IsCurrentArchetype(currentArchetype)) {
				return;
			}

			for(var i=0; i<displays.Count; i++)
			{
				AddSource(displays[i], _context);
			}
		});
	}

	/// <summary>
	/// Each source row gets the same context and forwards its follow action through InvokeFollow.
	/// </summary>
	private void AddSource(ItemSource.DisplayRec source, QuestContext questContext)
	{
		var newListItem = Instantiate(getListPrefab) as EquipQuestListItem;
		newListItem.transform.SetParent(getListRoot, false);
		newListItem.SetSource(TargetArchetype, source, questContext, questDetailContainer);
		newListItem.OnFollow += InvokeFollow;
	}

	private void GiveItemCheat(EquipmentArchetype archetype)
	{
		AdminMessages.GiveItemById(archetype.id, 
			(request) =>
			{
				// Returns one level as after a craft, so at the root this raises OnCraftRoot
				// instead of OnClose.
				GoBackRecipeTree(1,true);
			}, ErrorPanel.DoStandardError);

	}
}
