/*
 * Resizes a TextMeshPro font from the size read at Start, by the ratio of the reference diagonal
 * to the current screen diagonal. Update recomputes when the resolution or ScaleStrength changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(TextMeshProUGUI))]
public class UITextMinimumSize : MonoBehaviour
{
	[Tooltip("The screen size of the monitor you are using a reference for the size of this element")]
	public float ScreenReferenceInches = 14f;
	[Range(0.0f,1.0f)]
	[Tooltip("0 has no effect, 1.0 keeps the physical size the same regardless of screen size")]
	public float ScaleStrength = 0.5f;

	private TextMeshProUGUI text;
	private Vector2 oldScale = Vector2.zero;
	private int fontRefSize;
	private float oldScaleStrength;

	void Start()
	{
		text = GetComponent<TextMeshProUGUI> ();
		// Truncated to an int, and every later size is derived from this value, not from the
		// current size.
		fontRefSize = (int)text.fontSize;
	}

	void Update()
	{
		if (Screen.width != oldScale.x || Screen.height != oldScale.y || oldScaleStrength != ScaleStrength)
		{
			oldScale.x = Screen.width;
			oldScale.y = Screen.height;
			oldScaleStrength = ScaleStrength;
			UpdateScale ();
		}
	}


	private void UpdateScale()
	{
		float inches = ScreenUtl.CalcDiagonalScreenSize ();
		float ratio = ScreenReferenceInches / inches ;
		// There is no clamp here: 14 reference inches on a 7-inch screen at strength 0.5 give 1.5,
		// so a size-30 font becomes 45.
		float scale = Mathf.Lerp (1f ,ratio, ScaleStrength);

		text.fontSize = (int)(scale * fontRefSize);
	}


}
