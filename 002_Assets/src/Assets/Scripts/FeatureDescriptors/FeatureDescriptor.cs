/*
 * Once the player ship singleton exists, builds one realtime reflection probe under the current
 * feature setup's first ship parent, with a background tinted from the nebula fog, and renders it
 * a single time. Waiting each frame is needed because the culling mask is copied from
 * SpaceShip.instance.probe.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelveVia {
	[System.Serializable]
	public class FeatureDescriptor : MonoBehaviour {
    void Start() {
			StartCoroutine(UpdateRenderProbes());
    }

    public IEnumerator UpdateRenderProbes(){
      while(SpaceShip.instance == null) yield return null;

      FeatureSetup s = FeatureSetup.currentSetup;
      Transform parent = s.GetFirstShipParent();
      GameObject go = new GameObject("ReflectionProbe");
      go.transform.parent = parent;
      go.transform.Reset();
      ReflectionProbe probe = go.AddComponent<ReflectionProbe>(); //Yeah.. we're adding a new probe. whatever

      Color c = NebulaDescriptor.instance.data.fogColor;
      // Scales the fog colour by fogAlpha/4, so an alpha of 1 gives a quarter brightness. The
      // alpha channel is left as is.
      c.r *= NebulaDescriptor.instance.data.fogAlpha * 0.25f;
			c.g *= NebulaDescriptor.instance.data.fogAlpha * 0.25f;
			c.b *= NebulaDescriptor.instance.data.fogAlpha * 0.25f;

      probe.backgroundColor = c;
      probe.clearFlags = ReflectionProbeClearFlags.SolidColor;
      probe.mode = ReflectionProbeMode.Realtime;
      // With ViaScripting, the probe only refreshes on RenderProbe calls, so it keeps the single
      // render below.
      probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
      probe.nearClipPlane = 1;
      probe.farClipPlane = 60000;
      probe.hdr = false;
      // Resolution is 32 at variant level 0 and 64 otherwise.
      probe.resolution = (int)AssetBundleManager.variantLevel == 0 ? 32 : 64;
      probe.cullingMask = SpaceShip.instance.probe.cullingMask;
      probe.timeSlicingMode =  ReflectionProbeTimeSlicingMode.NoTimeSlicing;
      probe.RenderProbe();
    }
	}
}
