/*
 * Exposes layers of flotsam config references, each with curves for global noise amplitude and
 * density, through a static instance set in Awake.
 */
using UnityEngine;

namespace TelveVia
{
  public class FlotsamGenerator : GeneratorBase
  {
    public static FlotsamGenerator instance;

    [System.Serializable]
    public class FlotsamLayer
    {
      [AssetBundleReferenceAttribute(typeof(FlotsamConfigAsset))]
      public AssetBundleReference[] config;
      public AnimationCurve globalNoiseAmplitude = AnimationCurve.Linear(0, 0, 1, 0.5f);
      public AnimationCurve density = AnimationCurve.Linear(0, 0.8f, 1.0f, 1.0f);
    }
      
    public FlotsamGenerator()
    {
    }

    public FlotsamLayer[] entries;
    void Awake()
    {
      instance = this;
    }
  }
}
