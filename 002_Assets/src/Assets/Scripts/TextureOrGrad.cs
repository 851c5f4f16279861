/*
 * Returns the assigned texture if one is set; otherwise each call converts the gradient into a
 * texture through GradientUtl.
 */
using UnityEngine;

[System.Serializable]
public class TextureOrGrad
{
	public Texture2D texture;
	public Gradient gradient = new Gradient();

	public Texture2D Get()
	{
		if (texture != null)
		{
			return texture;
		}
		return TelveVia.GradientUtl.GradientToTexture(gradient, 128, true);
	}
}
