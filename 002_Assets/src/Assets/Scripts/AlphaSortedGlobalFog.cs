/*
 * Camera component that runs in edit mode and holds three tunable values.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class AlphaSortedGlobalFog : MonoBehaviour
{
	public float startDistance = 80f;
	public float globalDensity = 0.001f;
	public Color clearColor = Color.black;
}
