/*
 * Configures mist flotsam. Init gives the prefabs' shared materials render queues from 3000 upward
 * in array order, and each created object goes to layer 18.
 */
using UnityEngine;
using System;

namespace TelveVia
{
  public class FlotsamMistConfigAsset : FlotsamConfigAsset
  {
    public FlotsamMistConfigAsset()
    {
    }

    override public void Init(System.Random rand)
    {
      int renderQueue = 3000;
      for (int i = 0; i < prefabs.Length; i++)
      {
        if (prefabs[i] != null)
        {
          Renderer r = prefabs[i].GetComponent<Renderer>();
          if (r.sharedMaterial != null)
          {
            // Shared materials are changed here, so every renderer using them sees the new queue.
            r.sharedMaterial.renderQueue = renderQueue++;
          }
        }
      }
    }

    public override void OnCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
    {
      Transform go = DoStandardCreate(rootTrans, pos, localNoise, rand, threshold);
      go.gameObject.layer = 18;
    }
  }
}
