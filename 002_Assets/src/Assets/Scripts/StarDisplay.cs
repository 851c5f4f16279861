/*
 * Shows a star as lit or unlit by swapping its sprite and toggling an extra object; the image and
 * the object may each be left unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarDisplay : MonoBehaviour
{
	public Image starImage;
	public Sprite activeSprite;
	public Sprite inactiveSprite;
	public GameObject activeObject;

	public void SetActive(bool active)
	{
		if (starImage != null)
		{
			starImage.sprite = active ? activeSprite : inactiveSprite;
		}
		if (activeObject != null)
		{
			activeObject.SetActive(active);
		}
	}
}
