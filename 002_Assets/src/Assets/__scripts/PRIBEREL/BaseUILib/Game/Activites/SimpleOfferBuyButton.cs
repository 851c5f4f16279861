/*
 * Presents a purchase button for one commerce listing and runs the purchase. Set stores the
 * listing and fills the price label. A click opens a confirmation popup, and on confirm the price
 * type picks either a platform store purchase or a direct server offer purchase. A static flag
 * shared by every instance blocks a second purchase until a result handler clears it; the static
 * handlers also unlock the UI and show result popups. OnIAPSuccess is raised only after a
 * successful store purchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZentaLor.Payments;
using static ZentaLor.Payments.CommerceService;
using TMPro;

namespace Game.Activities {
    public class SimpleOfferBuyButton : MonoBehaviour {
        [SerializeField()]
        TextMeshProUGUI _buttonText;
        [SerializeField()]
        UnityEngine.UI.Button _button;

        /// <summary>
        /// Raised only from the store purchase path, after PurchaseCurrencySuccess has run.
        /// </summary>
        public event Action OnIAPSuccess;

        /// <summary>
        /// Because this is static, every button ignores confirmations while any button is
        /// mid-purchase.
        /// </summary>
        private static bool _inPurchase = false;

        void Start()
        {
            // The click path reads _listing, so Set must run before the first confirmed click.
            _button.onClick.AddListener(OnClick);
        }

        PlayerListingView _listing;
        public void Set(PlayerListingView listing)
        {
            _listing = listing;

            // Only "sku" prices set the label, using the store item's localized price.
            // "in_game_currency" leaves the text as it is, and any other type throws.
            switch(_listing.offer.price.type)
            {
                case "sku":
                    TalreRia.Payments.PurchasableItem purchasableItem = TalreRia.Payments.PaymentDelegate.GetPurchasableItemById(listing.offer.price.symbol);
                    _buttonText.text = purchasableItem.localizedPriceString;
                    break;
                case "in_game_currency":
                    break;
                default:
                    throw new Exception("Unknown price type: " + _listing.offer.price.type);
            }
        }

        private void OnClick()
        {
            ConfirmationPopupPanel.Build()
                .Title(LanguageManager.Get("ConfirmPurchaseHeader"))
                .Message(LanguageManager.Get("ConfirmPurchaseMessage"))
                .OnConfirm(OnConfirmPurchase)
                .Show();
        }

        private void OnConfirmPurchase()
        {
            // Confirmations that arrive during a running purchase are dropped, not queued.
            if(!_inPurchase)
            {
                _inPurchase = true;

                switch (_listing.offer.price.type)
                {
                    case "sku":
                        PurchaseIAP();
                        break;
                    case "in_game_currency":
                        PurchaseDirect();
                        break;
                    default:
                        throw new Exception("Unknown price type: " + _listing.offer.price.type);
                }
            }
        }

        private void PurchaseIAP()
        {
            // The UI stays locked until one of the four store callbacks runs; each of them unlocks
            // it and clears the flag.
            UIMgr.Instance.IsUILocked = true;
            TalreRia.Payments.PaymentDelegate.startPurchase(_listing.symbol,
                                                                _listing.offer.price.symbol,
                                                                completedTransaction => {
                                                                    // Success handling runs before subscribers are
                                                                    // notified, so the UI is already unlocked when
                                                                    // OnIAPSuccess fires.
                                                                    PurchaseCurrencySuccess(_listing.symbol);
                                                                    if (OnIAPSuccess != null)
                                                                    {
                                                                        OnIAPSuccess();
                                                                    }
                                                                },
                                                                failureErrorCode => {
                                                                    PurchaseCurrencyFailure(_listing.symbol);
                                                                },
                                                                () => {
                                                                    PurchaseCurrencyCancelled(_listing.symbol);
                                                                },
                                                                () => {
                                                                    PurchaseCurrencyDelayed(_listing.symbol);
                                                                },
                                                                false);
        }
        
        private void PurchaseDirect()
        {
            // On a server response, OnPurchaseComplete unlocks the UI and clears the flag. Errors
            // are passed to Debug.Log.
            CommerceMessages.ExecuteOfferV2Purchase(
                _listing.symbol,
                false,
                response => {
                    OnPurchaseComplete();
                }, 
                Debug.Log);
        }

        private void OnPurchaseComplete()
        {
            UIMgr.Instance.IsUILocked = false;
            _inPurchase = false;
        }

        public static void PurchaseCurrencySuccess(string symbol)
        {
            // Reports the completed real-money transaction before unlocking.
            TalreRia.CommerceInfo.RMTComplete();

            UIMgr.Instance.IsUILocked = false;
            _inPurchase = false;
        }

        public static void PurchaseCurrencyFailure(string symbol)
        {
            UIMgr.Instance.IsUILocked = false;
            _inPurchase = false;

            // The localized failure message gets the account dbid, the local time, the symbol and
            // a method tag appended.
            ConfirmationPopupPanel.Build()
                .TTitle("PurchaseFailed")
                .TMessage("PurchaseFailureUnknown", "\n\nDBID:" + Account.Instance.dbid + "\nTime:" + DateTime.Now + "\nSymbol: " + symbol + "\nMethod: PCF")
                .UseBigConfirm(true)
                .Show();
        }

        public static void PurchaseCurrencyCancelled(string symbol)
        {
            UIMgr.Instance.IsUILocked = false;
            _inPurchase = false;

            ConfirmationPopupPanel.Build()
                .TTitle("PurchaseCancelled")
                .TMessage("PurchaseCancelMessage")
                .UseBigConfirm(true)
                .Show();
        }

        public static void PurchaseCurrencyDelayed(string symbol)
        {
            UIMgr.Instance.IsUILocked = false;
            _inPurchase = false;

            ConfirmationPopupPanel.Build()
                .TTitle("PurchaseDelayed")
                .TMessage("PurchaseDelayedMessage")
                .UseBigConfirm(true)
                .Show();
        }

        public static void PurchaseFailure(NetMsg.Response error, string purchaseSymbol)
        {
            TalreRia.PurchaseFailResponse erroData = new TalreRia.PurchaseFailResponse();

            // Parses the raw request bytes as JSON. They are merged into erroData only when they
            // decode to an object.
            var dict = SmallerJSON.Json.Deserialize(error.rawRequest.bytes) as IDictionary<string, object>;
            if(dict != null)
            {
                JsonSerializable.Deserialize(erroData, dict, JsonSerializable.ListMode.kMerge);
            }

            // An ecode of 300 selects the DilithiumShortage popup; its confirm opens the currency
            // store only when real-money purchases are enabled. Every other code gets the generic
            // failure popup.
            if (erroData.ecode == 300)
            {
                ConfirmationPopupPanel.Build()
                    .TTitle("DilithiumShortage")
                    .TMessage("DilithiumGetMore")
                    .UseBigConfirm(true)
                    .ConfirmText(LanguageManager.Get("Okay"))
                    .OnConfirm(() =>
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
                ConfirmationPopupPanel.Build()
                    .TTitle("PurchaseFailed")
                    .TMessage("PurchaseFailureUnknown")
                    .UseBigConfirm(true)
                    .Show();
            }
            // Only the shared flag is reset here; the UI lock is left as it is.
            _inPurchase = false;
        }
    }
}
