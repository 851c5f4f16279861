using TMPro;
using UnityEngine;

public class BonusPrefab : MonoBehaviour
{
	public TextMeshProUGUI bonusTxt;
	public WebSprite bonusSprite;
	public GameObject backObj;
	public TextMeshProUGUI penaltyTxt;
	public GameObject kindObj;
	public CanvasGroup group;
	public float disabledAlpha = 0.5f;

	// penalty: the level the bonus stands at, shown when above zero; showKind marks a bonus not seen yet.
	public void SetStyle(bool showBackOb, int penalty, bool isEnabled, bool showKind)
	{
		backObj.SetActive(showBackOb);
		penaltyTxt.gameObject.SetActive(penalty > 0);
		penaltyTxt.text = penalty > 0 ? penalty.ToString() : string.Empty;
		group.alpha = isEnabled ? 1f : disabledAlpha;
		kindObj.SetActive(showKind);
	}
}
