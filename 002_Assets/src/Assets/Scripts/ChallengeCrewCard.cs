/*
 * Moves a card toward a target transform and then shrinks it away, frame by frame, through a
 * three-state machine in Update. AnimateTo records the start position and enters MOVING. When the
 * move timer reaches zero, the state becomes SHRINKING. When that ends, the object is deactivated
 * and its position and scale are restored, so it can be animated again.
 */
using UnityEngine;
using ModestTree;

public class ChallengeCrewCard : MonoBehaviour
{
    public float secondsToMove = 0.8f;
    public float secondsToShrink = 0.3f;

    private Transform targetTransform;
    private Vector3 startingPosition;
	private float targetScale;
	private AnimationState animationState;
	private float animationSecondsRemaining;

	public enum AnimationState
	{
		IDLE, MOVING, SHRINKING
	}

	private void Update()
	{
		switch (animationState)
		{
			case AnimationState.MOVING:
				animationSecondsRemaining = Mathf.Clamp(animationSecondsRemaining - Time.deltaTime, 0f, secondsToMove);
				// Sine easing decelerates toward the end: at half the time, sin(pi/4) is about
				// 0.71 of the distance covered.
				var lerpPosition = Mathf.Sin((Mathf.PI / 2) * (secondsToMove - animationSecondsRemaining) / secondsToMove);
				// The target position is read each frame, so the card follows a target that moves.
				transform.position = Vector3.Lerp(startingPosition, targetTransform.position, lerpPosition);
				if (animationSecondsRemaining == 0)
				{
					animationState = AnimationState.SHRINKING;
					animationSecondsRemaining = secondsToShrink;
				}
				break;
			case AnimationState.SHRINKING:
				animationSecondsRemaining = Mathf.Clamp(animationSecondsRemaining - Time.deltaTime, 0f, secondsToShrink);
				var lerpScale = animationSecondsRemaining / secondsToShrink;
				transform.localScale = new Vector3(lerpScale, lerpScale, 1);
				if (animationSecondsRemaining == 0)
				{
					animationState = AnimationState.IDLE;
					gameObject.SetActive(false);
					transform.position = startingPosition;
					transform.localScale = new Vector3(1, 1, 1);
				}
				break;
		}
	}

	public void AnimateTo(Transform target)
	{
		startingPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		targetTransform = target;
		animationState = AnimationState.MOVING;
		animationSecondsRemaining = secondsToMove;
	}

	public bool IsAnimating()
	{
		return animationState != AnimationState.IDLE;
	}
}
