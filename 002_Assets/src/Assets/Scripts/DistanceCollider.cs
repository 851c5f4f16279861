/*
 * Each frame, enables the object's Collider only while its world position is within distance of
 * the world origin. A distance of 0 disables it everywhere except exactly at the origin.
 */
using UnityEngine;

public class DistanceCollider : MonoBehaviour {
    public float distance;
    Collider mCollider;
    Vector3 root = new Vector3(0.0f, 0.0f, 0.0f);

	void Start () {
        mCollider = GetComponent<Collider>();
	}
	
	void Update () {
	    if(Vector3.Distance(root, transform.position) > distance)
        {
            mCollider.enabled = false;
        }
        else
        {
            mCollider.enabled = true;
        }

	}
}
