/*
 * Fills one store tile from a grid entry and turns its buttons into purchases or links. Set must
 * run first: it stores the grid entry, which every later step reads, and fills in images, texts,
 * info, the countdown and the reward list. It then hands the primary content, and any secondary
 * content, to SetPurchase. SetPurchase picks a label and a click handler per action type. Clicks
 * lead to an in-game purchase through a confirmation popup and a server message, a real-money
 * purchase through the payment delegate, or an entitlement redemption. The static callbacks then
 * unlock the UI and show result, failure, cancel or delay popups.
 */
using TalreRia.Payments;
using System;
using System.Collections;
using System.Collections.Generic;
using TalreRia;
using ST;
using UnityEngine;
using UnityEngine.UI;

public class StoreContentPrefab : MonoBehaviour
{
	/// <summary>
	/// One buy slot set up in the Inspector. SetPurchase overwrites purchaseSymbol with the content
	/// symbol, sometimes with the offer item's hash key appended. The click handlers read
	/// purchaseSymbol when they fire, not when they are added.
	/// </summary>
	[Serializable]
	public class StoreButton
	{
		public BuyButton buyBtn;

		public NotificationIcon notificationIcon;

		public string purchaseSymbol;

		public string linkType;

		public string currencyType;
	}

	[Header("UI")]
	public WebSprite image1;

	public WebSprite image2;

	public WebSprite image3;

	public ItemDisplay rewardItem;

	public TMPro.TextMeshProUGUI titleTxt;

	public TMPro.TextMeshProUGUI title2Txt;

	public TMPro.TextMeshProUGUI subTitleTxt;

	public CanvasGroup subTitleCanvas;

	public TMPro.TextMeshProUGUI subTitle2Txt;

	public TMPro.TextMeshProUGUI bonusTxt;

	public TMPro.TextMeshProUGUI bonus2Txt;

	public TMPro.TextMeshProUGUI bonus3Txt;

	public TMPro.TextMeshProUGUI bonus4Txt;

	public TMPro.TextMeshProUGUI vipText;

	public TMPro.TextMeshProUGUI durationTxt;

	public CanvasGroup durationCanvas;

	public Button mainBtn;

	public CanvasGroup purchaseCanvas;

	public Action reOpenAction;

	public GameObject offerDetailsContainer;

	public GameObject extraRewardObject;

	public GameObject packCalloutObject;

	public WebSprite rewardIcon;

	public RarityDisplay crewRarityDisplay;

	public TMPro.TextMeshProUGUI creditsOffterText;

	public TMPro.TextMeshProUGUI chronitonOffterText;

	public TMPro.TextMeshProUGUI specialRewardOffterText;

	public TMPro.TextMeshProUGUI crewNameOffterText;

	public TMPro.TextMeshProUGUI eventPackOffterText;

	public Toggle infoBtn;

	public TMPro.TextMeshProUGUI infoTxt;

	public VirtualList.AbstractVirtualList rewardsListRoot;

	public RectTransform rewardsListRootTransform;

	/// <summary>
	/// Index 0 serves the primary content and index 1 the secondary content. Set reaches index 0
	/// whenever there is a purchase action or no click action at all.
	/// </summary>
	[Header("Data")]
	public StoreButton[] storeButtons;

	public int purchaseLimit;

	public int discount;

	/// <summary>
	/// Keeps DurationCoroutine looping. UpdateDurationTime clears it once the offer timer
	/// completes, and the loop then ends after that tick.
	/// </summary>
	protected bool _updateTimes;

	protected Timestamp _timeStamp;

	/// <summary>
	/// Filled only for "link" click actions, from the part of the target before the first colon.
	/// GotoAndReturnLink switches on it.
	/// </summary>
	protected string _linkType;

	protected string _linkTarget;

	/// <summary>
	/// Name of the layout holding this tile. It picks the success handling for faction layouts and
	/// the expiry handling, and it is passed to three of the four purchase messages.
	/// </summary>
	protected string _parentLayoutName;

	protected TalreRia.StoreLayoutGrid _grid;

	protected int _index;

	/// <summary>
	/// Static, so an in-game purchase in flight on any tile blocks new ones on every tile.
	/// PurchaseItemOrOffer sets it, and it stays set until PurchaseSuccess or PurchaseFailure
	/// clears it.
	/// </summary>
	protected static bool _inPurchase = false;

	/// <summary>
	/// Two slots that match storeButtons 0 and 1. Set fills them when registering buttons with the
	/// tutorial manager, and OnDestroy deregisters any non-null slot.
	/// </summary>
	protected string[] _tutorialId = new string[2];

