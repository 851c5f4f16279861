/*
 * A data asset pairing a UITransition with each of six UI event names.
 */
using UnityEngine;

public class UITransitionSet : ScriptableObject
{
	public UITransition enterTransition;
	public UITransition exitTransition;
	public UITransition showTransition;
	public UITransition hideTransition;
	public UITransition activateTransition;
	public UITransition deactivateTransition;
}
