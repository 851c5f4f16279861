/*
 * Shows a quantity picker popup for one item and reports the chosen amount. Callers chain Builder
 * setters after Build and finish with Show, which has UIMgr ensure the panel and then copies every
 * setting onto it before opening. The slider holds the amount, and the plus and minus buttons step
 * it by one. Confirm passes Target and the slider value, cast to int, to the confirm callback and
 * then runs finalize. Cancel and Escape run only the cancel callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class AddMultiplePopupPanel : UIPanel
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI cancelText;
    public TextMeshProUGUI confirmText;
    public ItemDisplay targetItemDisplay;

    public Slider AmountSlider;
    public Button cancelButton;
    public Button confirmButton;
    public Button minusButton;
    public Button addButton;

    /// <summary>
    /// Opaque value set by the builder and handed back unchanged to the confirm callback.
    /// </summary>
    public object Target;

    Action<object, int> _onConfirm;
    Action _onCancel;
    Action _onFinalize;

    public override UIMgr.LayerNames Layer {
        get { return UIMgr.LayerNames.Popup; }
    }

    void Start() {
        this.EscapeButton.onClick.AddListener(this.OnCancelClick);
        this.cancelButton.onClick.AddListener(this.OnCancelClick);
        this.confirmButton.onClick.AddListener(this.OnConfirmClick);
        this.AmountSlider.onValueChanged.AddListener((float val)=>{
            this.targetItemDisplay.SetQuantity( val.ToString() );
        });

        this.addButton.onClick.AddListener( ()=>{
            // The slider clamps to its min and max, so pressing plus at the maximum leaves the
            // value where it is.
            this.AmountSlider.value += 1f;
            this.targetItemDisplay.SetQuantity( this.AmountSlider.value.ToString() );
        });

        this.minusButton.onClick.AddListener( ()=>{
            this.AmountSlider.value -= 1f;
            this.targetItemDisplay.SetQuantity( this.AmountSlider.value.ToString() );
        });
    }

    public override void OnEscapePressed() {
        this.OnCancelClick();
    }

    /// <summary>
    /// Closes first, then calls confirm and finalize in that order; finalize does not run on
    /// cancel.
    /// </summary>
    void OnConfirmClick() {
        this.Close();
        if (this._onConfirm != null) this._onConfirm(this.Target, (int)this.AmountSlider.value);
        if (this._onFinalize != null) this._onFinalize();
    }

    void OnCancelClick() {
        this.Close();
        if (this._onCancel != null) this._onCancel();
    }

    public static Builder Build () {
        return new Builder();
    }

    /// <summary>
    /// Collects popup settings. Each setter returns the builder so calls can chain, and nothing
    /// touches the panel until Show.
    /// </summary>
    public class Builder {

        string _title = string.Empty;
        string _message;
        private Action<object, int> _onConfirm;
        private Action _onCancel;
        private Action _onFinalize;

        /// <summary>
        /// Button labels default to localized Confirm and Cancel, looked up when the builder is
        /// created.
        /// </summary>
        string _confirmStr = LanguageManager.Get("Confirm");
        string _cancelStr = LanguageManager.Get("Cancel");

        /// <summary>
        /// Min and Max stay 0 unless Range is called, which pins the slider at 0.
        /// </summary>
        int Min;
        int Max;
        Item TargetItem;

        private object objTarget;

        public Builder Message(string message) {
            this._message = message;
            return this;
        }

        /// <summary>
        /// The TMessage and TTitle variants look up a localized string by key and format it with
        /// the given arguments.
        /// </summary>
        public Builder TMessage(string messageKey) {
            this._message = LanguageManager.Get(messageKey);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1) {
            this._message = LanguageManager.Get(messageKey, arg1);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1, object arg2) {
            this._message = LanguageManager.Get(messageKey, arg1, arg2);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1, object arg2, object arg3) {
            this._message = LanguageManager.Get(messageKey, arg1, arg2, arg3);
            return this;
        }

        public Builder TMessage(string messageKey, params object[] args) {
            this._message = LanguageManager.Get(messageKey, args);
            return this;
        }

        public Builder Title(string title) {
            this._title = title;
            return this;
        }

        public Builder TTitle(string titleKey) {
            this._title = LanguageManager.Get(titleKey);
            return this;
        }

        public Builder TTitle(string titleKey, params object[] args) {
            this._title = LanguageManager.Get(titleKey, args);
            return this;
        }

        public Builder OnConfirm(Action<object, int> onConfirm) {
            this._onConfirm = onConfirm;
            return this;
        }

        public Builder OnCancel(Action onCancel) {
            this._onCancel = onCancel;
            return this;
        }

        public Builder OnFinalize(Action onFinalize) {
            this._onFinalize = onFinalize;
            return this;
        }

        public Builder ConfirmText(string confirmStr) {
            this._confirmStr = confirmStr;
            return this;
        }

        public Builder CancelText(string cancelText) {
            this._cancelStr = cancelText;
            return this;
        }

        public Builder Item(Item item) {
            this.TargetItem = item;
            return this;
        }

        public Builder Target(object target) {
            this.objTarget = target;
            return this;
        }

        public Builder Range(int min, int max) {
            this.Min = min;
            this.Max = max;
            return this;
        }

        public void Show () {
            UIMgr.Instance.EnsurePanel<AddMultiplePopupPanel>(this.OpenPanel);
        }

        /// <summary>
        /// Min is also the starting amount: the slider value and the item display both start at it.
        /// Range(1, 10) opens at 1 with quantity text 1.
        /// </summary>
        void OpenPanel(AddMultiplePopupPanel panel) {
            panel.messageText.text = this._message;
            panel.titleText.text = this._title;
            panel._onConfirm = this._onConfirm;
            panel._onCancel = this._onCancel;
            panel._onFinalize = this._onFinalize;
            panel.confirmText.text = this._confirmStr;
            panel.cancelText.text = this._cancelStr;

            int num = this.Min;
            panel.AmountSlider.minValue = this.Min;
            panel.AmountSlider.maxValue = this.Max;
            panel.AmountSlider.value = num;
            panel.targetItemDisplay.Set(this.TargetItem, num, UIConfig.UIColor.White, num.ToString());

            panel.Target = this.objTarget;

            panel.Open();
        }
    }
}
