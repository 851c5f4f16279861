/*
 * Sets up a purchase button's title, cost text and currency icon, and can animate a change of
 * price. When enableColorAnimation is on, Start records the original text, button and icon
 * colours. Each Set or SetManual call then starts with RestoreColors, which stops any running
 * animation and puts those colours back. SetAnimated shows the old amount, waits one second, then
 * pulses the cost text. At the start of that pulse it swaps in the new amount and the highlight
 * colours. Stopping the sequence resets the text scale.
 */
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class BuyButton : MonoBehaviour {
    public TextMeshProUGUI actionTxt;
    public TextMeshProUGUI costTxt;
    public WebSprite costImage;
    public Button button;
    public bool enableColorAnimation;
    /// <summary>
    /// Button colours applied when an animated price change swaps in the new amount.
    /// </summary>
    public ColorBlock animButtonColors = ColorBlock.defaultColorBlock;

    Sequence animSequence;
    Color32 actionTxtColor;
    Color32 costTxtColor;
    ColorBlock buttonColors;
    Color32 imageColor;

    /// <summary>
    /// Colours on the components when Start runs become the baseline that RestoreColors later puts
    /// back.
    /// </summary>
    void Start(){
        if(enableColorAnimation){
            if(actionTxt != null) {
                actionTxtColor = actionTxt.color;
            }
            if(costTxt != null) {
                costTxtColor = costTxt.color;
            }
            buttonColors= button.colors;
            if(costImage != null) {
                imageColor = costImage.ImageCom.color;
            }
        }
    }

    void RestoreColors(){
        // With enableColorAnimation off this does nothing, so a running sequence is neither
        // stopped nor reset here.
        if(enableColorAnimation){
            if(animSequence != null) {
                animSequence.Kill();
            }

            if(actionTxt != null) {
                actionTxt.color = actionTxtColor;
            }
            if(costTxt != null) {
                costTxt.color = costTxtColor;
            }
            button.colors = buttonColors;
            if(costImage != null) {
                costImage.ImageCom.color= imageColor;
            }
        }
    }

    /// <summary>
    /// Rebuilds the ColorBlock with each field copied from the current one. Only the normal tint
    /// changes, plus the highlighted tint when one is passed.
    /// </summary>
    public void SetColor(Color buttonNormalColor, Color? buttonHighlightedColor = null) {
        var m = button.colors;
        button.colors = new ColorBlock
        {
              colorMultiplier = m.colorMultiplier,
              disabledColor = m.disabledColor,
              fadeDuration = m.fadeDuration,
              highlightedColor = !buttonHighlightedColor.HasValue ? m.highlightedColor : buttonHighlightedColor.Value,
              normalColor = buttonNormalColor,
              pressedColor = m.pressedColor,
              selectedColor = m.selectedColor
        }; 
    }

    public void Set(string actionTitle, Cost cost = null) {
        RestoreColors();
        if(actionTxt != null) {
            actionTxt.text = actionTitle;
        }
        // A null cost or an amount of 0 hides both the text and the icon. For example, an amount
        // of 50 shows "50 " followed by the currency's short name.
        if(cost != null) {
            if(cost.Amount == 0) {
                costTxt.gameObject.SetActive(false);
                if(costImage != null) {
                    costImage.gameObject.SetActive(false);
                }
            } else {
                costTxt.gameObject.SetActive(true);
                costTxt.text = cost.Amount + " " + cost.CurrencyLocalizedShortName;
                if(costImage != null) {
                    costImage.gameObject.SetActive(true);
                    // Resets the icon tint to white before the new currency icon is assigned.
                    costImage.ImageCom.color = Color.white;
                    costImage.ImageRef = cost.CurrencyIconRef;
                }
            }
        } else {
            costTxt.gameObject.SetActive(false);
            if(costImage != null) {
                costImage.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the cost text but leaves the icon object active, with its image cleared.
    /// </summary>
    public void SetManual(string actionTitle) {
        RestoreColors();
        if(actionTxt != null) {
            actionTxt.text = actionTitle;
        }
        if(costTxt != null) {
            costTxt.gameObject.SetActive(false);
        }
        if(costImage != null) {
            costImage.ImageRef = null;
        }
    }

    public void SetManual(string actionTitle, int amount, ImageRef icon, string currencyName) {
        RestoreColors();
        if(actionTxt != null) {
            actionTxt.text = actionTitle;
        }
        if(costTxt != null) {
            costTxt.gameObject.SetActive(true);
            costTxt.text = amount + " " + currencyName;
        }
        if(costImage != null) {
            costImage.ImageRef = icon;
        }
    }

    public void SetManual(string actionTitle, string amountTxt, ImageRef icon) {
        RestoreColors();
        if(actionTxt != null) {
            actionTxt.text = actionTitle;
        }
        if(costTxt != null) {
            costTxt.gameObject.SetActive(true);
            costTxt.text = amountTxt;
        }
        if(costImage != null) {
            costImage.ImageRef = icon;
        }
    }

    public void SetAnimated(string actionTitle, string oldAmountText, string newAmountText, ImageRef icon){
        // SetManual restores the colours first, which also stops an earlier sequence when colour
        // animation is enabled.
        SetManual(actionTitle,oldAmountText,icon);

        if(costTxt != null) {
            // Used both as the wait before the pulse and as the pulse length.
            var duration= 1.0f;
            animSequence = DOTween.Sequence();
            animSequence.OnKill(delegate() {
                costTxt.transform.localScale= new Vector3(1.0f,1.0f,1.0f);
            });
            animSequence.AppendInterval(duration);
            // Pulses the cost text's scale with zero vibrato and zero elasticity.
            animSequence.Append(costTxt.transform.DOPunchScale(new Vector3(1.5f,1.5f,1.5f),duration,0,0f));
            // Join starts this zero-length tween together with the pulse, after the one-second
            // wait. Its setter swaps in the new text and, if enabled, the highlight colours.
            animSequence.Join(DOTween.To(delegate(float x) {
                costTxt.text = newAmountText;
                if (enableColorAnimation) {
                    if (actionTxt != null) {
                        actionTxt.color = UIConfig.UIColor.White;
                    }
                    costTxt.color = UIConfig.UIColor.White;
                    button.colors = animButtonColors;
                    if(costImage != null) {
                        costImage.ImageCom.color = UIConfig.UIColor.White;
                    }
                }
            },0,1,0));
        }
    }
}
