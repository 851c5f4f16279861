/*
 * Plays every child particle system while the space camera is within stopDistance and stops them
 * beyond it, checked in each LateUpdate.
 */
using UnityEngine;

public class ParticleStopper : MonoBehaviour
{
	public float stopDistance;
	float currDistance;
	Transform camTransform;
	ParticleSystem[] partArray;

	void Start()
	{
		partArray = GetComponentsInChildren<ParticleSystem>();
		camTransform = SpaceCamera.instance.transform;
	}

	void PlayParticles()
	{
		for (int i = 0; i < partArray.Length; i++)
			partArray[i].Play();
	}

	void StopParticles()
	{
		for (int i = 0; i < partArray.Length; i++)
			partArray[i].Stop();
	}

	void LateUpdate()
	{
		if (SpaceCamera.exists && camTransform != null)
		{
			currDistance = Vector3.Distance(transform.position, camTransform.position);
			// Play or Stop is called on every frame, not only when the state changes.
			if (currDistance <= stopDistance)
				PlayParticles();
			else
				StopParticles();
		}
		else
			camTransform = SpaceCamera.instance.transform;
	}
}
