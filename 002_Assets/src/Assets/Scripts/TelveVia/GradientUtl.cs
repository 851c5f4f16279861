/*
 * Samples a Gradient into a texture one pixel high, spreading width samples evenly from 0 to 1.
 */
using UnityEngine;

namespace TelveVia
{
	public static class GradientUtl
	{
		public static Texture2D GradientToTexture(Gradient gradient, int width, bool clamp)
		{
			Texture2D texture = new Texture2D(width, 1, TextureFormat.ARGB32, false);
			texture.name = "Gradient";
			texture.wrapMode = clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
			texture.filterMode = FilterMode.Bilinear;

			Color[] pixels = new Color[width];
			// Dividing by width - 1 puts the last pixel at exactly 1; width 4 samples 0, 1/3, 2/3
			// and 1. With width 1 the divisor is held at 1, so the single pixel samples 0.
			float last = Mathf.Max(1, width - 1);
			for (int i = 0; i < width; ++i)
			{
				pixels[i] = gradient.Evaluate(i / last);
			}
			texture.SetPixels(pixels);
			texture.Apply(false);
			return texture;
		}
	}
}