	public virtual void Set(TalreRia.StoreLayoutGrid incGrid, string parentLayoutName, int index = 0, Action reopen = null)
	{
		// Index, reopen callback and layout name are stored before the null check. They are kept
		// even when the content is missing and _grid is left as it was.
		_index = index;
		reOpenAction = reopen;
		_parentLayoutName = parentLayoutName;
		if (incGrid.primary_content == null)
		{
			return;
		}
		_grid = incGrid;
		if (rewardItem != null)
		{
			rewardItem.Set(_grid.primary_content);
		}
		SetImages();
		SetText();
		SetInfoText();
		// The countdown is hidden first. It is shown only when at least one second remains;
		// otherwise the expired state is applied at once. Content without an offer keeps it
		// hidden.
		if (durationCanvas != null)
		{
			durationCanvas.SetVisible(false);
			if (_grid.primary_content.offer != null)
			{
				if (_grid.primary_content.offer.timeSecondsRemain.SecondsFromNow >= 1f)
				{
					durationCanvas.SetVisible(true);
					durationTxt.text = _grid.primary_content.offer.timeSecondsRemain.FormatSecondsFromNow();
					_updateTimes = true;
					StartCoroutine(DurationCoroutine());
				}
				else
				{
					SetExpiredState();
				}
			}
		}
		if (_grid.primary_click_action != null)
		{
			if (_grid.primary_click_action.action == "purchase")
			{
				SetPurchase(_grid.primary_content, storeButtons[0]);
				// Tutorial ID example: symbol "pack_a" at index 2 gives "store:pack_a_2". The
				// index keeps IDs apart when the same symbol appears in several tiles.
				_tutorialId[0] = "store:" + _grid.primary_content.symbol + "_" + _index.ToString();
				SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.RegisterTutorialID(_tutorialId[0], storeButtons[0].buyBtn.gameObject);
				if (_grid.secondary_content != null)
				{
					SetPurchase(_grid.secondary_content, storeButtons[1]);
					_tutorialId[1] = "store:" + _grid.secondary_content.symbol + "_" + _index.ToString();
					SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.RegisterTutorialID(_tutorialId[1], storeButtons[1].buyBtn.gameObject);
				}
				else if (storeButtons.Length > 1)
				{
					// With no secondary content, the second button, if the prefab has one, is
					// hidden so it cannot show stale data.
					storeButtons[1].buyBtn.gameObject.SetActive(false);
				}
				// The tile body stops taking clicks, so only the buy buttons act on purchase
				// tiles.
				mainBtn.enabled = false;
			}
			else if (_grid.primary_click_action.action == "link")
			{
				// Splits at the first colon. "SpecialOfferPanel:sale" gives type
				// "SpecialOfferPanel" and target "sale"; "a:b:c" gives "a" and "b:c", because
				// later colons stay in the target.
				_linkType = _grid.primary_click_action.target.Substring(0, _grid.primary_click_action.target.IndexOf(':'));
				_linkTarget = _grid.primary_click_action.target.Substring(_grid.primary_click_action.target.IndexOf(':') + 1);
				if (purchaseCanvas != null)
				{
					purchaseCanvas.gameObject.SetActive(false);
				}
				// Clearing first keeps repeated Set calls from stacking several GotoLink handlers
				// on the main button.
				mainBtn.onClick.RemoveAllListeners();
				mainBtn.onClick.AddListener(GotoLink);
			}
		}
		else
		{
			// With no click action, the content is marked locked, which makes SetPurchase show a
			// disabled locked button. This writes into the grid's content object itself.
			_grid.primary_content.locked = true;
			SetPurchase(_grid.primary_content, storeButtons[0]);
		}
		// The reward list is filled only for offers with at least one game item; otherwise it
		// keeps whatever it showed before.
		if (_grid.primary_content.offer != null && _grid.primary_content.offer.gameItems != null && _grid.primary_content.offer.gameItems.Count > 0)
		{
			SetAdaptiveOfferRewards();
		}
	}

	/// <summary>
	/// image1 always takes the primary image. image2 and image3 are hidden when their image
	/// reference is null. Nothing here turns a hidden image back on.
	/// </summary>
	protected void SetImages()
	{
		if ((UnityEngine.Object)image1 != (UnityEngine.Object)null)
		{
			image1.ImageRef = _grid.primary_content.image;
		}
		if ((UnityEngine.Object)image2 != (UnityEngine.Object)null)
		{
			if (_grid.primary_content.image_2 == null)
			{
				image2.gameObject.SetActive(false);
			}
			else
			{
				image2.ImageRef = _grid.primary_content.image_2;
			}
		}
		if ((UnityEngine.Object)image3 != (UnityEngine.Object)null)
		{
			if (_grid.primary_content.image_3 == null)
			{
				image3.gameObject.SetActive(false);
			}
			else
			{
				image3.ImageRef = _grid.primary_content.image_3;
			}
		}
	}

