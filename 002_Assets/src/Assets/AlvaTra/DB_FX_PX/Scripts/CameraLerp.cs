/*
 * Each frame sets the local position to (0, 0, offset), dropping x and y. CalculateZOffset maps
 * zoomMin 0.6 to 1.13 and 1.6 or above to -2, with clamping in between.
 */
using UnityEngine;

public class CameraLerp : MonoBehaviour
{
    public float offset;
    public float smooth = 2f;
    private Vector3 newPosition = Vector3.zero;

    void Update()
    {
        PositionChanging();
    }
    
    public float CalculateZOffset(float zoomMin)
    {
        float f = Mathf.Lerp(1.13f, -2, zoomMin - 0.6f);
        return f;
    }

    void PositionChanging()
    {
        newPosition.z = offset;
        transform.localPosition = newPosition;
    }
    
}
