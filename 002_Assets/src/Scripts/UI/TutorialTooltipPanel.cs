/*
 * Shows one tutorial message in one of two layouts: a character dialog with name, portrait and
 * continue button, or a small tooltip pinned to a normalized screen position. Callers chain
 * Builder settings and call Show, which copies them onto the single panel found through UIMgr and
 * opens it. Opening plays the voice-over bundle if one was given, and closing stops it and clears
 * the portrait. Continuing a dialog closes the panel and then runs the caller's continue action.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static NetMsg;
using System;
using TalreRia;

public class TutorialTooltipPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.TutorialTooltip; } }

    public CanvasGroup tooltipGroup;
    public RectTransform tooltipRect;
    public TextMeshProUGUI tooltipTxt;
    public TextMeshProUGUI tooltipIntructionTxt;

    public CanvasGroup characterGroup;
    public Button characterContinueBtn;
    public TextMeshProUGUI characterTxt;
    public TextMeshProUGUI characterNameTxt;

    public WebSprite characterImage;

    public GameObject backgroundBlocker;
    public Button backgroundButton;

    public string vo_bundle { get; set; }
    public string music_bundle { get; set; }

    private Action _onContinue = null;

    public Vector2 padding = new Vector2(0, 0);

    private void Start()
    {
        if (characterContinueBtn != null)
        {
            characterContinueBtn.onClick.AddListener(OnContinue);
        }

        // The full-screen background button forwards clicks to the continue button, but only while
        // the blocker is active, which Show limits to dialog mode.
        if (backgroundButton != null && characterContinueBtn != null)
        {
            backgroundButton.onClick.AddListener(() =>
            {
                if (backgroundBlocker.activeInHierarchy)
                {
                    characterContinueBtn.onClick.Invoke();
                }
            });
        }
    }

    private void OnContinue()
    {
        // Close runs before the callback, so a callback that shows the next tooltip on this same
        // panel is not undone by the close.
        Close();

        if (_onContinue != null)
        {
            _onContinue();
        }
    }

    protected override void OnEnter()
    {
        if (!string.IsNullOrEmpty(vo_bundle))
        {
            UISoundMgr.PlayExclusive(vo_bundle, UISoundMgr.ExclusiveChannel.VoiceOver);
        }
    }

    protected override void OnExit()
    {
        if (!string.IsNullOrEmpty(vo_bundle))
        {
            UISoundMgr.StopExclusive(UISoundMgr.ExclusiveChannel.VoiceOver);
        }

        // Clearing the portrait on exit means a later dialog without CharacterPortrait shows no
        // image rather than the previous one.
        characterImage.ImageRef = null;
    }


    public static Builder Build()
    {
        TutorialTooltipPanel panel = UIMgr.Instance.FindPanel<TutorialTooltipPanel>();
        return new Builder(panel);
    }
    public class Builder
    {
        private bool _isDialog = false;
        private string _tooltipMsg = string.Empty;
        private string _tooltipInstruction = string.Empty;
        private Vector2 _tooltipPosition = Vector3.zero;
        private string _characterName = string.Empty;

        private ImageRef _image = null;

        private Action _onContinue = null;

        private string _vo_bundle = null;
        private string _music_bundle = null;
        private readonly TutorialTooltipPanel _panel;

        public Builder(TutorialTooltipPanel panel)
        {
            _panel = panel;
        }

        public Builder UseDialog()
        {
            _isDialog = true;
            return this;
        }

        public Builder PlayVO(string bundle)
        {
            _vo_bundle = bundle;
            return this;
        }
        public Builder PlayMusic(string bundle)
        {
            _music_bundle = bundle;
            return this;
        }

        public Builder Message(string message)
        {
            // Null is turned into an empty string so the text fields never receive null.
            _tooltipMsg = string.IsNullOrEmpty(message) ? string.Empty : message;
            return this;
        }

        public Builder Instruction(string instruction)
        {
            _tooltipInstruction = string.IsNullOrEmpty(instruction) ? string.Empty : instruction;
            return this;
        }

        public Builder Position(Vector2 position)
        {
            _tooltipPosition = position;
            return this;
        }

        public Builder CharacterName(string characterName)
        {
            _characterName = characterName;
            return this;
        }

        public Builder CharacterPortrait(ImageRef characterPortrait)
        {
            _image = characterPortrait;
            return this;
        }

        public Builder OnContinue(Action onContinue)
        {
            _onContinue = onContinue;
            return this;
        }

        public void Show()
        {
            _panel.characterGroup.SetVisible(_isDialog);
            _panel.tooltipGroup.SetVisible(!_isDialog);

            // The blocker is active only in dialog mode, and the background-click forwarding in
            // Start depends on that.
            _panel.backgroundBlocker.SetActive(_isDialog);

            _panel.vo_bundle = _vo_bundle;
            _panel.music_bundle = _music_bundle;

            if (_isDialog)
            {
                _panel.BlockWorld = true;
                _panel.characterNameTxt.text = _characterName;
                _panel.characterTxt.text = _tooltipMsg;

                _panel.characterImage.ImageRef = _image;
                // The continue action is handed to the panel only in dialog mode.
                _panel._onContinue = _onContinue;
            }
            else
            {
                _panel.BlockWorld = false;
                // Pivot and both anchors take the same normalized point. For example, (1, 0) pins
                // the tooltip's bottom-right corner to the screen's bottom-right corner.
                _panel.tooltipRect.pivot = _tooltipPosition;

				var tempAnchor = _tooltipPosition;
                _panel.tooltipRect.anchorMax = tempAnchor;
                _panel.tooltipRect.anchorMin = tempAnchor;

                // Padding pushes the tooltip inward from the edge it is pinned to. With position
                // (1, 0) the multiplier is (-1, 1), so padding (20, 30) gives an anchoredPosition
                // of (-20, 30).
                _panel.tooltipRect.anchoredPosition = Vector2.Scale(_panel.padding, GetPaddingMultiplier(_tooltipPosition));

                _panel.tooltipTxt.text = _tooltipMsg;
                // The instruction line is hidden when it is empty.
                _panel.tooltipIntructionTxt.gameObject.SetActive(!string.IsNullOrEmpty(_tooltipInstruction));
                _panel.tooltipIntructionTxt.text = _tooltipInstruction;
            }

            _panel.Open();
        }

        /// <summary>
        /// Each axis maps 1 or more to -1 and 0 or less to +1, which points inward from that edge.
        /// Values strictly between 0 and 1 map to 0, so a centred tooltip gets no padding on that
        /// axis.
        /// </summary>
        private Vector2 GetPaddingMultiplier(Vector2 pos)
        {
            float mX = pos.x >= 1.0f ? -1.0f : (pos.x > 0.0f ? 0.0f : 1.0f);
            float mY = pos.y >= 1.0f ? -1.0f : (pos.y > 0.0f ? 0.0f : 1.0f);
            return new Vector2(mX, mY);
        }
    }
}