	protected void SetText()
	{
		// When both title and subtitle are null and both fields exist, the reward's name and
		// flavor are used. They come from the game item for "game_item" content or from the
		// offer's item for "offer" content. Other action types leave the two fields as they were.
		StoreLayoutGridContent primary_content = _grid.primary_content;
		if (titleTxt != null && subTitleTxt != null)
		{
			if (primary_content.title == null && primary_content.subtitle == null)
			{
				Reward reward = null;
				if (primary_content != null && primary_content.action_type == "game_item")
				{
					reward = primary_content.gameItem;
				}
				else if (primary_content != null && primary_content.action_type == "offer")
				{
					reward = primary_content.offer.gameItem;
				}
				if (reward != null)
				{
					titleTxt.gameObject.SetActive(true);
					subTitleTxt.gameObject.SetActive(true);
					titleTxt.text = reward.fullName;
					subTitleTxt.text = reward.flavor;
				}
			}
			else
			{
				// Either string may still be null here, in which case DisplayText hides that
				// field.
				DisplayText(titleTxt, primary_content.title);
				DisplayText(subTitleTxt, primary_content.subtitle);
			}
		}
		else
		{
			DisplayText(titleTxt, primary_content.title);
			DisplayText(subTitleTxt, primary_content.subtitle);
		}
		// These fields all go through DisplayText, so each one is shown or hidden by whether its
		// string is null.
		DisplayText(title2Txt, primary_content.title_2);
		DisplayText(subTitle2Txt, primary_content.subtitle_2);
		DisplayText(bonusTxt, primary_content.bonus_text);
		DisplayText(bonus2Txt, primary_content.bonus_text_2);
		DisplayText(bonus3Txt, primary_content.bonus_text_3);
		DisplayText(bonus4Txt, primary_content.bonus_text_4);
	}

	/// <summary>
	/// A missing field is ignored. A null string hides the field, and for the subtitle also its
	/// canvas. An empty string still shows the field with no text.
	/// </summary>
	protected void DisplayText(TMPro.TextMeshProUGUI txt, string str)
	{
		if (txt != null)
		{
			if (str == null)
			{
				txt.gameObject.SetActive(false);
				if (txt == subTitleTxt && subTitleCanvas != null)
				{
					subTitleCanvas.SetVisible(false);
				}
			}
			else
			{
				txt.gameObject.SetActive(true);
				txt.text = str;
			}
		}
	}

	/// <summary>
	/// The info toggle is shown only for non-empty info text. In the else branch only the toggle is
	/// hidden, not infoTxt.
	/// </summary>
	protected void SetInfoText()
	{
		if (infoBtn != null)
		{
			StoreLayoutGridContent primary_content = _grid.primary_content;
			if (primary_content.info_text != null && primary_content.info_text.Length > 0)
			{
				infoBtn.gameObject.SetActive(true);
				infoTxt.gameObject.SetActive(true);
				infoTxt.text = primary_content.info_text;
			}
			else
			{
				infoBtn.gameObject.SetActive(false);
			}
		}
	}

	protected virtual void PurchaseSuccess(NetMsg.Response response, string purchaseSymbol, string stuffType, Cost purchaseCost, int purchasesAvail)
	{
		// Reads the server response into an ephemeral response whose rewards.loot list drives both
		// display paths.
		UIMgr.Instance.IsUILocked = false;
		Rewards.EphemeralResponse ephemeralResponse = new Rewards.EphemeralResponse();
		response.DeserializeInto(ephemeralResponse);
		// Layouts whose name contains "faction_layout" skip the results panel. The first loot
		// entry is shown as a floating reward, starting from the reward item's position, and then
		// the tile is reopened. Without a reopen callback nothing is shown, though the purchase
		// flag is still cleared.
		if (_parentLayoutName.Contains("faction_layout"))
		{
			_inPurchase = false;
			if (reOpenAction != null)
			{
				Vector3 position = rewardItem.transform.position;
				// GetComponentInParent checks the object itself first, so this is this tile's own
				// transform.
				Vector3 position2 = GetComponentInParent<Transform>().position;
				SpecialRewardPopup.Get().ShowReward(ephemeralResponse.rewards.loot[0], position, position2, 2f, null);
				reOpenAction();
			}
		}
		else
		{
			// Copied into locals so the panel callback uses the values from the moment of success,
			// even if Set runs again before the panel opens.
			string parentName = _parentLayoutName;
			Action onContinue = reOpenAction;
			UIMgr.Instance.EnsurePanel(delegate(PurchaseResultsPanel panel)
			{
				panel.onContinue = onContinue;
				panel.parentLayoutName = parentName;
				panel.purchaseResults = ephemeralResponse.rewards.loot;
				panel.purchaseSymbol = purchaseSymbol;
				panel.stuffType = stuffType;
				panel.purchaseCost = purchaseCost;
				panel.purchasesAvailable = purchasesAvail;
				panel.Open();
			});
			_inPurchase = false;
		}
	}

