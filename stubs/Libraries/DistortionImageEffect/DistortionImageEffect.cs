// Stands in for the distortion image effect (asset store): a camera component keeping its settings; no image is processed.
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class DistortionImageEffect : MonoBehaviour
{
}
