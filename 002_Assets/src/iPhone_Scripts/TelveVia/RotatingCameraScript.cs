/*
 * Orbits this camera around a target at a fixed distance, building yaw and pitch from a one-finger
 * drag or a left-mouse drag while canRot is true. Start seeds the angles from the current
 * rotation, and Toggle flips canRot. Update eases the position by rotSpeed times deltaTime, so
 * with the default rotSpeed of 0 the camera never changes position.
 */
using UnityEngine;

public class RotatingCameraScript : MonoBehaviour
{
	
	public Transform target;
	
	public float xSpeed = 175f;
	public float ySpeed = 75f;

	public float rotSpeed = 0;
	
	public float distance = 1.5f;

	public bool canRot = true;
	
	private float x;
	private float y;
	
	private Touch touch;
	
	void Start ()
	{
	    var angles = transform.eulerAngles;
	
	    x = angles.y;
		y = angles.x;
	}

	public void Toggle()
	{
		if(canRot)
		{
			canRot = false;
		}
		else
		{
			canRot = true;
		}
	}
	
	void Update ()
	{	
		// Coordinate relative to target object
		var distanceVec = new Vector3 (0, 0, -distance);
		
		if(canRot)
		{
			//Mobile Input controller
			if (Input.touchCount == 1) 
			{
				if(Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					touch = Input.GetTouch (0);
					
					// Drag deltas are scaled by speed times 0.02. A 10-pixel horizontal drag at
					// xSpeed 175 adds 35 degrees of yaw. Upward drags lower the pitch.
					x += touch.deltaPosition.x * xSpeed * 0.02f;
					y -= touch.deltaPosition.y * ySpeed * 0.02f;
				}
			}
		
			//Standalone Input controller
			if (Input.GetMouseButton (0))
			{
				x += Input.GetAxis ("Mouse X") * xSpeed * 0.02f;
				y -= Input.GetAxis ("Mouse Y") * ySpeed * 0.02f;
			}
			
			var rotation = Quaternion.Euler (y, x, 0);
            var position = rotation * distanceVec + target.position;

			transform.position = Vector3.Lerp(transform.position, position, rotSpeed * Time.deltaTime);
			transform.rotation = rotation;
			
		}
		else
		{
            // With rotation off, the current rotation is kept and only the position keeps
            // following the target.
            var position = transform.rotation * distanceVec + target.position;

            transform.position = Vector3.Lerp(transform.position, position, rotSpeed * Time.deltaTime);
		}
	}
}
