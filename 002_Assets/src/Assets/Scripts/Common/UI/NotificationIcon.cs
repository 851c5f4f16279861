/*
 * Badge shown or hidden through its CanvasGroup alpha, displaying either a numeric count or an
 * exclamation mark.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class NotificationIcon : MonoBehaviour {
    public TextMeshProUGUI countTxt;
    CanvasGroup canvasGroup;
    /// <summary>
    /// Sentinel so the first SetCount with any other value is applied; repeated calls with an equal
    /// count return early.
    /// </summary>
    int _lastCount = -63;

    public void SetCount(int count) {
        if (count == _lastCount) {
            return;
        }

        if (canvasGroup == null) {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        _lastCount = count;
        if (countTxt != null) {
            countTxt.text = count.ToString();
        }

        if (count > 0) {
            canvasGroup.alpha = 1;
        }
        else {
            canvasGroup.alpha = 0;
        }
    }

    public void SetShriek(bool value = true) {
        if (canvasGroup == null) {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        if (countTxt != null) {
            countTxt.text = value ? "!" : string.Empty;
        }

        canvasGroup.alpha = value ? 1 : 0;
        // After the mark is shown, a later SetCount with any value except -1 replaces it.
        _lastCount = -1;
    }
}