	/// <summary>
	/// Static so the payment and entitlement callbacks can call it without an instance. It marks
	/// the real-money purchase complete, unlocks the UI and closes the offer and currency store
	/// panels.
	/// </summary>
	public static void PurchaseCurrencySuccess(string symbol)
	{
		TalreRia.CommerceInfo.RMTComplete();
		UIMgr.Instance.IsUILocked = false;
		UIMgr.Instance.ClosePanel<SpecialOfferPanel>();
		UIMgr.Instance.ClosePanel<CurrencyStorePanel>();
	}

	public static void PurchaseCurrencyFailure(string symbol)
	{
		// Closes the loading panel that RMTPurchase opened, then shows a generic failure. Account
		// id, local time, symbol and a fixed method tag are appended to the message.
		UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();
		ConfirmationPopupPanel.Build().TTitle("PurchaseFailed").TMessage("PurchaseFailureUnknown", "\n\nDBID:" + Account.Instance.dbid + "\nTime:" + DateTime.Now + "\nSymbol: " + symbol + "\nMethod: PCF")
			.UseBigConfirm()
			.Show();
	}

	public static void PurchaseCurrencyCancelled(string symbol)
	{
		// Same pattern as the failure case: closes the loading panel, then shows a cancel notice.
		UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();
		ConfirmationPopupPanel.Build().TTitle("PurchaseCancelled").TMessage("PurchaseCancelMessage")
			.UseBigConfirm()
			.Show();
	}

	public static void PurchaseCurrencyDelayed(string symbol)
	{
		// Closes the loading panel and tells the player the purchase is pending rather than
		// failed.
		UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();
		ConfirmationPopupPanel.Build().TTitle("PurchaseDelayed").TMessage("PurchaseDelayedMessage")
			.UseBigConfirm()
			.Show();
	}

	public static void PurchaseFailure(NetMsg.Response error, string purchaseSymbol)
	{
		// The error's raw request bytes are parsed as JSON and merged into a fresh fail response.
		// If they do not parse to a dictionary, ecode keeps its default and the generic failure
		// popup is used.
		PurchaseFailResponse purchaseFailResponse = new PurchaseFailResponse();
		IDictionary<string, object> dictionary = SmallerJSON.Json.Deserialize(error.rawRequest.bytes) as IDictionary<string, object>;
		if (dictionary != null)
		{
			JsonSerializable.Deserialize(purchaseFailResponse, dictionary, JsonSerializable.ListMode.kMerge);
		}
		// Error code 300 gets its own popup. With real-money purchases enabled, it shows a "get
		// more" text and opens the currency store on confirm; otherwise it shows the beta text and
		// confirm only closes.
		if (purchaseFailResponse.ecode == 300)
		{
			string text = (!Account.Instance.RmtEnabled()) ? LanguageManager.Get("DilithiumShortageBetaMessage") : LanguageManager.Get("DilithiumGetMore");
			ConfirmationPopupPanel.Build().TTitle("DilithiumShortage").Message(text)
				.UseBigConfirm()
				.ConfirmText(LanguageManager.Get("Okay"))
				.OnConfirm(delegate
				{
					if (Account.Instance.RmtEnabled())
					{
						CurrencyStorePanel.OpenCurrency();
					}
				})
				.Show();
		}
		else
		{
			ConfirmationPopupPanel.Build().TTitle("PurchaseFailed").TMessage("PurchaseFailureUnknown")
				.UseBigConfirm()
				.Show();
		}
		// Cleared on every failure path so the next purchase can start.
		_inPurchase = false;
	}

