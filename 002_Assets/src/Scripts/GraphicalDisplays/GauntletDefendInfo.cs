/*
 * Holds references for a gauntlet defend-info element: count text, background, canvas group, rect,
 * button and sound clip.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GauntletDefendInfo : MonoBehaviour {
    public TextMeshProUGUI defendNumTxt;
    public Image bgImage;
    public CanvasGroup canvasGrp;
    public RectTransform rectT;
    public Button dButton;
    public AudioClip dInfoSFX;
}
