using UnityEngine;

/// <summary>
///  A basic Palette struct - at first this also needed the name and description for UI, but that was deemed overkill.
/// </summary>
[System.Serializable]
public class PlanetPaletteAsset : ScriptableObject
{
    public Texture2D SurfaceTexture;
    public Gradient SurfaceGradient;

    public Color[] NightLightColors;
    public Color OverlayColor;

    public PlanetAtmospherePaletteAsset[] Atmospheres;
    /// <summary>
    /// Holds one atmosphere inside this asset, alongside the referenced Atmospheres assets.
    /// </summary>
    public PlanetAtmospherePaletteAsset.Data InlineAtmosphere;
}