	protected void PurchaseItemOrOffer(string symbol, bool useEntitlement, string stuffType, Cost purchaseCost, int purchasesAvail)
	{
		// The static flag drops clicks while any in-game purchase is pending. The type string
		// picks one of four server messages, all sharing the same success and failure handlers.
		if (!_inPurchase)
		{
			_inPurchase = true;
			if (stuffType == "item_bundle")
			{
				CommerceMessages.ExecuteItemBundlePurchase(symbol, useEntitlement, _parentLayoutName, delegate(NetMsg.Response response)
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, delegate(NetMsg.Response error)
				{
					PurchaseFailure(error, symbol);
				});
			}
			else if (stuffType == "offer")
			{
				CommerceMessages.ExecuteDirectOfferPurchase(symbol, useEntitlement, _parentLayoutName, delegate(NetMsg.Response response)
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, delegate(NetMsg.Response error)
				{
					PurchaseFailure(error, symbol);
				});
			}
			else if (stuffType == "game_item")
			{
				CommerceMessages.ExecuteGameItemPurchase(symbol, useEntitlement, _parentLayoutName, delegate(NetMsg.Response response)
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, delegate(NetMsg.Response error)
				{
					PurchaseFailure(error, symbol);
				});
			}
			else if (stuffType == "offerV2")
			{
				// The offerV2 message is the only one sent without the parent layout name.
				CommerceMessages.ExecuteOfferV2Purchase(symbol, useEntitlement, delegate(NetMsg.Response response)
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, delegate(NetMsg.Response error)
				{
					PurchaseFailure(error, symbol);
				});
			}
		}
	}

	/// <summary>
	/// Only the "SpecialOfferPanel" link type opens anything, using the parsed target as the
	/// layout; any other type returns null.
	/// </summary>
	public IPanelFuture GotoAndReturnLink()
	{
		switch (_linkType)
		{
		case "SpecialOfferPanel":
			return SpecialOfferPanel.OpenLayout(_linkTarget);
		default:
			return null;
		}
	}

	/// <summary>
	/// Wraps GotoAndReturnLink in a void method so it can be added as a button click listener.
	/// </summary>
	public void GotoLink()
	{
		GotoAndReturnLink();
	}

