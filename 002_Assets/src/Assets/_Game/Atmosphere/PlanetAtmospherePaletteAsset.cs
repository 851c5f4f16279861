/*
 * A ScriptableObject asset holding water, atmosphere and cloud colours and gradients. Its Data
 * fields have the same names as the matching fields of PlanetDescriptor.Data.
 */
using UnityEngine;

[System.Serializable]
public class PlanetAtmospherePaletteAsset : ScriptableObject
{
    [System.Serializable]
    public class Data
    {
        public Color WaterDiffuse;
        public Color WaterSpecular;
        public Color ShorelineColor;
        public float WaterEmissive;

        public Color AtmosphereNear;
        public Color AtmosphereFar;
        public Color CloudColor = Color.white;

        public Gradient Lighting;
        public Gradient DensityColor;
        public Gradient TwilightColor;
    }

    public Data Palette;
}
