/*
 * Every frame, this moves the object's world position to sit over a UI element. It feeds the
 * RectTransform's position to camera3D.ScreenToWorldPoint and shifts the resulting depth by
 * zOffset, doing nothing while either reference is unset.
 */
using UnityEngine;

public class Position3DOver2D : MonoBehaviour {

	public RectTransform position2D;

	public Camera camera3D;
	public float zOffset = 0;

	private void Update () {
		CorrectPosition();
	}

	private void CorrectPosition () {
		if(this.position2D != null && this.camera3D != null) {
			Vector3 worldPos = this.position2D.position;

			Vector3 position3D = camera3D.ScreenToWorldPoint(worldPos);
			this.transform.position = new Vector3(position3D.x, position3D.y, position3D.z + zOffset);
		}
	}
}