	protected void GiftDirectItem(string symbol)
	{
		// Acts only when the account holds the "gift_direct_game_item:" entitlement for this
		// symbol. It redeems the entitlement, and the currency handlers then close the store
		// panels on success.
		if (Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + symbol))
		{
			CommerceMessages.ExecuteEntitlementCurrencyPurchase(symbol, delegate(NetMsg.Response a)
			{
				PurchaseCurrencySuccess(symbol);
			}, delegate(NetMsg.Response a)
			{
				PurchaseCurrencyFailure(symbol);
			});
		}
	}

	protected void RMTPurchase(string listingSymbol, string skuSymbol, string description, bool useCoupon = false)
	{
		// The loading panel is opened first. The failure, cancel and delay handlers close it; the
		// success handler unlocks the UI and closes the store panels.
		UIMgr.Instance.GotoPanel(typeof(LoadingServerPanel));
		PaymentDelegate.startPurchase(listingSymbol, skuSymbol, delegate(TalreRia.Payments.CompletedTransaction completedTransaction)
		{
			PurchaseCurrencySuccess(listingSymbol);
		}, delegate(ErrorCode failureErrorCode)
		{
			PurchaseCurrencyFailure(listingSymbol);
		}, delegate
		{
			PurchaseCurrencyCancelled(listingSymbol);
		}, delegate
		{
			PurchaseCurrencyDelayed(listingSymbol);
		}, useCoupon);
	}

	protected void DisplayPurchasePopup(string symbol, int amount, string currency, string stuffType, int availForPurchase)
	{
		// A "coupon" type or a granted gift entitlement makes the purchase free. Then there is no
		// cost and the available count is forced to 1.
		bool useEntitlement = stuffType == "coupon";
		useEntitlement = (useEntitlement || Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + symbol));
		// Example: amount 500, availability 3 and no entitlement give a 500 cost and 3 purchases.
		// With an entitlement, the cost is null and the count is 1.
		Cost cost = (!useEntitlement) ? new Cost(amount, CurrencyUtils.FromString(currency)) : null;
		int purchasesAvail = (cost == null) ? 1 : availForPurchase;
		PurchasePopupPanel.Build().Cost(cost).OnCompletion(delegate
		{
			PurchaseItemOrOffer(symbol, useEntitlement, stuffType, cost, purchasesAvail);
		})
			.Show();
	}

	protected virtual void OnDestroy()
	{
		// The exists check keeps deregistration from touching the tutorial manager once it is
		// gone.
		for (int i = 0; i < _tutorialId.Length; i++)
		{
			if (_tutorialId[i] != null && !string.IsNullOrEmpty(_tutorialId[i]) && SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.exists)
			{
				SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.DeregisterTutorialID(_tutorialId[i]);
			}
		}
	}

	protected virtual void SetPurchase(StoreLayoutGridContent content, StoreButton purchaseButton)
	{
		// Resets the badge, the symbol and the vip text first. The locked check comes before any
		// action type, so locked content never gets a click handler here.
		purchaseButton.notificationIcon.SetCount(0);
		purchaseButton.purchaseSymbol = content.symbol;
		if (vipText != null)
		{
			vipText.gameObject.SetActive(false);
		}
		if (content.locked)
		{
			// Locked: the button is disabled, and the subtitle shows the prerequisite's fail
			// message, or a data error when there is none, in orange.
			purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_locked_button"));
			purchaseButton.buyBtn.button.interactable = false;
			if (content.lock_prereq != null)
			{
				subTitleTxt.text = content.lock_prereq.failMessage;
			}
			else
			{
				subTitleTxt.text = LanguageManager.Get("StoreDataError");
			}
			subTitleTxt.color = UIConfig.UIColor.HighlightOrange;
			subTitleTxt.gameObject.SetActive(true);
		}
		else if (content.action_type == "item_bundle")
		{
			CurrencyAmount bundleCost = content.bundle.cost;
			// When gift entitlements are granted for this bundle, the button reads free and the
			// badge shows their count. The click still goes through DisplayPurchasePopup, which
			// detects the entitlement itself.
			int grantedCount = Account.Instance.entitlements.CountGranted("gift_direct_game_item", purchaseButton.purchaseSymbol);
			if (grantedCount > 0)
			{
				purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchaseButton.notificationIcon.SetCount(grantedCount);
				purchaseButton.buyBtn.button.interactable = true;
			}
			else
			{
				purchaseButton.buyBtn.Set(content.info, new Cost(bundleCost.amount, CurrencyUtils.FromString(bundleCost.currency_type)));
				purchaseButton.buyBtn.button.interactable = true;
			}
			purchaseButton.buyBtn.button.onClick.AddListener(delegate
			{
				// int.MaxValue is passed because bundles carry no purchase limit here.
				DisplayPurchasePopup(purchaseButton.purchaseSymbol, bundleCost.amount, bundleCost.currency_type, content.action_type, int.MaxValue);
			});
		}
		else if (content.action_type == "offer")
		{
			// Checks run in order: gift entitlement, sold out (purchase_avail 0), in-game cost,
			// then real-money price from the store. The first match wins.
			CurrencyAmount offerCost = content.offer.cost;
			if (bonusTxt != null)
			{
				SetObtainText(content.offer.currency_bundle, bonusTxt, "vip", content.bonus_text, vipText, content.info);
			}
			if (Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + purchaseButton.purchaseSymbol))
			{
				purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchaseButton.buyBtn.button.interactable = true;
				purchaseButton.buyBtn.button.onClick.AddListener(delegate
				{
					GiftDirectItem(purchaseButton.purchaseSymbol);
				});
			}
			else if (content.offer.purchase_avail == 0)
			{
				purchaseButton.buyBtn.button.interactable = false;
				purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_purchased_button"));
			}
			else if (offerCost != null)
			{
				purchaseButton.buyBtn.Set(content.info, new Cost(offerCost.amount, CurrencyUtils.FromString(offerCost.currency_type)));
				purchaseButton.buyBtn.button.interactable = true;
				if (content.offer.gameItem != null)
				{
					// Example: offer "offer_x" with item hash key "abc" becomes "offer_x:abc".
					// This longer symbol goes to the popup and the server.
					purchaseButton.purchaseSymbol = purchaseButton.purchaseSymbol + ":" + content.offer.gameItem.hashKey;
				}
				purchaseButton.buyBtn.button.onClick.AddListener(delegate
				{
					DisplayPurchasePopup(purchaseButton.purchaseSymbol, offerCost.amount, offerCost.currency_type, content.action_type, content.offer.purchase_avail);
				});
			}
			else
			{
				// Without an in-game cost, the price comes from the payment store under the
				// offer's currency bundle id. A missing or empty price leaves the button locked
				// and disabled.
				PurchasableItem purchasableItem = PaymentDelegate.GetPurchasableItemById(content.offer.currency_bundle);
				if (purchasableItem != null && purchasableItem.localizedPriceString != null && purchasableItem.localizedPriceString != string.Empty)
				{
					purchaseButton.buyBtn.Set(purchasableItem.localizedPriceString);
					purchaseButton.buyBtn.button.onClick.AddListener(delegate
					{
						RMTPurchase(purchaseButton.purchaseSymbol, content.offer.currency_bundle, titleTxt.text);
					});
					purchaseButton.buyBtn.button.interactable = true;
				}
				else
				{
					purchaseButton.buyBtn.button.interactable = false;
					purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_locked_button"));
				}
			}
		}
		else if (content.action_type == "currency_bundle")
		{
			// The title shows the bundle's "premium_purchasable" amount. The bonus line shows its
			// "vip" amount, with the subtitle getting the account's bonus for that amount. The
			// symbol is passed as both listing and store id.
			SetObtainText(content.symbol, titleTxt, "premium_purchasable", content.title);
			SetObtainText(content.symbol, bonusTxt, "vip", content.bonus_text, subTitleTxt, content.subtitle);
			if (Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + purchaseButton.purchaseSymbol))
			{
				purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchaseButton.buyBtn.button.onClick.AddListener(delegate
				{
					GiftDirectItem(purchaseButton.purchaseSymbol);
				});
			}
			else
			{
				PurchasableItem purchasableItem = PaymentDelegate.GetPurchasableItemById(purchaseButton.purchaseSymbol);
				if (purchasableItem != null && !string.IsNullOrEmpty(purchasableItem.localizedPriceString))
				{
					purchaseButton.buyBtn.Set(purchasableItem.localizedPriceString);
					purchaseButton.buyBtn.button.interactable = true;
					purchaseButton.buyBtn.button.onClick.AddListener(delegate
					{
						RMTPurchase(purchaseButton.purchaseSymbol, purchaseButton.purchaseSymbol, titleTxt.text);
					});
				}
				else
				{
					purchaseButton.buyBtn.Set(string.Empty);
					purchaseButton.buyBtn.button.interactable = false;
				}
			}
		}
		else if (content.action_type == "game_item")
		{
			// The popup is given the game item's hash key instead of the content symbol, and the
			// subtitle is always hidden for this type.
			CurrencyAmount itemCost = content.cost;
			int grantedCount = Account.Instance.entitlements.CountGranted("gift_direct_game_item", purchaseButton.purchaseSymbol);
			if (grantedCount > 0)
			{
				purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchaseButton.buyBtn.button.interactable = true;
			}
			else
			{
				purchaseButton.buyBtn.Set(content.info, new Cost(itemCost.amount, CurrencyUtils.FromString(itemCost.currency_type)));
				purchaseButton.buyBtn.button.interactable = true;
			}
			subTitleTxt.gameObject.SetActive(false);
			purchaseButton.buyBtn.button.onClick.AddListener(delegate
			{
				DisplayPurchasePopup(content.gameItem.hashKey, itemCost.amount, itemCost.currency_type, content.action_type, int.MaxValue);
			});
		}
		else if (content.action_type == "offerV2")
		{
			// A currency bundle on the offer means real money; otherwise the offer is paid in
			// in-game currency.
			if (content.offer.currency_bundle != null)
			{
				SetRealMoneyBuyButton(purchaseButton, content);
			}
			else
			{
				SetInGameCurrencyBuyButton(purchaseButton, content);
			}
		}
	}

	/// <summary>
	/// A real-money button needs a non-empty store price. A coupon cost shows a free label, and
	/// useCoupon is passed to the payment flow, which uses the store item's id as the SKU.
	/// </summary>
	private void SetRealMoneyBuyButton(StoreButton purchaseButton, StoreLayoutGridContent content)
	{
		PurchasableItem purchasableItem = PaymentDelegate.GetPurchasableItemById(content.offer.currency_bundle);
		if (purchasableItem != null && purchasableItem.localizedPriceString != null && purchasableItem.localizedPriceString != string.Empty)
		{
			CurrencyAmount cost = content.offer.cost;
			bool useCoupon = false;
			if (cost != null && cost.IsCoupon())
			{
				SetCouponBuyButton(purchaseButton, cost);
				useCoupon = true;
			}
			else
			{
				purchaseButton.buyBtn.button.interactable = true;
				purchaseButton.buyBtn.Set(purchasableItem.localizedPriceString);
			}
			purchaseButton.buyBtn.button.onClick.AddListener(delegate
			{
				RMTPurchase(purchaseButton.purchaseSymbol, purchasableItem.Id, titleTxt.text, useCoupon);
			});
		}
		else
		{
			purchaseButton.buyBtn.button.interactable = false;
			purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_locked_button"));
		}
	}

	/// <summary>
	/// A missing cost only logs an error and leaves the button with no handler. A coupon cost shows
	/// a free label; both cases open the confirmation popup on click.
	/// </summary>
	private void SetInGameCurrencyBuyButton(StoreButton purchaseButton, StoreLayoutGridContent content)
	{
		CurrencyAmount cost = content.offer.cost;
		if (cost == null)
		{
			Debug.LogError("SetInGameCurrencyBuyButton: No cost found for offer.");
			return;
		}
		if (cost.IsCoupon())
		{
			SetCouponBuyButton(purchaseButton, cost);
		}
		else
		{
			purchaseButton.buyBtn.Set(content.info, new Cost(cost.amount, CurrencyUtils.FromString(cost.currency_type)));
			purchaseButton.buyBtn.button.interactable = true;
		}
		purchaseButton.buyBtn.button.onClick.AddListener(delegate
		{
			DisplayPurchasePopup(purchaseButton.purchaseSymbol, cost.amount, cost.currency_type, content.action_type, content.offer.purchase_avail);
		});
	}

	/// <summary>
	/// The badge shows the coupon amount, so a cost of 2 reads free with a 2 badge.
	/// </summary>
	private void SetCouponBuyButton(StoreButton purchaseButton, CurrencyAmount cost)
	{
		purchaseButton.buyBtn.button.interactable = true;
		purchaseButton.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
		purchaseButton.notificationIcon.SetCount(cost.amount);
	}

	/// <summary>
	/// Looks up the first server-config bundle with this symbol, then the first obtain entry of the
	/// given currency type. An amount of 0 hides txt; otherwise outputTxt is formatted with it,
	/// e.g. "+{0}" with 50 gives "+50". For "vip", secondaryTxt gets the account's bonus for that
	/// amount, hidden when it is 0. With no matching bundle or type, nothing changes.
	/// </summary>
	protected void SetObtainText(string currency_bundle, TMPro.TextMeshProUGUI txt, string currency_type, string outputTxt, TMPro.TextMeshProUGUI secondaryTxt = null, string secondaryStr = null)
	{
		if (txt != null)
		{
			CommerceConfig commerce = ConfigFromServer.Instance.platform.commerce;
			List<CurrencyBundle> currencyBundles = commerce.currencyBundles;
			for (int i = 0; i < currencyBundles.Count; i++)
			{
				if (!(currencyBundles[i].symbol == currency_bundle))
				{
					continue;
				}
				CurrencyAmount[] obtain = currencyBundles[i].obtain;
				for (int j = 0; j < obtain.Length; j++)
				{
					if (!(obtain[j].currency_type == currency_type))
					{
						continue;
					}
					if (obtain[j].amount == 0)
					{
						txt.gameObject.SetActive(false);
						break;
					}
					txt.gameObject.SetActive(true);
					txt.text = string.Format(outputTxt, obtain[j].amount);
					if (currency_type == "vip")
					{
						int bonus = Account.Instance.BonusDilithium(obtain[j].amount);
						if (secondaryTxt != null)
						{
							if (bonus == 0)
							{
								secondaryTxt.gameObject.SetActive(false);
							}
							else
							{
								secondaryTxt.text = string.Format(secondaryStr, bonus);
							}
						}
					}
					break;
				}
				// Stops after the first bundle with this symbol, even when it lacks the currency
				// type.
				break;
			}
		}
	}

	protected void SetAdaptiveOfferRewards()
	{
		// Old children are cleared before the new source is set, so entries from an earlier Set do
		// not linger.
		rewardsListRootTransform.ClearChildren();
		rewardsListRoot.SetSource(new VirtualList.SimpleSource<Reward, OfferListItem>(_grid.primary_content.offer.gameItems));
	}

	protected void SetExpiredState()
	{
		// The effect depends on the layout: mini offers hide the HUD special-offer group and clear
		// its featured flag, mini adaptive hides the adaptive group, and the special offer layout
		// disables button 0 with "Expired". Other layouts are left unchanged.
		if (_parentLayoutName == "mini_offers")
		{
			HUD hud = UIMgr.Instance.FindPanel<HUD>();
			if (hud != null)
			{
				hud.featuredOfferIsActive = false;
				hud.specialOfferGroup.SetVisible(false);
			}
		}
		if (_parentLayoutName == "mini_adaptive")
		{
			HUD hud = UIMgr.Instance.FindPanel<HUD>();
			if (hud != null)
			{
				hud.adaptiveOfferGroup.SetVisible(false);
			}
		}
		if (_parentLayoutName == "store_layout_special_offer")
		{
			storeButtons[0].buyBtn.button.interactable = false;
			storeButtons[0].buyBtn.Set("Expired");
		}
	}

	protected void UpdateDurationTime()
	{
		// While running, each tick rewrites the remaining time wrapped in an orange rich-text tag.
		// Once the timer completes, the flag is cleared so the expired state is applied only once.
		if (_updateTimes)
		{
			if (!_grid.primary_content.offer.timeSecondsRemain.IsComplete)
			{
				durationTxt.text = "<color=orange>" + _grid.primary_content.offer.timeSecondsRemain.FormatSecondsFromNow() + "</color>";
				return;
			}
			_updateTimes = false;
			SetExpiredState();
		}
	}

	protected IEnumerator DurationCoroutine()
	{
		// Waits one second before each update, so the orange text first appears one second after
		// Set. Unity stops the coroutine if this object is disabled or destroyed.
		while (_updateTimes)
		{
			yield return Yielders.Seconds(1f);
			UpdateDurationTime();
		}
	}
}
