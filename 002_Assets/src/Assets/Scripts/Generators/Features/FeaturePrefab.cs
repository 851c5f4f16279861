/*
 * Plays named animation events on the AnimationAssistantDirector found among the children at Start
 * and returns a float length. An entry in animTimeOverride with a matching name returns its length
 * without playing anything. TriggerEvent returns 0 when no director is found, including if it is
 * called before Start.
 */
using UnityEngine;

namespace TelveVia
{
  [AddComponentMenu("AlvaTra/Space/FeaturePrefab")]
  public class FeaturePrefab : MonoBehaviour
  {
    public AnimationQuestMgr.TimeOverride[] animTimeOverride; //Horrible, but i have limited time.

    AnimationAssistantDirector animCtrl;

    void Start() {
      animCtrl = GetComponentInChildren<AnimationAssistantDirector>();
    }

    public float TriggerEvent(string name, bool warnIfNotFound, string designation = "cutscene") {
      if(animCtrl == null) {
        if(warnIfNotFound) { }
        return 0;
      }

      if(animTimeOverride != null && animTimeOverride.Length > 0) {
        for (int i = 0; i < animTimeOverride.Length; i++) {
          if(animTimeOverride[i].name == name) {
            return animTimeOverride[i].length;
          }
        }
      }

      // Plays name under designation, which defaults to cutscene.
      return animCtrl.PlayClip(designation, name, 1, WrapMode.ClampForever);
    }

    /// <summary>
    /// Sets the layer on t and, depth-first, on every descendant.
    /// </summary>
    private void SetLayerRecursive(Transform t, int layer){
      t.gameObject.layer = layer;
      for (int i = 0; i < t.childCount; i++) {
        SetLayerRecursive(t.GetChild(i), layer);
      }
    }
  }
}
