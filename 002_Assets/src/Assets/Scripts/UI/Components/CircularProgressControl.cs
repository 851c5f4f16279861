/*
 * Shows a progress value as a radial image fill with an optional percent label, and Start applies
 * the last value that was set.
 */
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class CircularProgressControl : MonoBehaviour {
    public Image fillImage;
    public TextMeshProUGUI amountTxt;

    float _value;

    void Start() {
        Set(_value);
    }
    
    public void Set(float amount) {
        _value = amount;
        fillImage.fillAmount = amount;
        if(amountTxt != null) {
            // The cast truncates the value, so 0.756 shows as "75%".
            amountTxt.text = $"{(int)(amount * 100)}%";
        }
    }
}
