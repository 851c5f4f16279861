/*
 * Positions this object along a line from the origin that passes beside the moving target. Each
 * frame the stored offset is turned to lie across the origin-to-target direction, and the offset
 * keeps its original length.
 */
using UnityEngine;

public class AttackMissPosition : MonoBehaviour
{
	Vector3 offset;
	Transform origin;
	Transform targetRoot;
	float _offsetLength;

	public void Setup(Transform origin, Transform targetRoot, Vector3 targetPoint)
	{
		this.origin = origin;
		this.targetRoot = targetRoot;
		offset = targetPoint - targetRoot.position;
		_offsetLength = offset.magnitude;
	}

	void Update()
	{
		Vector3 targetPos = targetRoot.position;
		Vector3 originPos = origin.position;
		Vector3 toTarget = targetPos - originPos;
		toTarget.Normalize();
		Vector3 workingVec = Vector3.ProjectOnPlane(offset, toTarget);
		workingVec.Normalize();
		workingVec *= _offsetLength;
		Vector3 overshotPos = targetPos + workingVec;
		Vector3 vecTowardsOvershot = (overshotPos - originPos);
		// Doubling the origin-to-overshot vector puts the object as far beyond that point as the
		// point is from the origin.
		transform.position = originPos + vecTowardsOvershot * 2.0f;
	}
}
