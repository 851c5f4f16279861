/*
 * Scales a RectTransform by comparing the current screen's diagonal size with a reference size.
 * Start caches the starting scale. Update polls the resolution and calls UpdateScale whenever
 * width or height changes, and each result multiplies the cached scale, so repeated calls never
 * compound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(RectTransform))]
public class UIScreenSizeScaler : MonoBehaviour
{
	[Tooltip("The screen size of the monitor you are using a reference for the size of this element")]
	public float ScreenReferenceInches = 14f;
	[Range(0.0f,1.0f)]
	[Tooltip("0 has no effect, 1.0 keeps the physical size the same regardless of screen size")]
	public float ScaleStrength = 0.5f;
	[Tooltip("Scale will be clamped to this range")]
	public Vector2 MinMaxScale = new Vector2(0.5f,2f);

	[Tooltip("Invert the scale direciton")]
	public bool Invert = false;

	private Vector3 originalScale;
	private RectTransform rectTrans;
	/// <summary>
	/// Starts at zero, so the first Update always sees a change and applies the scale.
	/// </summary>
	private Vector2 oldScale = Vector2.zero;

	void Start()
	{
		rectTrans = GetComponent<RectTransform> ();
		originalScale =	rectTrans.localScale;
	}

	void Update()
	{
		if (Screen.width != oldScale.x || Screen.height != oldScale.y)
		{
			oldScale.x = Screen.width;
			oldScale.y = Screen.height;
			UpdateScale ();
		}
	}


	public void UpdateScale()
	{
		if (rectTrans == null) {
			return;
		}

		float inches = ScreenUtl.CalcDiagonalScreenSize ();
		float ratio = ScreenReferenceInches / inches ;
		if (Invert)
			ratio = 1f / ratio;
		// Example: 14 reference inches on a 28-inch screen give a ratio of 0.5. Strength 0.5 lerps
		// that to 0.75, which is inside the default 0.5–2 clamp.
		float scale = Mathf.Clamp(Mathf.Lerp (1f, ratio, ScaleStrength), MinMaxScale.x, MinMaxScale.y);
		rectTrans.localScale = new Vector3 (scale * originalScale.x, scale * originalScale.y, scale * originalScale.z);
			
	}
		
}
