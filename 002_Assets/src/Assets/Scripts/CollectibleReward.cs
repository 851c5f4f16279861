/*
 * A reward icon that slides out from where it appears, waits for a button click, then slides to a
 * target transform and fires the animator's "collected" trigger on arrival. AnimateTo sets the
 * motion fields, and Update applies a linear interpolation by hand each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectibleReward : MonoBehaviour {
	public float showDuration = 2.0f;
	public float collectDuration = 0.5f;
	
	public Animator animator = null;
	public Button button = null;
	
	/// <summary>
	/// Guards against repeat clicks restarting the flight.
	/// </summary>
	private bool collected = false;
	
	// movement data
	private Transform collectTarget = null;
	private float startTime;
	private float movementTime;
	private Vector3 startingPosition;
	private Vector3 targetPosition;
	private string triggerOnTargetReached;

	void Start() {
		button.onClick.AddListener(()=> { Collect(); });
	}
	
	void Update() {
        // Lerp clamps t at 1, so the icon lands exactly on the target; the comparison then fails
        // and the pending trigger fires once.
        if (transform.position != targetPosition) {
            float time = (Time.time - startTime) / movementTime;
            transform.position = Vector3.Lerp(startingPosition, targetPosition, time);
        }
        else if (triggerOnTargetReached != null) {
            animator.SetTrigger(triggerOnTargetReached);
            triggerOnTargetReached = null;
        }
	}
	
	/// <summary>
	/// deltaX and deltaY offset the icon from its current world position; the target is used later
	/// by Collect.
	/// </summary>
	public void Display(float deltaX, float deltaY, Transform collectTarget) {
		this.collectTarget = collectTarget;
		
		animator.SetTrigger("nodereward");
		collected = false;
		targetPosition = transform.position;

		// animate the collectible to the new position
		AnimateTo(
			new Vector3(transform.position.x + deltaX, transform.position.y + deltaY, transform.position.z),
			showDuration);
	}
	
	public void Collect() {
		if (collected) return;
		collected = true;

		// animate to the collect target location
		AnimateTo(collectTarget.position, collectDuration);
		
		// after movement is finisihed, collected state will be triggered
		triggerOnTargetReached = "collected";
	}
	
	private void AnimateTo(Vector3 worldPosition, float duration) {
		startingPosition = transform.position;
		targetPosition = worldPosition;
		startTime = Time.time;
		movementTime = duration;
	}
}
