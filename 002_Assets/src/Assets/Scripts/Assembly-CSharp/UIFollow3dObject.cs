using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;


/// <summary>
/// Keeps this Image over Attach on screen and fades it out with distance from the main camera.
/// </summary>
public class UIFollow3dObject : MonoBehaviour
{

	public GameObject Attach;
	public Vector3 Offset;

	public float HideDistance = 18;
	public float FadeDistance = 12;

	private Image myControl;

	void OnEnable()
	{

		if (Attach == null)
		{
			// This only logs. Update simply skips every frame while Attach is null.
			Debug.LogError("Configuration incomplete: " + this.name);
		}

		myControl = this.GetComponent<Image>();

		if (myControl == null)
		{
			Debug.LogError("No dfControl component on this GameObject: " + gameObject.name);
			// Without an Image the component turns itself off until it is re-enabled.
			this.enabled = false;
			return;
		}



	}

	void Update()
	{

		if (myControl == null || Attach == null)
		{
			return;
		}

		// Determine the color and alpha of the control based on distance to camera
		float distance = Vector3.Distance(Camera.main.transform.position, Attach.transform.position);

		if (distance > HideDistance)
		{

			// Beyond the max distance, render the control invisible
			myControl.color = new Color(1, 1, 1, 0);

		}
		else
		{

			// The fade is linear between FadeDistance and HideDistance. With 12 and 18, a distance
			// of 15 gives 1 - 3/6 = 0.5.
			float alpha = ((distance > FadeDistance) ?
					1 - (((distance - FadeDistance) / (HideDistance - FadeDistance))) :
					1);

			myControl.color = new Color(1, 1, 1, alpha);

			// Convert the object's position from world space to screen space
			Vector3 pos = Attach.transform.position + Offset;
			// This needs a camera tagged MainCamera, which is also used for the distance above.
			Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
			// Update the control’s position based on the target's screen pos
			// We don't use the difference of the projected screen points. (slooooow)
			myControl.rectTransform.position = screenPos;

		}

	}
}
