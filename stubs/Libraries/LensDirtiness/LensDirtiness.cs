// Stands in for Lens Dirtiness (asset store camera image effect): a camera component keeping its bloom and dirt settings; no image is processed.
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class LensDirtiness : MonoBehaviour
{
	public float threshold = 0.5f;
	public float BloomIntensity = 1f;
	public float Dirtiness = 1f;
	public int Iterations = 4;
}
