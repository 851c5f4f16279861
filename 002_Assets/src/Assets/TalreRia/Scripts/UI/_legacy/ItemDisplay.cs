/*
 * Fills one item tile from several kinds of source object, such as a store grid entry, reward,
 * item, buff, crew, equipment archetype or raw values. Almost every Set overload records the
 * source, clears the button's listeners, then funnels name, image, rarity and quantity into SetUI.
 * SetUI then sets the quantity label and calls SetRarity for materials and the rarity display. A
 * click handler goes on only when one is passed or the default popup is allowed. The tween helpers
 * animate the same tile's amount, fade and scale, and the static helpers build and stagger a row
 * of reward tiles.
 */
using DG.Tweening;
using TalreRia;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemDisplay : MonoBehaviour {
	/// <summary>
	/// Holds the maximum rarity passed to SetRarity, not the current one.
	/// </summary>
	public int rarity { get; private set; }
	public Button btn;
	public IncrementProgressControl progressControl;

	public CanvasGroup itemCanvas;
	public TextMeshProUGUI rewardName;
	public TextMeshProUGUI componentName;

	public TextMeshProUGUI txtAmount;
	public CanvasGroup amountObj;

	public CanvasGroup claimedObj;

	public WebSprite imgReward;
	public Image bgImg;
	public Image sparkleImage;

	public GameObject itemBadgeObject;
	public CanvasGroup itemBadgeGroup;
	public GameObject itemCraftBadgeObject;
	public CanvasGroup itemCraftBadgeGroup;

	public RarityDisplay rarityDisplay;
	public Material[] rarityMaterials;
	public Material equipMaterial;

	public UIPulse outlinePulse;
	public CanvasGroup outlineGroup;

	public CanvasGroup amountObjBonus;
	public TextMeshProUGUI txtAmountBonus;

	/// <summary>
	/// The object the tile was last set from; the raw-value overload sets it to null.
	/// </summary>
	public object source;
	/// <summary>
	/// Set only by the store overload when owned quantities are shown; UpdateAmountLabels looks up
	/// the player's count with it.
	/// </summary>
	private int sourceItemArchetypeID;

	private int _amount;
	public int amount {
		get {
			return _amount;
		}
		set {
			_amount = value;
			if (txtAmount != null) {
				txtAmount.text = _amount.ToString();
				// Uses the bound from the last SetUI call; with the default of 1, an amount of 1
				// or less hides the amount object.
				bool v = _amount > _quantityDisplayLowerBound;
				amountObj.SetVisible(v);
				amountObj.gameObject.SetActive(v);
			}
		}
	}

	public bool claimed {
		get {
			// Reads as claimed whenever the overlay has any alpha, so a partly faded-in overlay
			// already counts.
			return claimedObj != null && claimedObj.alpha > 0.0f;
		}
		set {
			if (claimedObj != null) {
				claimedObj.SetVisible(value);
			}
		}
	}

	/// <summary>
	/// Quantities must be strictly above this value to be shown.
	/// </summary>
	private int _quantityDisplayLowerBound = 1;

	/// <summary>
	/// Assigned only by the Reward overload; other overloads keep the value from the last Reward
	/// set, and SetRarity reads it.
	/// </summary>
	private Reward.Type _type;

	#region Store Set
	public void Set(StoreLayoutGridContent storeGridItem, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null, bool showQuantityOwned = false) {
		source = storeGridItem;
		btn.onClick.RemoveAllListeners();

		if (storeGridItem != null) {
			var r = storeGridItem.Reward;
			if (r != null) {
				// Activating the bonus group here is what later makes UpdateAmountLabels switch to
				// showing owned counts.
				if (showQuantityOwned == true && amountObjBonus != null && txtAmountBonus != null) {
					amountObjBonus.gameObject.SetActive(true);
					sourceItemArchetypeID = r.id;
				}
				SetUI(r.fullName, r.icon, r.rarity, r.rarity, storeGridItem.amount);
				EnableBadge(r, true);
			} else {
				// With no reward the rarity is -1, so SetRarity falls back to the first material
				// and hides the rarity display.
				SetUI(storeGridItem.title, storeGridItem.image, -1, -1, storeGridItem.amount);
			}
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				if (r != null) {
					btn.onClick.AddListener(() => {
						ItemInfoPopup.ShowReward(r);
					});
				} else if (storeGridItem.title != null && storeGridItem.info_text != null) {
					btn.onClick.AddListener(() => {
						ItemInfoPopup.ShowMessage(storeGridItem.title, storeGridItem.info_text, storeGridItem.image);
					});
				}
			}
		}
	}
	#endregion

	#region Reward UI
	public void Set(Reward r, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null, bool canDismissCrew = false, System.Action<Reward> onChanged = null) {
		source = r;
		btn.onClick.RemoveAllListeners();
		if (r != null) {
			string bonus = null;
			// Dispute rewards show a percentage instead of a count; e.g. a percentage of 25
			// becomes "+25%" and overrides the quantity text.
			if (r.type == Reward.Type.dispute) {
				bonus = "+" + r.quantityAsPercentageIncrease + "%";
			}
			switch (r.type) {
				case Reward.Type.crew:
					_type = Reward.Type.crew;
					// Crew passes 1 as the current rarity and the reward's rarity as the maximum.
					SetUI(r.name, r.icon, 1, r.rarity, r.quantity, bonus);
					break;
				case Reward.Type.currency:
					_type = Reward.Type.currency;
					SetUI(r.name, r.icon, r.rarity, r.rarity, r.quantity, bonus);
					break;
				default:
					_type = Reward.Type.item;
					SetUI(r.name, r.icon, r.rarity, r.rarity, r.quantity, bonus);
					break;
			}
			claimed = r.claimed;
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowReward(r, false, false, null, false, this, canDismissCrew, onChanged);
				});
			}
		}
	}
	#endregion

	#region Item UI
	public void Set(Item item, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null, int quantityDisplayLowerBound = 1, bool showLockedIfNotOwned = false) {
		source = item;
		btn.onClick.RemoveAllListeners();
		if (item != null) {
			SetUI(item.name, item.icon, item.rarity, item.rarity, item.Quantity, null, quantityDisplayLowerBound);
			if (showLockedIfNotOwned && itemCanvas != null) {
				// With showLockedIfNotOwned, a quantity of 0 dims the tile to half alpha.
				itemCanvas.alpha = item.Quantity > 0 ? 1f : 0.5f;
			}
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowItem(item);
				});
			}
		}
	}
	#endregion

	#region Buff UI
	public void Set(Buff buff) {
		source = buff;
		btn.onClick.RemoveAllListeners();
		// Buffs always use rarity 5 and quantity 1, and the rarity display is hidden right after
		// SetUI.
		SetUI(buff.name, buff.icon, 5, 5, 1);
		rarityDisplay.gameObject.SetActive(false);
		btn.onClick.AddListener(() => {
			ItemInfoPopup.ShowItem(buff);
		});
	}
	#endregion

	#region Basic UI
	/// <summary>
	/// Unlike the other overloads this clears source and adds no default popup.
	/// </summary>
	public void Set(string name, ImageRef image, int rarity, int maxRarity, int quantity, string quantityOverride = null, UnityEngine.Events.UnityAction onClick = null, int quantityDisplayLowerBound = 1) {
		source = null;
		btn.onClick.RemoveAllListeners();
		SetUI(name, image, rarity, maxRarity, quantity, quantityOverride, quantityDisplayLowerBound);
		if (onClick != null) {
			btn.onClick.AddListener(onClick);
		}
	}
	#endregion

	#region Training Item UI
	public void SetForCrewTrainingUse(Item item, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null, int quantityDisplayLowerBound = 1) {
		// Throws for any item type other than crew experience training.
		if (item.Type != ItemType.CrewExperienceTraining) {
			throw new Exception("This method is only intended to be used with crew experience training items from the TrainingPopUpPanel.");
		}

		source = item;
		btn.onClick.RemoveAllListeners();

		if (item != null) {
			SetUI(item.name, item.icon, item.rarity, item.rarity, item.Quantity, null, quantityDisplayLowerBound);

			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowItem(item);
				});
			}


			// A copy of the progress control template is placed as the tile's first child, so it
			// is drawn behind the rest.
			IncrementProgressControl testOne = Instantiate(progressControl);
			testOne.gameObject.SetActive(true);
			testOne.transform.SetParent(gameObject.transform, false);
			testOne.transform.SetAsFirstSibling();

			var buttonChild = btn.transform.GetChild(0);
			MultiCrewExperienceItemHelper btnHelper = buttonChild.gameObject.AddComponent<MultiCrewExperienceItemHelper>();
			btnHelper.Initialize(item, btn, new ConsumeMultipleCrewItems(item.UseExperienceTraining), testOne);
			// Places the control 165 units above the helper added to the button's first child.
			testOne.RectTransform.anchoredPosition = btnHelper.RectTransform.anchoredPosition + new Vector2(0, 165.0f);
		}
	}
	#endregion

	#region Crew UI
	public void Set(CrewInfo i, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null) {
		source = i;
		btn.onClick.RemoveAllListeners();
		if (i != null) {
			// Crew tiles always show quantity 1, with separate current and maximum rarity.
			SetUI(i.name, i.icon, i.rarity, i.maxRarity, 1);
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowCrew(i);
				});
			}
		}
	}

	public void Set(EquipmentArchetype e, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null) {
		source = e;
		if (btn != null) {
			btn.onClick.RemoveAllListeners();
		}
		if (e != null) {
			SetUI(e.name, e.icon, e.rarity, e.rarity, 1);
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			}
			else if (useDefaultClickHandler && btn != null) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowItem(e);
				});
			}
		}
	}
	#endregion

	#region Generic UI
	/// <summary>
	/// Shows a caller-supplied quantity instead of the item's own and recolours the amount label.
	/// </summary>
	public void Set(Item item, int quantity, Color labelColor, string quantityOverride = null, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null) {
		source = item;
		btn.onClick.RemoveAllListeners();
		if (item != null) {
			SetUI(item.name, item.icon, item.rarity, item.rarity, quantity, quantityOverride);
			txtAmount.color = labelColor;
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowItem(item);
				});
			}
		}
	}

	public void Set(EquipmentArchetype e, int quantity, Color labelColor, string quantityOverride = null, bool useDefaultClickHandler = true, UnityEngine.Events.UnityAction onClick = null) {
		source = e;
		btn.onClick.RemoveAllListeners();
		if (e != null) {
			SetUI(e.name, e.icon, e.rarity, e.rarity, quantity, quantityOverride);
			txtAmount.color = labelColor;
			if (onClick != null) {
				btn.onClick.AddListener(onClick);
			} else if (useDefaultClickHandler) {
				btn.onClick.AddListener(() => {
					ItemInfoPopup.ShowItem(e);
				});
			}
		}
	}

	public void SetForCraft(EquipmentArchetype e, int quantity, int required, Color labelColor, UnityEngine.Events.UnityAction onClick) {
		source = e;
		btn.onClick.RemoveAllListeners();
		if (e != null) {
			// Shows progress as text; e.g. 2 owned of 5 required reads "2 / 5". The click handler
			// is always added.
			string quantityOverride = string.Format("{0} / {1}", quantity, required);
			SetUI(e.name, e.icon, e.rarity, e.rarity, 1, quantityOverride);
		}
		txtAmount.color = labelColor;
		btn.onClick.AddListener(onClick);
	}
	#endregion

	/// <summary>
	/// Stores the display bound before setting the quantity, since SetQuantity and the amount
	/// setter compare against it.
	/// </summary>
	private void SetUI(string name, ImageRef image, int rarity, int maxRarity, int quantity, string quantityOverride = null, int quantityDisplayLowerBound = 1) {
		_quantityDisplayLowerBound = quantityDisplayLowerBound;
		if (rewardName != null) {
			rewardName.text = name;
		}
		if (componentName != null) {
			componentName.text = name;
		}

		// An override string always shows the amount object; otherwise the integer path applies
		// the lower bound.
		if (quantityOverride != null) {
			SetQuantity(quantityOverride);
		} else {
			SetQuantity(quantity);
		}

		if (imgReward != null) {
			imgReward.ImageRef = image;
			imgReward.LoadImage();
		}

		SetRarity(rarity, maxRarity);
	}

	public void SetQuantity(int quantity) {
		if (amountObj != null) {
			amountObj.SetVisible(quantity > _quantityDisplayLowerBound);
		}
		// Quantities at or below the bound leave the label text untouched and only hide the amount
		// object; e.g. with bound 1, quantity 3 shows "3" and quantity 1 hides it.
		if (quantity > _quantityDisplayLowerBound) {
			amount = quantity;
		}
		UpdateAmountLabels();
	}

	public void SetQuantity(string quantity) {
		if (amountObj != null) {
			amountObj.SetVisible(true);
		}
		if (txtAmount != null) {
			txtAmount.text = quantity;
		}
		UpdateAmountLabels();
	}

	/// <summary>
	/// Only acts while the bonus group is active in the hierarchy. It moves the just-set text into
	/// the bonus label and replaces the main label with the player's owned count; e.g. amount 5 and
	/// 12 owned give "+5" and "12", and 0 owned hides the main amount.
	/// </summary>
	private void UpdateAmountLabels() {
		if (amountObjBonus != null && txtAmountBonus != null && amountObjBonus.gameObject.activeInHierarchy) {
			txtAmountBonus.text = string.Format("+{0}", txtAmount.text);
			int playerItemCount = Account.Instance.character.GetItemCount(sourceItemArchetypeID);
			txtAmount.text = playerItemCount.ToString();
			amountObj.SetVisible(playerItemCount > 0);
		}
	}

	public void SetRarity(int r, int maxR) {
		// A maximum rarity from 1 to the material count picks index maxR-1; e.g. 3 picks material
		// and colour 2.
		if (maxR <= rarityMaterials.Length && maxR > 0) {
			if (bgImg != null) {
				bgImg.material = rarityMaterials[maxR - 1];
			}
			if (sparkleImage != null) {
				sparkleImage.color = UIConfig.UIColor.RarityColors[maxR - 1];
			}
		} else if (rarityMaterials.Length > 0) {
			bgImg.material = rarityMaterials[0];
			if (sparkleImage != null) {
				sparkleImage.color = UIConfig.UIColor.RarityColors[0];
			}
		}

		if (rarityDisplay != null) {
			// Rarity display is hidden for a maximum of 0 or less, or when the last Reward set was
			// currency.
			if (maxR > 0 && _type != Reward.Type.currency) {
				rarityDisplay.gameObject.SetActive(true);
				rarityDisplay.SetRarity(r, maxR);
			} else {
				rarityDisplay.gameObject.SetActive(false);
			}
		}
		rarity = maxR;
	}

	public void EnableBadge(Reward r, bool ifAcquired = true) {
		// Both badge objects must exist; otherwise badges are left untouched.
		if ((itemBadgeObject == null || itemCraftBadgeObject == null)) {
			return;
		}
		// Only equipment or component item rewards change badges; for None, Equip and Craft at
		// most one badge ends up shown.
		if (r.type == Reward.Type.item) {
			if (r.itemType == ItemType.Equipment || r.itemType == ItemType.Component) {
				CrewNotificationManager.ItemUse itemUse = CrewNotificationManager.instance.ItemUsefulness(r.id, ifAcquired);
				switch (itemUse) {
					case CrewNotificationManager.ItemUse.None:
						itemBadgeObject.SetActive(false);
						itemCraftBadgeObject.SetActive(false);
						break;
					case CrewNotificationManager.ItemUse.Equip:
						itemBadgeObject.SetActive(true);
						itemCraftBadgeObject.SetActive(false);
						break;
					case CrewNotificationManager.ItemUse.Craft:
						itemBadgeObject.SetActive(false);
						itemCraftBadgeObject.SetActive(true);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Shows or hides the selection outline and starts or stops its pulse to match.
	/// </summary>
	public void TriggerSelect(bool isOn = false) {
		if (outlineGroup != null) {
			outlineGroup.SetVisible(isOn);
		}
		if (outlinePulse != null) {
			if (isOn) {
				outlinePulse.StartPulse();
			} else {
				outlinePulse.StopPulse(true);
			}
		}
	}

	public void AnimateAmount(int amount, float delay = 0.0f) {
		//animate text
		this.amount = 0;
		DOTween.To(() => {
			return this.amount;
		}, (newQty) => {
			this.amount = newQty;
		}, amount, 0.5f).SetDelay(delay);
	}

	public void AnimateFade(float delay = 0.0f, float aniTime = 0.33f) {
		//animate canvasGroup
		if (itemCanvas != null) {
			// Alpha is reset to 0 before the fade, so the tile is invisible until the delay ends.
			itemCanvas.alpha = 0.0f;
			DOTween.To(() => {
				return itemCanvas.alpha;
			}, (x) => {
				itemCanvas.alpha = x;
			}, 1.0f, aniTime).SetEase(Ease.InSine).SetDelay(delay);
		}
	}

	public float AnimateIn(float delay = 0.0f, float aniTime = 0.33f) {
		AnimateFade(delay, aniTime);
		//animate transition
		transform.localScale = new Vector3(0.01f, 0.01f);
		transform.DOScale(1.0f, aniTime + 0.1f).SetEase(Ease.OutBack).SetDelay(delay);
		// Returns when the fade ends; e.g. delay 0.66 and time 0.33 give 0.99.
		return aniTime + delay;
	}

	public float AnimatePunchIn(float delay = 0.0f, float aniTime = 0.33f) {
		AnimateFade(delay, aniTime);
		//animate punch
		transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.0f), aniTime, 10, 0.2f).SetEase(Ease.InSine).SetDelay(delay);
		return aniTime + delay;
	}

	/// For Adding Pop In Reward Items in withdrawal boxes
	public static void AddRewardsToRect(List<Reward> rewards, RectTransform rewardRoot, ItemDisplay rewardItem) {
		// Existing children are cleared, so calling again replaces the row rather than appending.
		rewardRoot.ClearChildren();
		for (int i = 0; i < rewards.Count; i++) {
			AddAnimatedReward(rewardRoot, rewards[i], rewardItem, i);
		}
	}

	public static void AddRewardsToRect(Reward[] rewards, RectTransform rewardRoot, ItemDisplay rewardItem) {
		rewardRoot.ClearChildren();
		for (int i = 0; i < rewards.Length; i++) {
			AddAnimatedReward(rewardRoot, rewards[i], rewardItem, i);
		}
	}

	/// <summary>
	/// Each copy is set with the default reward popup and scaled in after a delay of 0.33 s per
	/// index; e.g. index 2 starts at 0.66 s.
	/// </summary>
	private static void AddAnimatedReward(RectTransform rewardRoot, Reward reward, ItemDisplay rewardItem, int index) {
		var display = Instantiate(rewardItem);
		display.transform.SetParent(rewardRoot);
		display.transform.localScale = Vector3.one;
		display.Set(reward);
		display.transform.Reset();
		display.AnimateIn(0.33f * index, 0.33f);
	}

	/// <summary>
	/// Returns null when there is no claimed overlay, so callers must check before chaining on the
	/// tweener.
	/// </summary>
	public Tweener AnimateClaimed(float duration = 0.5f) {
		if (claimedObj != null) {
			return claimedObj.DOVisible(true, duration);
		}
		return null;
	}
}
