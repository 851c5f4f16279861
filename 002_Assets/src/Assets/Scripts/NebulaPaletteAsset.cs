/*
 * Serializable asset holding a nebula palette: gradients, fog, dust and mist colours, and a
 * fog-alpha curve.
 */
using UnityEngine;

[System.Serializable]
public class NebulaPaletteAsset : ScriptableObject
{
	[System.Serializable]
	public class Data
	{
		public TextureOrGrad Main;
		public TextureOrGrad[] Secondary; 
		public Color FogColor;
		public Color DustColor;
		public Color MistColor; 
		public AnimationCurve FogAlpha = AnimationCurve.Linear(0, 0, 1, 1);
	}
	
	public Data Palette;
}
