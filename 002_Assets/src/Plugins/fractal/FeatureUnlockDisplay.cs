/*
 * Overlays a lock on a UI section until the character reaches the level the server config sets for
 * a feature symbol. The check runs again on Start, on SetFeatureUnlock and on each level change.
 * The level subscription made in Start is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FeatureUnlockDisplay : MonoBehaviour
{
    public TextMeshProUGUI levelUnlockText;
    public CanvasGroup unlockCanvasGroup;
    public CanvasGroup canvasGroupToDisable;

    private string _featureUnlockSymbol;

    private void Start()
    {
        Refresh();
        
        Account.Instance.character.LevelChanged += OnLevelChanged;
    }

    private void OnDestroy()
    {
        Account.Instance.character.LevelChanged -= OnLevelChanged;
    }

    public void SetFeatureUnlock(string featureUnlockSymbol)
    {
        _featureUnlockSymbol = featureUnlockSymbol;
        Refresh();
    }

    private void Refresh()
    {
        // The overlay is hidden first, so it stays off for a null symbol or an unlocked feature; a
        // null symbol also leaves canvasGroupToDisable as it was.
        unlockCanvasGroup.SetVisible(false);
        if (_featureUnlockSymbol != null)
        {
            int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(_featureUnlockSymbol);
            // For example, an unlock level of 10 at character level 7 is locked.
            bool isLocked = Account.Instance.character.level < unlockLevel;
            if (isLocked)
            {
                if (levelUnlockText != null)
                {
                    var unlockedText = LanguageManager.Get("FeatureUnlockLabel", unlockLevel);
                    levelUnlockText.text = unlockedText;
                }
                unlockCanvasGroup.SetVisible(true);
            }

            if (canvasGroupToDisable != null)
            {
                canvasGroupToDisable.interactable = !isLocked;
            }
        }
    }

    private void OnLevelChanged()
    {
        Refresh();
    }
}
