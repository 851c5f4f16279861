/*
 * Shows a trait label at a screen position, coloured and animated by whether the trait is held.
 * Show makes the marker visible, and Hide or Start hides it.
 */
using UnityEngine;
using DG.Tweening;

public class TraitMarker : MonoBehaviour
{
	public TMPro.TextMeshProUGUI nameTxt;
	public UnityEngine.UI.Image bg;
	public RectTransform iconRect;
	public RectTransform rect;
	public CanvasGroup group;

	private void Start()
	{
		group.SetVisible(false);
	}

	public void Show(string trait, bool hasTrait, Vector2 pos)
	{
		nameTxt.text = ConfigFromServer.Instance.NameForTrait(trait);
		bg.color     = hasTrait ? UIConfig.UIColor.GreenComplete : UIConfig.UIColor.RedIncomplete;
		// A missing trait flips the icon vertically through a negative y scale.
		iconRect.localScale = hasTrait ? new Vector3(1, 1, 1f) : new Vector3(1, -1, 1f);
		rect.position = pos;
		group.SetVisible(true);
		// A held trait gets a vertical punch and a missing one gets a horizontal shake, both
		// lasting half a second.
		if (hasTrait)
		{
			rect.DOPunchScale(new Vector3(0, 0.3f), 0.5f, 5, 1.0f);
		}
		else
		{
			rect.DOShakePosition(0.5f, 20f, 15, 90f, false);
		}
	}

	public void Hide()
	{
		group.SetVisible(false);
	}
}
