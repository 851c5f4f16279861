/*
 * Keeps a UI element over a point on the sector map. UpdatePosition stores the map position and
 * camera, and each LateUpdate projects that point to screen pixels and rescales it to the parent
 * rect's size as the anchored position.
 */
using UnityEngine;

public class SectorMapBillboard : MonoBehaviour {

    [System.Serializable]
    public class ZoomControls {
        public CanvasGroup group;
        public Vector2 alphaZoomRange = Vector2.zero;
        public Vector2 scaleZoomRange = Vector2.zero;
    }

    public Camera cam;
    public ZoomControls zoomControls;
    public Vector2 mapPos = new Vector2();
    RectTransform rect;
    RectTransform parentRect;
    // Use this for initialization
    void Start() {
        rect = transform as RectTransform;
        parentRect = transform.parent as RectTransform;
    }
    public void UpdatePosition(Vector2 pos, Camera camera, MapCameraInputController cameraInputController) {
        mapPos = pos;
        cam = camera;
    }

    void LateUpdate() {
        if (cam != null) {
            // Convert Vector3 to Screen Point 
            var pos = RectTransformUtility.WorldToScreenPoint(cam, mapPos);
            // Dividing by the camera's pixel size gives fractions from 0 to 1. For example, x 960
            // on a 1920-wide camera is 0.5, which becomes 400 in an 800-wide parent.
            pos.x /= cam.pixelWidth;
            pos.y /= cam.pixelHeight;
            pos.x *= parentRect.rect.width;
            pos.y *= parentRect.rect.height;

            // Assign transformed RectTransform position on the Same parent Canvas position
            rect.anchoredPosition = pos;
        }
    }
}
