/*
 * Asks the player to confirm travel to a map place and, on confirmation, sends the navigation
 * request. Callers configure the popup through Builder, whose Show asks UIMgr for the panel and
 * copies destination, title, text and callback into it before calling the panel's Show. That Show
 * diverts to an info popup when the ship is already travelling or the place has no display name;
 * otherwise it fills in the texts and opens. The cancel and engage buttons close the panel and
 * report false or true to the completion callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class TravelConfirmationPopup : UIPanel
{
    public TextMeshProUGUI txtTitle;
    public TextMeshProUGUI txtInfo;
    public Button btnCancel;
    public Button btnEngage;
    public TextMeshProUGUI txtETA;
    public WebSprite shipSprite;

    /// <summary>
    /// Only Builder.OpenPanel sets this field, and Show reads its displayName and system, so the
    /// panel must be shown through Builder.
    /// </summary>
    private NavMap.Place _destination;

    /// <summary>
    /// Null means the title or text is derived from the destination when Show runs.
    /// </summary>
    private string _title = null;
    private string _text = null;

    private Action<bool> _onComplete = null;

    #region Properties
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }
    #endregion

    #region Life times
    /// <summary>
    /// Listeners are added once for the component's lifetime, so reopening the panel does not stack
    /// handlers.
    /// </summary>
    private void Start()
    {
        btnCancel.onClick.AddListener(OnCancelButton);
        btnEngage.onClick.AddListener(OnEngageButton);
    }
    #endregion

    #region Interface
    public void Show()
    {
        if (Account.Instance.character.CurrentShip != null)
            shipSprite.ImageRef = Account.Instance.character.CurrentShip.icon;
        else
            shipSprite.ImageRef = new ImageRef("ship_icon", "atlas_stt_icons_info");

        // A destination can't be set during warp or subspace travel. Confirming the info popup
        // reports false, and this panel is not opened.
        if (TelveVia.SpaceShip.instance.inWarp || TelveVia.SpaceShip.instance.inSubspaceTravel)
        {
            ConfirmationPopupPanel.Build().Title(LanguageManager.Get("AlreadyEnRoute")).Message(LanguageManager.Get("CannotSetDestination")).UseBigConfirm(true)
                .OnConfirm(            
                    delegate() { if (_onComplete != null) _onComplete(false);       }
            ).Show();
            return;
        }

        // An empty display name marks an undiscovered place, which is handled like the en-route
        // case.
        if (string.IsNullOrEmpty(_destination.displayName))
        {
            ConfirmationPopupPanel.Build().Title(LanguageManager.Get("UnknownPlace")).Message(LanguageManager.Get("CannotTravelUndiscovered")).UseBigConfirm(true)
                .OnConfirm(
                    delegate() { if (_onComplete != null) _onComplete(false); }
            ).Show();
            return;
        }

        if (_title == null)
            txtTitle.text = string.IsNullOrEmpty(_destination.displayName) ? string.Empty : _destination.displayName.ToUpper();
        else
            txtTitle.text = _title;

        if (_text == null)
            txtInfo.text = string.IsNullOrEmpty(_destination.displayName) ? string.Empty : string.Format(LanguageManager.Get("WantToTravel"), _destination.displayName);
        else
            txtInfo.text = _text;

        // A CompareTo result of 0 means the destination is in the current system, so the ETA label
        // is left empty.
        if (Account.Instance.character.location.system.CompareTo(_destination.system) == 0)
            txtETA.text = string.Empty;
        else
            txtETA.text = LanguageManager.Get("ETA");

        Open();
    }

    public static Builder Build()
    {
        return new Builder();
    }

    public class Builder
    {
        private Action<bool> _onComplete = null;

        private string _title = null;
        private string _text = null;

        private NavMap.Place _destination;

        public Builder Destination(NavMap.Place destination)
        {
            _destination = destination;

            return this;
        }


        public Builder Text(string text)
        {
            _text = text;

            return this;
        }

        /// <summary>
        /// TText and TTitle resolve a localization key with its format arguments right away, while
        /// Text and Title take ready strings; whichever is called last wins.
        /// </summary>
        public Builder TText(string textKey, params object[] args)
        {
            _text = LanguageManager.Get(textKey, args);

            return this;
        }

        public Builder Title(string title)
        {
            _title = title;

            return this;
        }
        
        public Builder TTitle(string titleKey, params object[] args)
        {
            _title = LanguageManager.Get(titleKey, args);

            return this;
        }

        public Builder OnComplete(Action<bool> onComplete)
        {
            _onComplete = onComplete;

            return this;
        }


        public void Show()
        {
            // EnsurePanel passes the panel to OpenPanel, which copies this builder's state, so
            // each Show uses the latest build.
            UIMgr.Instance.EnsurePanel<TravelConfirmationPopup>(OpenPanel);
        }

        private void OpenPanel(TravelConfirmationPopup panel)
        {
            panel._destination = _destination;

            panel._title = _title;
            panel._text = _text;

            panel._onComplete = _onComplete;
            panel.Show();
        }
    }
    #endregion

    #region Callbacks
    private void OnCancelButton()
    {
        Close();

        if (_onComplete != null)
        {
            // The field is cleared before the call, so the callback runs once per show, and a
            // callback installed during the call, for example by building the popup again, is
            // kept.
            Action<bool> onCompleteCache = _onComplete;
            _onComplete = null;
            onCompleteCache(false);
        }
    }

    private void OnEngageButton()
    {
        Close();

        // The request has no success handler, and onComplete(true) fires right away without
        // waiting for any server reply; errors go to the standard error panel.
        MissionMessages.NavigateToPlace( _destination.symbol, null, ErrorPanel.DoStandardError );

        if (_onComplete != null)
        {
            Action<bool> onCompleteCache = _onComplete;
            _onComplete = null;
            onCompleteCache(true);
        }
    }
    #endregion
}
