/*
 * Holds the settings for one kind of flotsam as a ScriptableObject: prefabs, a cached noise field,
 * spacing, scale and density values. Subclasses override Init and OnCreate, and DoStandardCreate
 * does the shared instancing.
 */
using UnityEngine;
using System;

namespace TelveVia
{
  public class FlotsamConfigAsset : ScriptableObject
  {
    public GameObject[] prefabs;
    public CachedNoise3D noise;

    public float sizePerUnit = 150f;
    public Vector2 scaleRange = new Vector2(1.5f, 9f);
    [Range(0.1f, 16f)]
    public float densityMultiplier = 3f;
    [Range(0, 1)]
    public float densityThreshold = 0.35f;

    [TooltipAttribute("Does this render on an iPad2 level device (ld, 512mb")]
    public bool drawOnLowEndHardware = true;

    public FlotsamConfigAsset()
    {
    }

    public virtual void Init(System.Random rand)
    {
    }

    public virtual void OnCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
    {
    }

    protected Transform DoStandardCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
    {
      // Squaring the draw skews scales toward scaleRange.x. With the default range, a draw of 0.5
      // becomes 0.25, which gives a scale of 1.5 + 7.5 × 0.25 = 3.375.
      float rsquared = rand.Range(0f, 1f);
      rsquared *= rsquared;
      float scale = Mathf.Lerp(scaleRange.x, scaleRange.y, rsquared);
      // The cast truncates the draw to pick a prefab index.
      int type = (int)rand.Range(0f, prefabs.Length);
      GameObject asteroid = (GameObject)GameObject.Instantiate(prefabs[type]);
      Transform go = asteroid.transform;
      go.parent = rootTrans;
      go.localPosition = pos;
      go.rotation = Quaternion.Euler(rand.Variance(180f), rand.Variance(180f), rand.Variance(180f));
      go.localScale = new Vector3(scale, scale, scale);
      return go;
    }
  }
}
