/*
 * Places one prefab instance through the shared standard creation, then assigns it to layer 19 for
 * asteroid flotsam.
 */
using UnityEngine;
using System;

namespace TelveVia
{
  public class FlotsamAsteroidConfigAsset : FlotsamConfigAsset
  {
    public FlotsamAsteroidConfigAsset()
    {
    }

    public override void OnCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
    {
      Transform go = DoStandardCreate(rootTrans, pos, localNoise, rand, threshold);
      go.gameObject.layer = 19;
    }
  }
}
