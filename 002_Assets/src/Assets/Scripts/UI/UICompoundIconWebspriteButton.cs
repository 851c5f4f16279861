/*
 * Button view that holds references to its button, title text, web sprite icon and rewards view;
 * Awake caches the required CanvasGroup into Group.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class UICompoundIconWebspriteButton : MonoBehaviour
{
    public CanvasGroup Group { get; private set; }
    public Button Button;

    public TextMeshProUGUI Title;
    public WebSprite Icon;
    public RewardScrollView rewardsView;

    void Awake()
    {
        Group = GetComponent<CanvasGroup>();

    }
}
