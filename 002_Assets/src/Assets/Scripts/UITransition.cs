/*
 * A data asset describing one UI transition: its time, how it fades, and optional changes of
 * position, pivot and scale, each shaped by a curve that defaults to linear from 0 to 1.
 */
using UnityEngine;

public class UITransition : ScriptableObject
{
	public enum FadeType
	{
		NoFade,
		Fade,
		InstantAtEnd
	}

	public float time;
	public FadeType fade;
	public AnimationCurve fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public Vector3 position;
	public AnimationCurve positionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public bool doPivot;
	public Vector2 pivot;
	public AnimationCurve pivotCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public bool doScale;
	public Vector3 fromScale = Vector3.one;
	public Vector3 scale = Vector3.one;
	public AnimationCurve scaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
}
