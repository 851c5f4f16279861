using UnityEngine;


public class PositionBetweenTwoObjects : MonoBehaviour 
{
	public Transform nearTarget;
	public bool isSpaceCamera;//if checked we're using SpaceCam as target
	public Transform farTarget;
	public Transform objectToMove;
	ProFlare proFlare;
	public bool isFlare;//if the object we're moving is a sun flre script will set this to true so flare doesnt shine through objects behind it
	public float FadeDistanceMin;//how far from objects behind the sun should flare begin to fade
	public float FadeDistanceMax;//max range for flare fading
	
	float currentDistance;
	float startScale;
	
	public float startLerp = 1000f;
	public float endLerp = 40000f;
	[Range(0f, 1f)]
	public float center = 0.9f;

	// Use this for initialization
	void Start () 
	{
		// Detached so it moves in world space. This is why OnDestroy destroys it explicitly.
		objectToMove.parent = null;
		if (isFlare)
		{
			proFlare = objectToMove.gameObject.GetComponent<ProFlare>();
			startScale = proFlare.GlobalScale;
		}
		if (isSpaceCamera && SpaceCamera.exists)
		{
			nearTarget = SpaceCamera.instance.transform;
		}
	}
	
	void OnDestroy()
	{
		if (objectToMove != null)
		{
			DestroyObject(objectToMove.gameObject);
		}
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
		// SpaceCamera may appear after Start, so the lookup is retried here.
		if (isSpaceCamera &&  nearTarget == null && SpaceCamera.exists)
		{
			nearTarget = SpaceCamera.instance.transform;
		}
		
		if (nearTarget == null)
			return;
		
		currentDistance = Vector3.Distance(nearTarget.position, farTarget.position);
		
		// With defaults, this is 0 up to distance 1000 and reaches 1 at 41000. center then caps
		// the position at 90% of the way to the far target.
		float lerpAmt = Mathf.Clamp01(Mathf.Max(0f, currentDistance - startLerp) / endLerp);
		
		objectToMove.position = Vector3.Lerp(nearTarget.position, farTarget.position, lerpAmt * center );
		
		if (isFlare)
			FlareBrightness();
	}
	
	void FlareBrightness()
	{
		// Scale is 0 at FadeDistanceMin and full at FadeDistanceMin + FadeDistanceMax.
		proFlare.GlobalScale = Mathf.Lerp(0f, startScale, Mathf.Clamp01((currentDistance - FadeDistanceMin) / FadeDistanceMax));
	}
}
