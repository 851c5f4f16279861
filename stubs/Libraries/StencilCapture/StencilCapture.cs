// Stands in for the stencil capture image effect (asset store, used with Lens Dirtiness): a camera component; nothing is captured.
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class StencilCapture : MonoBehaviour
{
}
