/*
 * Base for generators, offering EvalAnimCurve, which evaluates a curve at a random time between
 * its first and last keys.
 */
using UnityEngine;

namespace TelveVia
{
  [System.Serializable]
  public class GeneratorBase : MonoBehaviour
  {
    public static float EvalAnimCurve(AnimationCurve curve)
    {
      float t0 = curve.keys[0].time;
      float t1 = curve.keys[curve.keys.Length - 1].time;
      return curve.Evaluate(UnityEngine.Random.Range(t0, t1));
    }
    
    public GeneratorBase() {}
  }
}
