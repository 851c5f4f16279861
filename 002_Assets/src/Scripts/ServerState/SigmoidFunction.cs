/*
 * Evaluates the logistic curve 1 / (1 + e^(-steepness · (x − midpoint))) from server data; when x
 * equals midpoint it returns 0.5.
 */
using UnityEngine;

public class SigmoidFunction : JsonSerializable.ISerializable {
  public float steepness;
  public float midpoint;

  public SigmoidFunction() {}

  public void Serialize(JsonSerializable.IStreamSerializer s) {
    s.Serialize("steepness", ref steepness);
    s.Serialize("midpoint", ref midpoint);
  }

  public float Evaluate(float midpointOffset) {
    return 1f / (1f + Mathf.Exp(-this.steepness * (midpointOffset - this.midpoint)));
  }
}
