/*
 * Zeroes the sub-panel's CanvasGroup alpha whenever it is enabled; FadeIn then plays its attached
 * Animation.
 */
using UnityEngine;
using TMPro;

public class TutorialSubPanel : MonoBehaviour
{
	public TextMeshProUGUI Header;
	public WebSprite Image;
	public TextMeshProUGUI Content;

	void OnEnable()
	{
		gameObject.GetComponent<CanvasGroup>().alpha = 0f;
	}

	public void FadeIn()
	{
		gameObject.GetComponent<Animation>().Play();
	}
}
